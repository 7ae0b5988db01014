namespace MibeNix.Contracts.Dispo;

/// <summary>Ob eine Ankunft zählt, und wenn nicht, warum.</summary>
public sealed record Ankunftsergebnis(bool Gezaehlt, string Grund);
