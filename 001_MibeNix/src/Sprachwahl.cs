namespace MibeNix;

/// <summary>Eine wählbare Sprache – kein Satz, nur Träger ihres Kürzels und ihres Namens.</summary>
public sealed record Sprachwahl(string Kuerzel, string Name);
