using System.Windows;
using System.Windows.Media;

namespace MibeNix.Bausteine;

/// <summary>Die Farben der XP-Anzeigen: aus dem Thema oder aus dem Auftrag.</summary>
internal static class Xpfarben
{
    /// <summary>Weiß, wenn der Schlüssel fehlt oder keine Farbe ist.</summary>
    public static Color Thema(FrameworkElement steuerung, string schluessel) =>
        steuerung.TryFindResource(schluessel) is Color farbe ? farbe : Colors.White;

    /// <summary>Leerer oder unlesbarer Text gibt null.</summary>
    public static Color? Hex(string? hex)
    {
        if (string.IsNullOrEmpty(hex)) return null;
        try { return (Color)ColorConverter.ConvertFromString(hex); }
        catch (FormatException) { return null; }
    }

    /// <summary>Farbe des Auftrags, sonst die Themenfarbe für den Bus- oder den Normalbetrieb.</summary>
    public static Color Akzent(FrameworkElement steuerung, string? hex, bool bus) =>
        Hex(hex) ?? Thema(steuerung, bus ? "PsColorKuerbis" : "PsColorCyan");

    public static SolidColorBrush Pinsel(Color farbe, double deckkraft = 1)
    {
        var pinsel = new SolidColorBrush(farbe) { Opacity = deckkraft };
        pinsel.Freeze();
        return pinsel;
    }
}
