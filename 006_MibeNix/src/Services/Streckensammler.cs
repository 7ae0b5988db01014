/*
 * Reads the game's routes in a background task and reports them to the server, at most once per
 * rest period and never twice at the same time. Sammle is the cheap entry point and starts
 * SammleAsync without awaiting it; errors go to the Fehlermelder, not to the caller.
 */
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Diagnose;

namespace MibeNix.Services;

/// Liest die Spielstrecken und meldet sie dem Server.
public sealed class Streckensammler
{
    private readonly ApiClient _api;
    private readonly Fehlermelder _melder;
    private DateTime _zuletzt;
    private bool _laeuft;

    public Streckensammler(ApiClient api, Fehlermelder melder)
    {
        _api = api;
        _melder = melder;
        // MinValue lets the very first Sammle call pass the rest-period check at once.
        _zuletzt = DateTime.MinValue;
    }

    /// Holt die Strecken nach, sofern seit der letzten Runde die Ruhezeit verstrichen ist.
    public void Sammle()
    {
        var jetzt = DateTime.UtcNow;
        if (_laeuft || jetzt - _zuletzt < Spielstreckenregeln.Ruhe)
        {
            return;
        }
        _laeuft = true;
        _zuletzt = jetzt;
        _ = SammleAsync();
    }

    private async Task SammleAsync()
    {
        try
        {
            var strecken = await Task.Run(Frachtleger.LiesStrecken);
            if (strecken.Length > 0)
            {
                // An empty route list is never sent.
                await _api.SpielstreckenMeldenAsync(new Spielstreckenmeldung(0, strecken));
            }
        }
        catch (Exception ausnahme)
        {
            _melder.Melde(new Fehlermeldung("Dispo", "Spielstrecken melden", ausnahme.Message));
        }
        finally
        {
            // Cleared even on failure, otherwise every later Sammle call would return early.
            _laeuft = false;
        }
    }
}
