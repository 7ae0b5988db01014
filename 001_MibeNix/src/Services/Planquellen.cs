/*
 * Adapters that expose existing services through the interfaces other code consumes: the trip
 * service as a driver source, the stage watch as a dispatch plan source, and the telemetry service
 * as both telemetry source and driven truck. Each constructor subscribes to its service's change
 * event and raises its own event in turn, converting driver rows with AlsStand where needed.
 */
using MibeNix.Fahrt;
using MibeNix.Services;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Niederlassungen;

namespace MibeNix.Services;

/// <summary>Der <see cref="Fahrtdienst" /> als Fahrerquelle.</summary>
public sealed class NeueFahrerquelle : Fahrt.IFahrerquelle
{
    private readonly Fahrtdienst _dienst;

    public NeueFahrerquelle(Fahrtdienst dienst)
    {
        _dienst = dienst;
        // Each change builds a new array of FahrerStand from the rows; the event is raised only if
        // someone has subscribed.
        _dienst.FahrerGeaendert += zeilen => Geaendert?.Invoke(
            zeilen.Select(zeile => zeile.AlsStand()).ToArray());
    }

    public bool Vorrangig => true;

    /// <summary>
    /// Builds a new converted array on every read rather than caching it.
    /// </summary>
    public IReadOnlyList<FahrerStand> Bekannt =>
        _dienst.Bekannt.Select(zeile => zeile.AlsStand()).ToArray();

    public event Action<IReadOnlyList<FahrerStand>>? Geaendert;

    public Task StarteAsync(Fahrtnutzer nutzer) => _dienst.StarteAsync();

    public Task MeldeAsync(TelemetrieStand stand, Fahrtnutzer nutzer) =>
        _dienst.MeldeAsync(stand);
}

/// <summary>Die <see cref="Etappenwache" /> als Dispo-Quelle.</summary>
public sealed class Dispoplanquelle : IDispoplanquelle
{
    private readonly Etappenwache _wache;

    public Dispoplanquelle(Etappenwache wache)
    {
        _wache = wache;
        _wache.Geaendert += () => Geaendert?.Invoke();
    }

    public Dispoplan? Plan => _wache.Plan;

    public event Action? Geaendert;
}

/// <summary>Der Telemetriedienst als Telemetriequelle und als gefahrener Lkw
/// fuer die Niederlassungen.</summary>
public sealed class Telemetriequelle : ITelemetriequelle, IGefahrenerLkw
{
    private readonly TelemetrieDienst _dienst;

    public Telemetriequelle(TelemetrieDienst dienst)
    {
        _dienst = dienst;
        _dienst.Geaendert += stand => Geaendert?.Invoke(stand);
    }

    public TelemetrieStand Stand => _dienst.Stand;

    public event Action<TelemetrieStand>? Geaendert;
}
