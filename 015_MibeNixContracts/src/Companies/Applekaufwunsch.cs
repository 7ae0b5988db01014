namespace MibeNix.Contracts.Companies;

/// <summary>
/// Schließt einen Kauf im Apple-Konto ab.
/// </summary>
/// <param name="SignierteTransaktion">Der Beleg so wie ihn Apple auf dem Gerät ausliefert.</param>
public sealed record Applekaufwunsch(string SignierteTransaktion);
