using System.Globalization;
using Avalonia.Data.Converters;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Multipliziert den ersten Wert, auf 0 bis 1 begrenzt, mit dem zweiten, damit
/// ein Stern anteilig sichtbar ist.
/// </summary>
public sealed class Sternanteil : IMultiValueConverter
{
    public object Convert(
        IList<object?> werte,
        Type zielart,
        object? zusatz,
        CultureInfo kultur)
    {
        // Only double or float counts; anything else, including a missing value, is 0.
        var stand = werte.Count > 0 ? werte[0] switch
        {
            double d => d,
            float f => f,
            _ => 0d
        } : 0d;
        // The second value must be a double; otherwise the result is always 0.
        var bedingung = werte.Count > 1 && werte[1] is double d2 ? d2 : 0d;
        // NaN and infinities become 0, and the share is clamped, e.g. 1.3 times 24 gives 24.
        stand = double.IsFinite(stand) ? Math.Clamp(stand, 0, 1) : 0;

        return stand * bedingung;
    }
}
