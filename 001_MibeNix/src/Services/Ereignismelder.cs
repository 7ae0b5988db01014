using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Verbindet die Telemetrie mit der Website. Jedes Ereignis wird mit Kennung und
/// Uhrzeit versehen und in die Warteschlange gestellt, aus der es an die
/// Schnittstelle gemeldet wird. Nur ein Durchlauf sendet zur Zeit; Nachschub, der
/// währenddessen eintrifft, nimmt derselbe Durchlauf mit.
/// </summary>
public sealed class Ereignismelder : IDisposable
{
    private readonly TelemetrieDienst _telemetrie;
    private readonly Meldungsdienst _meldungen;
    private readonly SessionState _sitzung;
    private readonly ApiClient _api;
    private readonly Fehlermelder _melder;
    private readonly Lageleser _lageleser;
    private readonly Fahrtdienst _fahrtdienst;
    private readonly Ereigniswarteschlange _offen = new();

    /// <summary>
    /// Lässt nur einen Sendedurchlauf zugleich zu.
    /// </summary>
    private readonly SemaphoreSlim _schloss = new(1, 1);

    private int _nochmal;

    public Ereignismelder(
        TelemetrieDienst telemetrie,
        Meldungsdienst meldungen,
        SessionState sitzung,
        ApiClient api,
        Fehlermelder melder,
        Lageleser lageleser,
        Fahrtdienst fahrtdienst
    )
    {
        _telemetrie = telemetrie;
        _meldungen = meldungen;
        _sitzung = sitzung;
        _api = api;
        _melder = melder;
        _lageleser = lageleser;
        _fahrtdienst = fahrtdienst;
        _telemetrie.Ereignis += Merke;
        _fahrtdienst.Verbunden += AufVerbunden;
    }

    private void Merke(Spielereignis ereignis)
    {
        // Ohne Anmeldung ist niemand da, dem das Ereignis zugeordnet werden könnte.
        if (_sitzung.User is null) return;
        // Der Spielstart wird nicht gemeldet.
        if (ereignis.Art == Spielereignisart.Spielstart) return;
        // Whether the game is ATS is read from the telemetry state at the moment the event
        // arrives, not when it is sent.
        var meldung = Fahrtereignismeldung.Aus(ereignis, _telemetrie.Stand.IstAts);
        // Bei einer Himmelsrichtung wird die Ziffer der Maschine gegen den Aufbau
        // getauscht, den der Lageleser dazu kennt.
        if (ereignis.Art is Spielereignisart.Himmelsrichtung
            or Spielereignisart.HimmelsrichtungsAenderung)
        {
            meldung = meldung with
            {
                Aufbau = _lageleser.AufbauVon((int)ereignis.Ganz1),
            };
        }
        // The id and timestamp are set before queueing. A resend after a failure or a restart
        // therefore carries the same identifier and creation time.
        meldung = meldung with
        {
            Meldungskennung = Ereigniskennung.Neu(),
            Entstanden = DateTime.UtcNow,
        };
        // The event is queued and persisted before any send attempt, so it survives a crash while
        // sending.
        _offen.Einreihen(meldung);
        // This is not awaited. Sending runs in the background and Merke returns at once.
        AnstoßenAsync();
    }

    private void AufVerbunden()
    {
        // After a reconnect this resumes a queue that had stalled. With nothing pending there is
        // nothing to start.
        if (_sitzung.User is null || _offen.Anzahl == 0) return;
        AnstoßenAsync();
    }

    /// <summary>
    /// Übergibt solange, bis die Warteschlange leer ist. Nur eine Welle darf
    /// laufen; kommt Nachschub während sie noch übergibt, nimmt sie ihn mit.
    /// </summary>
    private async Task AnstoßenAsync()
    {
        // With a zero timeout this never waits. If a run is already active, only the flag is set,
        // and that run makes another pass.
        if (!await _schloss.WaitAsync(0))
        {
            Interlocked.Exchange(ref _nochmal, 1);
            return;
        }

        try
        {
            do
            {
                // The flag is cleared before each pass. Events that arrive during the pass set it
                // again and cause one more pass.
                Interlocked.Exchange(ref _nochmal, 0);
                if (!await ArbeiteAbAsync())
                    return;
            } while (Volatile.Read(ref _nochmal) == 1);
        }
        finally
        {
            _schloss.Release();
        }
    }

    /// <returns>
    /// Ob die Warteschlange abgearbeitet ist; bei einer Störung false, dann
    /// sendet erst der nächste Anstoß weiter.
    /// </returns>
    private async Task<bool> ArbeiteAbAsync()
    {
        while (_offen.Naechste() is { } eintrag)
        {
        try
        {
            var antwort = await _api.MeldeFahrtereignisAsync(eintrag.Meldung);
            // The entry is removed before the notice is shown, so a booked event is never sent
            // twice because of the display.
            _offen.Erledigt(eintrag);
            // Angezeigt wird nur, was gebucht und nicht nachgemeldet ist.
            if (antwort is
                {
                    Gebucht: true,
                    Nachgemeldet: false,
                    Meldung.Length: > 0,
                })
                _meldungen.Info(antwort.Meldung);
        }
            catch (ApiException ausfall)
            {
                _melder.Melde(
                    new(
                        Bereich: "Fahrt",
                        Aktion: "Fahrtereignis melden",
                        Meldung: ausfall.Message
                    )
                );
                // Behalten falls to default. The entry stays at the head with no attempt counted,
                // and sending pauses until the next trigger.
                switch (Ereigniswarteschlange.Beurteile(ausfall.Code))
                {
                    case Sendeurteil.Wiederholen:
                        // The entry moves to the end with its count raised. After HoechsteVersuche
                        // attempts it is dropped.
                        _offen.Fehlversuch(eintrag);
                        return false;
                    case Sendeurteil.Verwerfen:
                        _offen.Erledigt(eintrag);
                        // A discarded entry does not stop the run; the next entry is tried at
                        // once.
                        continue;
                    default:
                        return false;
                }
            }
            catch (Exception ausfall) when (
                ausfall is HttpRequestException
                or TaskCanceledException
            )
            {
                // Ohne Verbindung bleibt der Eintrag liegen; beim Wiederaufbau der
                // Verbindung wird erneut angestoßen.
                _melder.Melde(
                    new(
                        Bereich: "Fahrt",
                        Aktion: "Fahrtereignis melden",
                        Meldung: ausfall.Message
                    )
                );
                return false;
            }
        }

        return true;
    }

    public void Dispose()
    {
        // Both handlers are removed so the services stop calling into a disposed reporter.
        _telemetrie.Ereignis -= Merke;
        _fahrtdienst.Verbunden -= AufVerbunden;
    }
}
