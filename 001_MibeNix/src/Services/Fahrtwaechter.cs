/*
 * Watches telemetry updates while the simulation runs and raises three kinds of alerts. Newly lit
 * warning lamps go to the message service, driving without lights is sent to the API, and vehicles
 * flagged by Haulfahrzeuge go to the error reporter. The constructor subscribes Pruefe to the
 * telemetry change event, and each update runs the lamp, light and vehicle checks in that order
 * with one shared timestamp. State kept between updates includes the previous lamp mask, the
 * engine start time and the times of earlier reports, and Dispose removes the subscription.
 */
using MibeNix.Contracts.Diagnose;
using MibeNix.Fahrt;
using MibeNix.Services;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>Die Fahrtwaechter: hoert die Telemetrie mit und prueft
/// Warnlampen, Fahren ohne Licht und fremde Fahrzeuge.</summary>
public sealed class Fahrtwaechter : IDisposable
{
    private readonly TelemetrieDienst _telemetrie;
    private readonly Meldungsdienst _meldungen;
    private readonly SessionState _sitzung;
    private readonly ApiClient _api;
    private readonly Fehlermelder _melder;

    /// <summary>
    /// Effective lamp mask from the previous update, used to tell newly lit lamps from lamps
    /// already on; it is reset to 0 whenever the simulation is not running, so lamps still lit when
    /// it resumes count as new.
    /// </summary>
    private uint _lampenVorher;
    /// <summary>
    /// UTC time the engine was first seen running in the current stretch; null while the engine is
    /// off.
    /// </summary>
    private DateTime? _motorAnSeit;

    /// <summary>Wann eine Lampe zuletzt genannt wurde (UTC).</summary>
    private readonly Dictionary<uint, DateTime> _zuletztGewarnt = new();

    public Fahrtwaechter(TelemetrieDienst telemetrie, Meldungsdienst meldungen,
        SessionState sitzung, ApiClient api, Fehlermelder melder)
    {
        _telemetrie = telemetrie;
        _meldungen = meldungen;
        _sitzung = sitzung;
        _api = api;
        _melder = melder;
        _telemetrie.Geaendert += Pruefe;
    }

    private void Pruefe(TelemetrieStand stand)
    {
        // One timestamp is shared by all checks, so grace and quiet periods are measured against
        // the same instant.
        var jetzt = DateTime.UtcNow;
        PruefeLampen(stand, jetzt);
        PruefeLicht(stand, jetzt);
        PruefeFahrzeug(stand);
    }

    /// <summary>Fahrzeuge, die bereits gemeldet wurden.</summary>
    private readonly HashSet<string> _gemeldeteFahrzeuge = new(StringComparer.OrdinalIgnoreCase);

    private void PruefeFahrzeug(TelemetrieStand stand)
    {
        if (stand.Zustand != TelemetrieZustand.SimLaeuft || _sitzung.User is null)
            return;
        if (!Haulfahrzeuge.IstFremd(stand.LkwKennung) || _gemeldeteFahrzeuge.Contains(stand.LkwKennung))
            return;
        if (!Haulfahrzeuge.Meldenswert(stand.LkwKennung, Spielmodus.Ermitteln(true) == "HaulMP"))
            return;
        // The identifier is recorded before reporting, so each vehicle is reported at most once
        // per instance, compared case-insensitively.
        _gemeldeteFahrzeuge.Add(stand.LkwKennung);
        _melder.Melde(new Fehlermeldung("Fahrt", "HaulMP Fahrzeug", Haulfahrzeuge.Meldung(stand))
        {
            Art = "Fahrzeug",
            Spiel = stand.Spiel ?? ""
        });
    }

    private void PruefeLampen(TelemetrieStand stand, DateTime jetzt)
    {
        if (stand.Zustand != TelemetrieZustand.SimLaeuft)
        {
            _lampenVorher = 0;
            return;
        }

        if (stand.MotorAn)
            _motorAnSeit ??= jetzt;
        else
            _motorAnSeit = null;

        // True only after the engine has stayed on for at least Anlaufzeit; a single update with
        // the engine off restarts that wait.
        var angelaufen = _motorAnSeit is { } an && jetzt - an >= Warnlampenregeln.Anlaufzeit;
        var wirksam = Warnlampenregeln.Wirksam(stand.Warnlampen, angelaufen);

        foreach (var bit in Warnlampenregeln.Neu(_lampenVorher, wirksam))
        {
            // A lamp reported less than Ruhe ago is skipped, so a lamp flickering on and off is
            // not announced on every update.
            if (_zuletztGewarnt.TryGetValue(bit, out var letzte) &&
                jetzt - letzte < Warnlampenregeln.Ruhe)
                continue;
            _zuletztGewarnt[bit] = jetzt;
            _meldungen.Fehler(Warnlampenregeln.Text(bit));
        }

        _lampenVorher = wirksam;
    }

    /// <summary>Ob seit Beginn der laufenden Simulation ein Lichtwert
    /// ungleich 0 kam.</summary>
    private bool _lichterBekannt;

    /// <summary>Seit wann ohne Licht gefahren wird (UTC).</summary>
    private DateTime? _ohneLichtSeit;

    /// <summary>Wann zuletzt gemeldet wurde (UTC).</summary>
    private DateTime _zuletztGemeldet = DateTime.MinValue;

    private void PruefeLicht(TelemetrieStand stand, DateTime jetzt)
    {
        if (stand.Zustand != TelemetrieZustand.SimLaeuft)
        {
            // Leaving the simulation forgets that lights were ever seen, so a new run must deliver
            // a nonzero light value again before that counts.
            _lichterBekannt = false;
        }
        else if (stand.Lichter != 0)
        {
            _lichterBekannt = true;
        }

        if (_sitzung.User is null || !Lichtregeln.Verstoss(stand, _lichterBekannt))
        {
            _ohneLichtSeit = null;
            return;
        }

        // The first violating update starts the grace clock; a report needs the violation to last
        // Schonfrist and at least Ruhe since the last report, and after reporting the clock
        // clears, so the next report needs a fresh grace period.
        _ohneLichtSeit ??= jetzt;
        if (jetzt - _ohneLichtSeit is { } dauer && dauer < Lichtregeln.Schonfrist)
            return;
        if (jetzt - _zuletztGemeldet < Lichtregeln.Ruhe)
            return;

        _ohneLichtSeit = null;
        _zuletztGemeldet = jetzt;
        // Started without awaiting, so the telemetry handler returns at once; API, HTTP and
        // cancellation exceptions are handled inside the method.
        MeldeOhneLichtAsync(stand);
    }

    private async Task MeldeOhneLichtAsync(TelemetrieStand stand)
    {
        try
        {
            // Game minutes are clamped at zero before the uint cast, so -5 is sent as 0 rather
            // than wrapping to a huge value.
            var antwort = await _api.MeldeFahrtereignisAsync(new Fahrtereignismeldung(
                stand.IstAts ? 1 : 0, 10, 0, 0,
                stand.Lichter, 0, stand.WeltX, stand.WeltZ,
                (uint)Math.Max(0, stand.SpielMinuten), "", "", 0));
            // The server text is shown only when the event was booked and the text is not empty.
            if (antwort is not null && antwort.Gebucht && antwort.Meldung.Length > 0)
                _meldungen.Fehler(antwort.Meldung);
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            _melder.Melde(new Fehlermeldung("Fahrt", "Fahren ohne Licht melden", ex.Message));
        }
    }

    public void Dispose() => _telemetrie.Geaendert -= Pruefe;
}
