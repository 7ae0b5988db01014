namespace MibeNix.Contracts.Karte;

/// <summary>Eine Kartenerweiterung mit Schlüssel und Anzeigename.</summary>
public sealed record Kartenerweiterung(string Schluessel, string Name);
