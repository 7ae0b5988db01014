using System;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Data.Converters;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Die Füllung eines Sterns: voll eingefärbt, wo die Stufe die Schwelle aus
/// dem Parameter erreicht, sonst mit dem leisen Textpinsel.
///
/// Fehlt dieser Pinsel in den Ressourcen, wird der Stern voll eingefärbt.
/// </summary>
public sealed class Sternefuellung : IValueConverter
{
    public static readonly Sternefuellung Wert = new();

    private static readonly IBrush Voll =
        new ImmutableSolidColorBrush(Color.FromRgb(251, 191, 36));

    public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // A missing or non-int level counts as zero.
        var stufe = value is int a ? a : 0;
        var schwelle = parameter is string s && int.TryParse(s, out var z) ? z : 0;

        // A missing or non-numeric parameter gives a threshold of zero, and then the star is never
        // filled on the level alone. For example, level 3 with parameter "4" is grey and with
        // parameter "3" is full.
        if (schwelle > 0 && stufe >= schwelle)
        {
            return Voll;
        }

        // With no application or no such brush resource, the star falls back to the full colour.
        return Avalonia.Application.Current?.TryGetResource(
                   "PsBrushTextQuiet", null, out var fund) == true
               && fund is IBrush grau
            ? grau
            : Voll;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => throw new NotSupportedException();
}
