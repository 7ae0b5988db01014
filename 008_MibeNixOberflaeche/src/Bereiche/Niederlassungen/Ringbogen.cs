using System;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Wandelt die erste Laenge einer Zeichenkette in den Winkel eines Bogens auf einem Kreis mit Radius 5,5 um.</summary>
public sealed class Ringbogen : IValueConverter
{
    private const double Umfang = 2 * Math.PI * 5.5;

    /// <summary>
    /// Only the first space-separated token is parsed, with the invariant culture. For example,
    /// "17.28 34.56" gives 17.28 / 34.56 * 360 = 180 degrees. Null, empty or unparsable input gives
    /// 0, and the result never reaches 360.
    /// </summary>
    public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur) =>
        double.TryParse((value as string ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(), NumberStyles.Float, CultureInfo.InvariantCulture, out var groesse)
            ? Math.Clamp(groesse / Umfang * 360, 0, 359.99)
            : 0d;

    public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur) => throw new NotSupportedException();
}

/// <summary>
/// Abwickelt die Skalierung der Balken und begrenzt sie.
/// </summary>
public sealed class Balkenbreite : IValueConverter {
    /// <summary>
    /// Any value that is not a double yields width 0. Only X is scaled, clamped to 0..1, and Y
    /// stays 1.
    /// </summary>
    public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur) =>
        new ScaleTransform(value is double wert ? Math.Clamp(wert, 0, 1) : 0, 1);

    public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur) => throw new NotSupportedException();
}
