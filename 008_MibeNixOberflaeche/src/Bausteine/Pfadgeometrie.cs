/*
 * Turns a non-empty SVG path string from a binding into an Avalonia Geometry with Geometry.Parse,
 * and gives null for any other value; ConvertBack always throws.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>Wandelt einen SVG-Pfad in eine vektorbasierte Geometrie.</summary>
public sealed class Pfadgeometrie : IValueConverter
{
    /// <summary>
    /// Single shared instance, since the converter holds no state.
    /// </summary>
    public static readonly Pfadgeometrie Wert = new();

    public object? Convert(object? value, Type ziel, object? hinweis, CultureInfo kultur)
        => value is string pfad && pfad.Length > 0 ? Geometry.Parse(pfad) : null;

    public object? ConvertBack(object? value, Type ziel, object? hinweis, CultureInfo kultur)
        => throw new NotSupportedException();
}
