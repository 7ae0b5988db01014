using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MibeNix.Fahrt;

/// <summary>
/// Setzt eine Zahl in eine WPF-<see cref="GridLength"/> um — mit dem Parameter <c>px</c> in Pixeln,
/// sonst als Stern-Anteil. Ungültige Werte werden zu <c>0</c>.
/// </summary>
public sealed class Spaltenmass : IValueConverter
{
    public object Convert(object value, Type zielart, object zusatz, CultureInfo kultur)
    {
        // Only finite doubles count. An int, NaN or infinity gives 0, and negative widths become
        // 0.
        var breite = value is double b && double.IsFinite(b) ? Math.Max(0, b) : 0;
        // Only the exact string "px" selects pixels; any other parameter, including null, gives a
        // star width.
        return new GridLength(breite, zusatz is "px" ? GridUnitType.Pixel : GridUnitType.Star);
    }

    public object ConvertBack(object value, Type zielart, object zusatz, CultureInfo kultur)
        => value is GridLength g ? g.Value : Binding.DoNothing;
}

/// <summary>
/// Stern-Maß aus einem Anteil zwischen <c>0</c> und <c>1</c>; mit dem Parameter <c>rest</c> wird der
/// Rest zu <c>1</c> verwendet.
/// </summary>
public sealed class Sternanteil : IValueConverter
{
    public object Convert(object value, Type zielart, object zusatz, CultureInfo kultur)
    {
        // Accepts double or float. Anything else, such as an int, counts as 0.
        var anteil = value is double d ? d : value is float f ? f : 0;
        // NaN and infinities become 0 before "rest" is applied, so with "rest" they yield 1*.
        anteil = double.IsFinite(anteil) ? Math.Clamp(anteil, 0, 1) : 0;
        // The complement for the neighbouring column: 0.3 becomes 0.7*, so the two columns
        // together always total 1*.
        if (zusatz is "rest") anteil = 1 - anteil;
        return new GridLength(anteil, GridUnitType.Star);
    }

    public object ConvertBack(object value, Type zielart, object zusatz, CultureInfo kultur)
        => throw new NotSupportedException();
}
