namespace MibeNix.Contracts.Karte;

/// <summary>Eine Ebene der Karte: ihr Ordner, die Erweiterungen, die sie braucht, und die Zellen, die sie bedeckt.</summary>
public sealed record Kartenebene(string Ordner, string[] Braucht, int[][] Zellen);
