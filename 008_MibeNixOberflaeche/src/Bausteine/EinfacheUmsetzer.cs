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

/// <summary>
/// Eine Zahl im Eingabefeld (Zahlfeld oder Textfeld, für decimal und int): ein geleertes Feld gilt als 0, statt dass die
/// Bindung mit einer InvalidCastException scheitert und die alte Zahl gilt; Buchstaben (oder Nachkommastellen für int)
/// lassen die Zahl stehen und melden sich als "keine gültige Zahl", nicht mit dem Text einer Ausnahme.
/// </summary>
public sealed class Betragsfeld : IValueConverter
{
    public static Betragsfeld Wert { get; } = new();

    public object? Convert(object? value, Type? ziel, object? hinweis, System.Globalization.CultureInfo? kultur) => value;

    public object? ConvertBack(object? value, Type? ziel, object? hinweis, System.Globalization.CultureInfo? kultur)
    {
        decimal? zahl = value switch
        {
            null => 0m,
            decimal wert => wert,
            string text when string.IsNullOrWhiteSpace(text) => 0m,
            string text when decimal.TryParse(text, System.Globalization.NumberStyles.Number, kultur, out var wert) => wert,
            _ => null,
        };
        if (zahl is { } z && ziel == typeof(int))
            return z == decimal.Truncate(z) && z is >= int.MinValue and <= int.MaxValue ? (int)z : Fehler();
        return zahl is { } betrag ? betrag : Fehler();
    }

    // DataValidationErrors zeigt von einer DataValidationException nur den Text.
    private static BindingNotification Fehler() =>
        new(new DataValidationException(MibeNix.Uebersetzung.Text("keine gültige Zahl")), BindingErrorType.DataValidationError);
}
