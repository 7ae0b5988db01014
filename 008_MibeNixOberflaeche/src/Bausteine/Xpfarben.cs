/*
 * Reads colours from theme resources and mixes RGB channels. All three mixing helpers build opaque
 * colours from R, G and B only. Thema falls back to white when the key is missing or the resource
 * is not a Color. Hex yields null for empty or unparsable input, which lets Akzent fall back to
 * the theme colour.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Farben aus den Themenressourcen und einfache Farbrechnungen.
/// </summary>
internal static class Xpfarben
{
    public static Color Thema(Control steuerung, string schluessel) =>
        steuerung.TryFindResource(schluessel, out var wert) && wert is Color farbe
            ? farbe
            : Colors.White;

    public static Color? Hex(string? hex) =>
        !string.IsNullOrEmpty(hex) && Color.TryParse(hex, out var farbe) ? farbe : null;

    /// <summary>Farbe des Auftrags, sonst die Themenfarbe für den Bus- oder den Normalbetrieb.</summary>
    public static Color Akzent(Control steuerung, string? hex, bool bus) =>
        Hex(hex) ?? Thema(steuerung, bus ? "PsColorKuerbis" : "PsColorCyan");

    /// <summary>
    /// Each channel moves toward 255 by anteil, and the result is truncated: R 100 with anteil 0.5
    /// gives 177.
    /// </summary>
    public static Color Heller(Color farbe, double anteil) =>
        Color.FromRgb(
            (byte)(farbe.R + (255 - farbe.R) * anteil),
            (byte)(farbe.G + (255 - farbe.G) * anteil),
            (byte)(farbe.B + (255 - farbe.B) * anteil));

    /// <summary>
    /// Each channel is scaled by 1 − anteil: R 200 with anteil 0.3 gives 140.
    /// </summary>
    public static Color Dunkler(Color farbe, double anteil) =>
        Color.FromRgb(
            (byte)(farbe.R * (1 - anteil)),
            (byte)(farbe.G * (1 - anteil)),
            (byte)(farbe.B * (1 - anteil)));

    /// <summary>
    /// Linear blend per channel: anteil 0 gives a, 1 gives b, and 0.5 of R 0 and 200 gives 100.
    /// </summary>
    public static Color Mischung(Color a, Color b, double anteil) =>
        Color.FromRgb(
            (byte)(a.R + (b.R - a.R) * anteil),
            (byte)(a.G + (b.G - a.G) * anteil),
            (byte)(a.B + (b.B - a.B) * anteil));
}
