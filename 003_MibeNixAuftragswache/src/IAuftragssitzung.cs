namespace MibeNix.Auftragswache;

/// <summary>
/// Die Anmeldung des Geräts an den Diensten.
/// </summary>
public interface IAuftragssitzung
{
    bool Angemeldet { get; }

    /// <summary>Ob ein Mietlastzug gefahren werden darf; ohne eigene Umsetzung immer erlaubt.</summary>
    bool DarfMietLkw => true;

    event Action? Gewechselt;
}
