namespace MibeNix.Fahrt;

/// <summary>
/// Lage und Größe eines Fensters auf dem Bildschirm.
/// </summary>
/// <param name="Links">Abstand vom linken Rand in Pixel.</param>
/// <param name="Oben">Abstand vom oberen Rand in Pixel.</param>
/// <param name="Breite">Breite in Pixel.</param>
/// <param name="Hoehe">Höhe in Pixel.</param>
public sealed record Fensterlage(double Links, double Oben, double Breite, double Hoehe);
