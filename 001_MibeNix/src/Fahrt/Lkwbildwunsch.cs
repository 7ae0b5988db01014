namespace MibeNix.Fahrt;

/// <summary>
/// Bitte um ein Bild von einem vorhandenen Lkw im Spiel.
/// </summary>
public sealed record Lkwbildwunsch(int Spiel, string Marke, string Modell);
