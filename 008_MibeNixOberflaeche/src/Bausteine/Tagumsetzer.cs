using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace MibeNix.Oberflaeche.Bausteine;

/// <summary>
/// Das Kurzzeichen eines Wochentags. Was keine Zahl ist, wird unverändert
/// durchgereicht.
/// </summary>
public sealed class Wochentagkuerzel : IValueConverter
{
    public object? Convert(object? value, Type? zielTyp, object? kein, CultureInfo? kultur)
    {
        if (value is not int tag)
        {
            // Null becomes an empty string, so the binding shows nothing.
            return value ?? "";
        }
        // Der Tag zählt ab Montag mit null; die Kurznamen der Kultur
        // fangen am Sonntag an.
        return CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[(1 + tag) % 7];
    }

    public object? ConvertBack(object? value, Type? zielTyp, object? kein, CultureInfo? kultur)
        => throw new NotSupportedException();
}

/// <summary>
/// Wahr, wenn der Wert als Text genau dem Parameter gleicht.
/// </summary>
public sealed class Gleich : IValueConverter
{
    public static readonly Gleich Wert = new();

    /// <summary>
    /// Both sides are compared as text, so the integer 3 equals the parameter "3", and two nulls
    /// count as equal.
    /// </summary>
    public object? Convert(object? value, Type? ziel, object? hinweis, CultureInfo? kultur)
        => string.Equals(value?.ToString(), hinweis?.ToString(), System.StringComparison.Ordinal);

    public object? ConvertBack(object? value, Type? ziel, object? hinweis, CultureInfo? kultur)
        => throw new NotSupportedException();
}
