namespace MibeNix.Contracts.Companies;

/// Ein Zugang für ein Speditionskonto, den die Adminansicht einbuchen will — ohne Fahrt, die ihn erklärt, daher mit einem Zweck, der an Stelle des Referenzschlüssels aufgeblättert wird.
public sealed record Speditionsbuchungswunsch(long Cents, string Zweck);
