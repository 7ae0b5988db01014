namespace MibeNix.Contracts.Wartung;

/// <summary>Ob ein Schaden oder Auftrag einen Lkw oder einen Anhänger betrifft.</summary>
public enum Fahrzeugart { Lkw, Anhaenger }
