namespace MibeNix.Fahrt;

using System.Collections.Generic;
using MibeNix.Contracts.Telemetrie;

/// <summary>
/// Der aktuelle Stand des Navis: Route, Abbiegehinweise und Restweg.
/// </summary>
/// <param name="Linie">Die Route als fortlaufende Koordinaten.</param>
/// <param name="Hinweise">Die anstehenden Manöver.</param>
/// <param name="Restmeter">Verbleibende Strecke in Metern.</param>
/// <param name="Restsekunden">Verbleibende Zeit in Sekunden.</param>
/// <param name="AusDemSpiel">Stammt die Route aus dem Spiel selbst?</param>
/// <param name="Hinweis">Ein begleitender Text.</param>
public sealed record Navistand(
    IReadOnlyList<double> Linie,
    IReadOnlyList<Manoever> Hinweise,
    float Restmeter,
    float Restsekunden,
    bool AusDemSpiel,
    string Hinweis)
{
    /// <summary>Kein Navistand.</summary>
    public static readonly Navistand Leer = new([], [], 0f, 0f, false, "");

    /// <summary>Die Straßen für die Kartenansicht.</summary>
    public IReadOnlyList<Kartenlinie> Strassen { get; init; } = [];

    /// <summary>Gibt es überhaupt eine Route?</summary>
    public bool HatRoute => Linie.Count >= 4;
}
