namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Der Beginn der ausstehenden Etappe: Anzeigekilometer und Weltposition aus dem Spiel.
/// </summary>
public sealed record Etappenbeginn(double TachoKm, double X, double Z);

/// <summary>
/// Die Ankunft der ausstehenden Etappe: Anzeigekilometer, Weltposition, ob ein Sprung vorlag, und die
/// Kilometer einer Fährfahrt.
/// </summary>
public sealed record Ankunftsmeldung(double TachoKm, double X, double Z, bool Sprung, double FaehreKm);
