/*
 * Maps a bound double to an end point at x 11, with y falling back to 0 for anything else.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public sealed class Linienende : IValueConverter
{
    public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
        => new Point(11, value is double y ? y : 0);

    public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur)
        => throw new NotSupportedException();
}
