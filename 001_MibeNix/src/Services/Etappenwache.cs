using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Beobachtet den Dispoplan und die Telemetrie im Zusammenhang: der Plan kommt
/// vom Server, die Lage von der Telemetrie. Die Wache wählt die laufende Etappe
/// aus, meldet ihren Beginn und bei Leerfahrten die Ankunft am Ziel.
///
/// Lagesprünge werden festgehalten; liegt kurz davor ein Transport per Fähre
/// oder Zug, wird die Strecke als Überfahrt angerechnet.
/// </summary>
public sealed class Etappenwache
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly Fehlermelder _melder;

    /// <summary>Der Schlüssel der laufenden Etappe.</summary>
    private int _etappe;
    /// <summary>
    /// True once the server has accepted the start of the current stage, or the plan already came
    /// marked as started.
    /// </summary>
    private bool _beginnGemeldet;
    /// <summary>
    /// This is set while a start or arrival request is running, so later telemetry samples do not
    /// send a second one.
    /// </summary>
    private bool _meldet;
    private bool _sprung;
    /// <summary>
    /// Kilometres credited as ferry or train crossings since the stage began.
    /// </summary>
    private double _faehreKm;
    private double? _letztesX, _letztesZ, _letzterTacho;
    private Dispoplan _plan = Dispoplan.Keiner;
    private DateTime _letzterTransport = DateTime.MinValue;
    /// <summary>
    /// No start or arrival attempt is made before this time; each failure pushes it out by
    /// Wartezeit.
    /// </summary>
    private DateTime _naechsterVersuch = DateTime.MinValue;
    /// <summary>
    /// The lock text last reported through Gesperrt. Empty means no lock is shown.
    /// </summary>
    private string _sperre = "";

    /// <summary>
    /// Liegt ein Transport per Fähre oder Zug höchstens so lange zurück, wird ein
    /// Lagesprung als Überfahrt angerechnet statt als Sprung gewertet.
    /// </summary>
    private static readonly TimeSpan Transportfenster = TimeSpan.FromMinutes(2);

    public Etappenwache(
        ApiClient api,
        SessionState sitzung,
        Fahrtdienst fahrtdienst,
        TelemetrieDienst telemetrie,
        Fehlermelder melder
    )
    {
        _api = api;
        _sitzung = sitzung;
        _melder = melder;
        // This is not awaited. LadeAsync itself passes ApiException failures to the Fehlermelder.
        fahrtdienst.DispoGeaendert += () => LadeAsync();
        sitzung.Changed += () => LadeAsync();
        telemetrie.Geaendert += Beobachte;
    }

    /// <summary>Der zuletzt geladene Plan; <see cref="Dispoplan.Keiner"/>, solange keiner geladen ist.</summary>
    public Dispoplan Plan => _plan;

    /// <summary>
    /// Der Plan wurde neu gesetzt; die Seite zeichnet dann neu.
    /// </summary>
    public event Action? Geaendert;

    /// <summary>
    /// Der Server lässt den Beginn einer Etappe nicht zu; der Text kommt fertig
    /// vom Server.
    /// </summary>
    public event Action<string>? Gesperrt;

    /// <summary>Die Sperre ist aufgehoben.</summary>
    public event Action? Frei;

    /// <summary>
    /// Holt den Plan neu: beim Anmelden, wenn sich die Dispo geändert hat, und
    /// nach einer gemeldeten Ankunft. Ein Fehler geht an den Fehlermelder.
    /// </summary>
    public async Task LadeAsync()
    {
        if (_sitzung.User is null)
        {
            Setze(Dispoplan.Keiner);
            return;
        }

        try
        {
            Setze(await _api.DispoplanAsync());
        }
        catch (ApiException fehler)
        {
            _melder.Melde(
                new(Bereich: "Dispo", Aktion: "Fahrplan laden", Meldung: fehler.Message)
            );
        }
    }

    private void Setze(Dispoplan plan)
    {
        // Without a current stage the key is 0.
        var etappe = Schluessel(plan.Jetzt?.Id ?? 0, plan.Eigenstaendig);
        // State is reset on a stage change and also whenever the plan is not yet started. Jump and
        // ferry figures from before a start therefore never carry over.
        if (etappe != _etappe || !plan.Begonnen)
        {
            _etappe = etappe;
            _beginnGemeldet = plan.Begonnen;
            _sprung = false;
            _faehreKm = 0;
            GibFrei();
        }

        _plan = plan;
        Geaendert?.Invoke();
    }

    /// <summary>
    /// Eigenständige Leerfahrten bekommen einen negativen Schlüssel, damit sie
    /// sich von Etappen mit derselben Id unterscheiden.
    /// </summary>
    private static int Schluessel(int id, bool eigenstaendig) =>
        eigenstaendig ? -id : id;

    /// <summary>Das Spiel des Dispoplans, als die Zahl, die die Maschine meldet.</summary>
    private static int? Spielnummer(string spiel) =>
        spiel switch
        {
            "Euro Truck Simulator 2" => 0,
            "American Truck Simulator" => 1,
            _ => null,
        };

    /// <summary>
    /// Nimmt jede Abtastung der Telemetrie, erkennt Lagesprünge und meldet Beginn
    /// und Ankunft der laufenden Etappe.
    /// </summary>
    private void Beobachte(TelemetrieStand stand)
    {
        if (stand.Zustand == TelemetrieZustand.Aus)
        {
            // When telemetry stops, the last position is forgotten. The first sample after a
            // restart is not compared with an old position and counted as a jump.
            _letztesX = _letztesZ = _letzterTacho = null;
            return;
        }

        // A position of exactly 0,0 is treated as no position. It is neither checked nor stored.
        if (
            stand.Zustand != TelemetrieZustand.Lebt
            || (stand.WeltX == 0 && stand.WeltZ == 0)
        )
            return;

        var jetzt = DateTime.UtcNow;
        // The stamp is renewed on every sample during transport, so the window runs from the last
        // sample taken on the ferry or train.
        if (stand.Faehre || stand.Zug)
            _letzterTransport = jetzt;
        if (
            _letztesX is { } x
            && _letztesZ is { } z
            && _letzterTacho is { } tacho
        )
        {
            var abstand = Ankunftsregeln.Abstand(x, z, stand.WeltX, stand.WeltZ);
            // The odometer difference goes in alongside the straight-line distance; Ankunftsregeln
            // decides what counts as a jump.
            if (Ankunftsregeln.IstSprung(abstand, stand.TachoKm - tacho))
            {
                if (
                    jetzt - _letzterTransport <= Transportfenster
                )
                    _faehreKm += Ankunftsregeln.Anrechnung(abstand);
                else

                    _sprung = true;
            }
        }
        // The position is stored after the check, so the next sample is compared with this one.
        _letztesX = stand.WeltX;
        _letztesZ = stand.WeltZ;
        _letzterTacho = stand.TachoKm;

        var etappe = _plan.Jetzt;
        // Samples from another game only update jump tracking. An unknown game name gives null and
        // never matches the plan.
        if (etappe is null || Spielnummer(stand.Spiel) != _plan.Spiel)
            return;
        if (_meldet || jetzt < _naechsterVersuch)
            return;
        if (!_beginnGemeldet)
        {
            // This is not awaited. _meldet is set before the first await, so the very next sample
            // already sees it.
            BeginneAsync(etappe.Id, _plan.Eigenstaendig, stand);
            return;
        }

        if (
            etappe.Leerfahrt
            && Ankunftsregeln.Angekommen(stand.WeltX, stand.WeltZ, _plan.Ziele)
        )
            MeldeAsync(etappe.Id, _plan.Eigenstaendig, stand);
    }

    private async Task BeginneAsync(
        int etappe,
        bool eigenstaendig,
        TelemetrieStand stand
    )
    {
        _meldet = true;
        try
        {
            var abruf = new Etappenbeginn(stand.TachoKm, stand.WeltX, stand.WeltZ);
            if (eigenstaendig)
                await _api.LeerfahrtBeginnenAsync(etappe, abruf);
            else
                await _api.EtappeBeginnenAsync(etappe, abruf);
            // Nur wenn die Etappe während der Anfrage nicht gewechselt hat.
            if (Schluessel(etappe, eigenstaendig) == _etappe)
            {
                _beginnGemeldet = true;
                _sprung = false;
                _faehreKm = 0;
                GibFrei();
            }
        }
        catch (ApiException fehler) when (fehler.Code == "fuehrerschein")
        {
            // Die Sperre wird nur gemeldet, wenn sich ihr Text geändert hat.
            if (fehler.Message != _sperre)
            {
                _sperre = fehler.Message;
                Gesperrt?.Invoke(fehler.Message);
            }
            // A new attempt follows after Wartezeit, i.e. 30 seconds. Repeating the same text does
            // not raise Gesperrt again.
            _naechsterVersuch = DateTime.UtcNow + Wartezeit;
        }
        catch (ApiException fehler) when (fehler.Code is "nicht_dran" or "noch_am_ziel")
        {
            _naechsterVersuch = DateTime.UtcNow + Wartezeit;
        }
        catch (ApiException fehler)
        {
            _melder.Melde(
                new(
                    Bereich: "Dispo",
                    Aktion: "Etappe beginnen",
                    Meldung: fehler.Message
                )
            );
            _naechsterVersuch = DateTime.UtcNow + Wartezeit;
        }
        finally
        {
            _meldet = false;
        }
    }

    private void GibFrei()
    {
        if (_sperre.Length == 0)
            return;
        _sperre = "";
        Frei?.Invoke();
    }

    private async Task MeldeAsync(
        int etappe,
        bool eigenstaendig,
        TelemetrieStand stand
    )
    {
        _meldet = true;
        try
        {
            var abruf = new Ankunftsmeldung(
                stand.TachoKm,
                stand.WeltX,
                stand.WeltZ,
                _sprung,
                _faehreKm
            );
            if (eigenstaendig)
                await _api.LeerfahrtAnkunftAsync(etappe, abruf);
            else
            {
                await _api.AnkunftMeldenAsync(etappe, abruf);
            }
            // Reloading moves the plan to the next stage, and Setze resets the counters for it.
            await LadeAsync();
        }
        catch (ApiException)
        {
            // Nach der Wartezeit wird die Ankunft erneut gemeldet.
            _naechsterVersuch = DateTime.UtcNow + Wartezeit;
        }
        finally
        {
            _meldet = false;
        }
    }

    private static readonly TimeSpan Wartezeit = TimeSpan.FromSeconds(30);
}
