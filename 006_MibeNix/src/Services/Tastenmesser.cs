/*
 * Keeps a Tastaturwache alive only while telemetry is not Aus, and disposes it when telemetry
 * switches to Aus. The Auftragswaechter receives a delegate that reports the time since the last
 * key, or null while no watch exists. Switches are posted to the SynchronizationContext captured
 * at construction, if there was one.
 */
using System.Threading;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Telemetrie;

namespace MibeNix.Services;

public sealed class Tastenmesser : IDisposable
{
    private Tastaturwache? _wache;
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;
    private readonly Lock _schloss = new();

    public Tastenmesser(TelemetrieDienst telemetrie, Auftragswaechter waechter)
    {
        waechter.SeitLetzterTaste = SeitLetzterTaste;
        telemetrie.Geaendert += Beobachte;
    }

    private TimeSpan? SeitLetzterTaste() => _wache?.SeitLetzterTaste;

    private void Beobachte(TelemetrieStand stand)
    {
        var laeuft = stand.Zustand != TelemetrieZustand.Aus;
        // Returns early when the watch already matches the state, e.g. running telemetry with an
        // existing watch.
        if (laeuft == (_wache != null))
        {
            return;
        }

        if (_oberflaeche == null)
        {
            Stelle(laeuft);
        }
        else
        {
            _oberflaeche.Post(_ => Stelle(laeuft), null);
        }
    }

    private void Stelle(bool laeuft)
    {
        lock (_schloss)
        {
            if (laeuft)
            {
                // ??= keeps an existing watch if two posted switches arrive in a row.
                _wache ??= new Tastaturwache();
            }
            else
            {
                _wache?.Dispose();
                _wache = null;
            }
        }
    }

    public void Dispose() => Stelle(false);
}
