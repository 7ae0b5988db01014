namespace MibeNix.Contracts.Niederlassungen;

/// <summary>Ein Bestell-Eintrag: diese Niederlassung bekommt diese Menge Diesel.</summary>
public sealed record Dieselbestellung(int NiederlassungId, int Liter);
