namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Ein Zielpunkt auf der Karte.
/// </summary>
public sealed record Zielpunkt(double X, double Z);
