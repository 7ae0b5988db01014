using System;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Macht aus einer Hexfarbe den Pinsel für den Rollenrand; ein fehlendes
/// '#' wird vorangestellt. Ist die Farbe leer oder nicht lesbar, bleibt
/// die Eigenschaft ungesetzt.
/// </summary>
public sealed class Rollenrand : IValueConverter
{
    public object Convert(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
    {
        // An empty or blank string sets nothing, so the property keeps its style or default value.
        if (value is not string hex || hex.Trim().Length == 0)
        {
            return AvaloniaProperty.UnsetValue;
        }

        var sauber = hex.Trim();
        // After the blank check the trimmed string has at least one character, so index zero
        // exists.
        if (sauber[0] != '#')
        {
            sauber = "#" + sauber;
        }

        // A value that cannot be parsed also sets nothing rather than a fallback colour, so it
        // reports no error.
        return Color.TryParse(sauber, out var farbe)
            ? new ImmutableSolidColorBrush(farbe)
            : AvaloniaProperty.UnsetValue;
    }

    public object ConvertBack(object? value, Type zielart, object? zusatz, System.Globalization.CultureInfo kultur)
        => throw new NotSupportedException();
}
