using System;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Sichtbar, wenn der Wert die Zahl null ist; alles andere bleibt unsichtbar.
/// </summary>
public sealed class NullZuSichtbar : IValueConverter
{
    /// <summary>
    /// Only a boxed int counts; a long or a string "0" gives false.
    /// </summary>
    public object? Convert(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        => value is int wert && wert == 0;

    public object? ConvertBack(object? value, Type? targetType, object? parameter, System.Globalization.CultureInfo? culture)
        => throw new System.NotSupportedException();
}

/// <summary>
/// Kehrt einen Wahrheitswert um, in beide Richtungen.
/// </summary>
public sealed class Umgekehrt : IValueConverter
{
    /// <summary>
    /// Null and any value that is not a bool become true, in both directions. Converting back
    /// therefore does not always restore the original value.
    /// </summary>
    public object? Convert(object? value, Type? ziel, object? hinweis, System.Globalization.CultureInfo? kultur)
        => !(value is bool b && b);

    public object? ConvertBack(object? value, Type? ziel, object? hinweis, System.Globalization.CultureInfo? kultur)
        => !(value is bool b && b);
}

/// <summary>Sichtbar, wenn der Wert nicht wahr ist.</summary>
public sealed class NichtSichtbar : IValueConverter
{
    /// <summary>
    /// Returns a bool, not a visibility, so it has to be bound to a bool property such as
    /// IsVisible.
    /// </summary>
    public object? Convert(object? value, Type? ziel, object? hinweis, System.Globalization.CultureInfo? kultur)
        => !(value is bool b && b);

    public object? ConvertBack(object? value, Type? ziel, object? hinweis, System.Globalization.CultureInfo? kultur)
        => throw new System.NotSupportedException();
}
