/*
 * Supplies two one-way Avalonia binding converters, each reachable through a shared static
 * instance; converting back is not supported and throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Vergleicht einen Wert mit einem Parameter, ergibt true bei Gleichheit.
/// </summary>
public class Gleich : IValueConverter
{
    public static Gleich Wert { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Compares the string forms, so the int 5 matches the parameter "5"; a null value with a
        // null parameter also matches, giving true.
        return string.Equals(value?.ToString(), parameter?.ToString());
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Erzeugt aus einer SVG-Pfadbeschreibung eine StreamGeometry.
/// </summary>
public class Pfadgeometrie : IValueConverter
{
    public static Pfadgeometrie Wert { get; } = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string pfad)
        {
            // Non-string input, including null, yields null and skips parsing entirely.
            return null;
        }
        return StreamGeometry.Parse(pfad);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
