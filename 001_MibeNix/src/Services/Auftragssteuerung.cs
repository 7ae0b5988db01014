using MibeNix.Auftragswache;
using MibeNix.Contracts.Jobs;
using MibeNix.Fahrt;

namespace MibeNix.Services;

/// <summary>
/// Was der Fahrtmesser vom laufenden Auftrag lesen darf, über die Regieaufträge
/// (ADR-002), ohne dass der Fahrtstreifen an der Wache hängt.
/// </summary>
public sealed class Auftragssteuerung : IAuftragssteuerung
{
    private readonly Auftragswaechter _waechter;

    public Auftragssteuerung(Auftragswaechter waechter)
    {
        _waechter = waechter;
        // Forwards the watcher's state changes, so the trip display subscribes here and not to the
        // watcher.
        _waechter.Zustandgewechselt += () => Gewechselt?.Invoke();
    }

    public bool Laeuft => _waechter.Laeuft;
    public LaufenderAuftrag? Gefuehrt => _waechter.Gefuehrt;
    public bool Pausiert => _waechter.IstPausiert;
    public bool VonHand => _waechter.VonHandPausiert;

    public event Action? Gewechselt;

    /// <summary>
    /// These are the manual pause, resume and cancel paths, kept separate from those driven by
    /// telemetry.
    /// </summary>
    public Task PausiereAsync() => _waechter.PausiereVonHandAsync();
    public Task SetzeFortAsync() => _waechter.SetzeFortVonHandAsync();
    public Task BrichAbAsync() => _waechter.BrichAbVonHandAsync();
}
