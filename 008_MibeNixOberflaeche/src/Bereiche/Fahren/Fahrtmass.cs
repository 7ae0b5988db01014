/*
 * Turns bound numbers into layout values for ride views. A colon-separated parameter picks the
 * rule with its first part, and the later parts are numeric arguments. The single-value path
 * computes one number and then shapes it to the target type. The multi-value path derives column
 * counts, grid modes, row counts and visibility flags from widths, heights and flags. Both paths
 * read numbers through shared helpers that turn non-finite or unknown inputs and missing arguments
 * into zero, and converting back throws.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public sealed class Fahrtmass : IValueConverter, IMultiValueConverter
{
    public Fahrtmass()
    {
    }

    private const double Bogenanteil = 0.75;
    private const double Kurzbogenanteil = 120d / 180d;
    private const double Kurzstartwinkel = 150d;
    private const double Startwinkel = 135d;
    private const double Markenbreite = 0.012;

    /// <summary>
    /// Arc rules clamp value/maximum to 0..1, e.g. "bogen:100" with 50 gives 0.5 × 0.75 = 0.375,
    /// and "winkel:100" with 50 gives 135 + 135 − 2.16 = 267.84; a maximum of zero or less yields 0
    /// or the start angle. "wahl" picks argument 1 to 5 by the clamped value, and unknown rules
    /// pass the value through.
    /// </summary>
    public object Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
    {
        double zahl = Zahl(value);
        var teile = (zusatz as string ?? "").Split(':');
        Func<int, double> Argument = index => Fahrtmass.Argument(teile, index);
        double ergebnis = teile[0] switch
        {
            "wenn" => zahl < Argument(1) ? Argument(2) : Argument(3),
            "hoehe" => zahl * Argument(1),
            "bogen" => Argument(1) > 0 ? Math.Clamp(zahl / Argument(1), 0d, 1d) * Bogenanteil : 0d,
            "marke" => zahl > 0 ? Markenbreite : 0d,
            "bogenkurz" => Argument(1) > 0 ? Math.Clamp(zahl / Argument(1), 0d, 1d) * Kurzbogenanteil : 0d,
            "winkelkurz" => Argument(1) > 0 ? Kurzstartwinkel + 240d * Math.Clamp(zahl / Argument(1), 0d, 1d) - 2.16 : Kurzstartwinkel,
            "wahl" => Argument(1 + Math.Clamp((int)zahl, 0, 4)),
            "winkel" => Argument(1) > 0 ? Startwinkel + 270d * Math.Clamp(zahl / Argument(1), 0d, 1d) - 2.16 : Startwinkel,
            _ => zahl
        };
        // The result becomes a right-only Thickness, a GridLength, a bool (true when positive), a
        // rounded int or a plain double, so one rule can feed several property types.
        var art = Nullable.GetUnderlyingType(zielart) ?? zielart;
        return art == typeof(Thickness) ? new Thickness(0, 0, ergebnis, 0)
            : art == typeof(GridLength) ? new GridLength(ergebnis)
            : art == typeof(bool) ? ergebnis > 0
            : art == typeof(int) ? (object)(int)Math.Round(ergebnis)
            : ergebnis;
    }

    public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur)
        => throw new NotSupportedException();

    public object? Convert(IList<object?> werte, Type zielart, object? zusatz, CultureInfo kultur)
    {
        var teile = (zusatz as string ?? "").Split(':');
        double mindestBreite = Argument(teile, 1);
        double mindestHoehe = Argument(teile, 2);
        var art = Nullable.GetUnderlyingType(zielart) ?? zielart;
        // With "spaltenmin:200:20", width 500 gives floor(520 / 220) = 2 columns; the cap is
        // argument 3 when positive, otherwise the count of true flags after the width, and the
        // result is never below 1.
        if (teile[0] == "spaltenmin")
        {
            double breite = werte.Count > 0 ? Zahl(werte[0]) : 0d;
            double luecke = Argument(teile, 2);
            int mehrfach = (int)Math.Floor((breite + luecke) / (mindestBreite + luecke));
            int hoechstens = Argument(teile, 3) > 0 ? (int)Argument(teile, 3)
                : werte.Skip(1).Count(wert => wert is true);
            return Math.Max(1, Math.Min(mehrfach, hoechstens));
        }
        if (teile[0] == "raster")
        {
            double breite = werte.Count > 0 ? Zahl(werte[0]) : 0d;
            double hoehe = werte.Count > 1 ? Zahl(werte[1]) : 0d;
            bool anzeigen = breite >= Argument(teile, 3);
            // Width under the minimum gives 0; otherwise a short height gives 4 or 2 and a tall
            // one 3 or 1, the higher mode chosen when width reaches argument 3.
            return breite < mindestBreite ? 0 : hoehe < mindestHoehe ? anzeigen ? 4 : 2 : anzeigen ? 3 : 1;
        }
        if (teile[0] == "spalten")
        {
            int spalten = werte.Count > 0 ? (int)Zahl(werte[0]) : 0;
            int mehrfach = werte.Count > 1 ? (int)Zahl(werte[1]) : 0;
            // Column values 2 and 4 force 2; any other value passes through the second input.
            return (spalten == 2 || spalten == 4) ? 2 : mehrfach;
        }
        if (teile[0] == "zeilen")
        {
            double breite = werte.Count > 0 ? Zahl(werte[0]) : 0d;
            double hoehe = werte.Count > 1 ? Zahl(werte[1]) : 0d;
            int zeilen = breite < mindestBreite && hoehe >= mindestHoehe ? 2 : 1;
            return art == typeof(int) ? (object)zeilen : (double)zeilen;
        }
        // Any other rule needs a true first input; "unten" then wants both width and height below
        // their minimums, and every other name wants the opposite.
        bool passt = werte.Count > 0 && werte[0] is bool treffer && treffer;
        bool klein = werte.Count > 2 && Zahl(werte[1]) < mindestBreite && Zahl(werte[2]) < mindestHoehe;
        return teile[0] == "unten" ? passt && klein : passt && !klein;
    }

    private static double Zahl(object? value) => value switch
    {
        double zahl => double.IsFinite(zahl) ? zahl : 0d,
        float zahl => float.IsFinite(zahl) ? zahl : 0d,
        int zahl => zahl,
        _ => 0d
    };

    private static double Argument(string[] teile, int index) =>
        teile.Length > index && double.TryParse(teile[index], NumberStyles.Float, CultureInfo.InvariantCulture, out double wert) ? wert : 0d;
}
