using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Hält den aktuellen Telemetriestand und reicht Änderungen und Spielereignisse an die
/// Zuhörer weiter.
/// </summary>
public sealed class TelemetrieDienst
{
    /// <summary>
    /// Der aktuelle Stand; zu Beginn wartend.
    /// </summary>
    private TelemetrieStand _stand = new(TelemetrieZustand.Warten, null, 0);
    public TelemetrieStand Stand => _stand;

    public event Action<TelemetrieStand>? Geaendert;
    public event Action<Spielereignis>? Ereignis;

    /// <summary>
    /// Meldet ein Ereignis aus dem Spiel an alle Zuhörer.
    /// </summary>
    public void Melde(Spielereignis ereignis) => Ereignis?.Invoke(ereignis);

    /// <summary>
    /// Übernimmt einen neuen Stand und meldet ihn nur, wenn er sich geändert hat.
    /// </summary>
    public void Setze(TelemetrieStand stand)
    {
        // Record equality compares all fields, so setting an identical state fires no event.
        if (_stand == stand)
        {
            return;
        }

        // The field is updated before the event fires, so a handler that reads Stand already sees
        // the new value.
        _stand = stand;
        Geaendert?.Invoke(stand);
    }
}
