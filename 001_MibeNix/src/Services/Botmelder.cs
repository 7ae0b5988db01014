/*
 * Reports this device's ID to the server once at construction, and again whenever the session
 * changes or the watcher creates or resumes a job. It also hands the watcher a delegate that reads
 * the vehicle watcher's intervention state.
 */
using System.Net.Http;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Diagnose;

namespace MibeNix.Services;

/// <summary>
/// Meldet dieses Gerät beim Server, sobald die Sitzung wechselt oder ein Auftrag
/// angelegt oder fortgesetzt wird.
/// </summary>
public sealed class Botmelder
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly Fehlermelder _melder;
    private bool _laeuft;

    public Botmelder(Auftragswaechter waechter, Fahrzeugwaechter fahrzeug, SessionState sitzung, ApiClient api, Fehlermelder melder)
    {
        _api = api;
        _sitzung = sitzung;
        _melder = melder;

        // A delegate is passed, so the watcher reads the current value on every call instead of a
        // copy.
        waechter.EingriffAktiv = () => fahrzeug.EingriffAktiv;

        _sitzung.Changed += () => _ = MeldeAsync();
        waechter.Angelegt += auftrag => _ = MeldeAsync();
        waechter.Fortgesetzt += auftrag => _ = MeldeAsync();
        _ = MeldeAsync();
    }

    private async Task MeldeAsync()
    {
        // A trigger that arrives while a report is in flight is dropped, not queued; nothing is
        // sent without a logged-in user.
        if (_laeuft || _sitzung.User is null) return;
        _laeuft = true;
        try
        {
            await _api.GeraetMeldenAsync(Geraetekennung.Hole());
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            // Only API, HTTP and cancellation errors are caught and reported; other exceptions
            // stay in the discarded task.
            _melder.Melde(new Fehlermeldung("Konto", "Gerät melden", ex.Message));
        }
        finally
        {
            // Reset in finally, so a later trigger can report again even after a failure.
            _laeuft = false;
        }
    }
}
