namespace MibeNix.Contracts.Wartung;

/// <summary>Eine gewünschte Prüfung für ein Fahrzeug oder einen Anhänger.</summary>
public sealed record Pruefwunsch(int FahrzeugId, bool IstAnhaenger, Pruefart Art);
