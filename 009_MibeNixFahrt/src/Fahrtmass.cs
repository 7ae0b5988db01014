using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace MibeNix.Fahrt;

/// <summary>
/// Die Maße, die die Fahrt-Anzeige braucht: Bogenanteile und Zeigerwinkel aus einem Wert, dazu Ränder, Spalten,
/// Zeilen und Sichtbarkeiten aus den Abmessungen der Ansicht. Der Modus und seine Zahlen stehen im Zusatz.
/// </summary>
public sealed class Fahrtmass : IValueConverter, IMultiValueConverter
{
    /// <summary>Welchen Teil der Kreisbahn der Bogen überstreicht: drei Viertel.</summary>
    private const double Bogenanteil = 0.75;
    /// <summary>Welchen Teil der Kreisbahn der kurze Bogen überstreicht: zwei Drittel.</summary>
    private const double Kurzbogenanteil = 2.0 / 3.0;
    /// <summary>Von wo der kurze Bogen losgeht.</summary>
    private const double Kurzstartwinkel = 150;
    /// <summary>Von wo der Bogen losgeht.</summary>
    private const double Startwinkel = 135;
    /// <summary>Die Länge der Marke, sobald ein Ausschlag da ist.</summary>
    private const double Markenbreite = 0.012;

    /// <summary>Ein Wert, umgerechnet nach dem Modus im Zusatz und passend zur Zielart geliefert.</summary>
    public object? Convert(object? value, Type zielart, object? zusatz, CultureInfo kultur)
    {
        double ausschlag = Zahl(value);

        // zusatz: der Modus, dann seine Zahlen, durch Doppelpunkte getrennt.
        string[] teile = (zusatz as string ?? "").Split(':');
        // Missing or unparsable numbers count as 0, so a short zusatz gives zeros and never
        // throws.
        double Zusatzzahl(int index) => Argument(teile, index);

        double wert = teile[0] switch
        {
            // Unter der Grenze der erste Wert, sonst der zweite.
            "wenn" => ausschlag < Zusatzzahl(1) ? Zusatzzahl(2) : Zusatzzahl(3),

            "hoehe" => ausschlag * Zusatzzahl(1),

            // Welcher Teil der Kreisbahn gefüllt ist, gemessen am Vollausschlag.
            "bogen" => Zusatzzahl(1) > 0 ? Math.Clamp(ausschlag / Zusatzzahl(1), 0, 1) * Bogenanteil : 0,

            "marke" => ausschlag > 0 ? Markenbreite : 0,

            "bogenkurz" => Zusatzzahl(1) > 0 ? Math.Clamp(ausschlag / Zusatzzahl(1), 0, 1) * Kurzbogenanteil : 0,
            "winkelkurz" => Zusatzzahl(1) > 0 ? Kurzstartwinkel + Kurzbogenanteil * 360 * Math.Clamp(ausschlag / Zusatzzahl(1), 0, 1) - 2.16 : Kurzstartwinkel,

            // Einer von fünf Werten, nach dem Ausschlag gewählt.
            "wahl" => Zusatzzahl(1 + Math.Clamp((int)ausschlag, 0, 4)),
            "winkel" => Zusatzzahl(1) > 0 ? Startwinkel + Bogenanteil * 360 * Math.Clamp(ausschlag / Zusatzzahl(1), 0, 1) - 2.16 : Startwinkel,

            _ => ausschlag,
        };

        // A nullable target is converted like its underlying type.
        Type typ = Nullable.GetUnderlyingType(zielart) ?? zielart;
        if (typ == typeof(Thickness))
            return new Thickness(0, 0, wert, 0);
        if (typ == typeof(GridLength))
            return new GridLength(wert);
        if (typ == typeof(Visibility))
            return wert > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Any other target gets the raw double.
        return typ == typeof(int) ? (object)(int)Math.Round(wert) : wert;
    }

    public object ConvertBack(object? value, Type zielart, object? zusatz, CultureInfo kultur) => throw new NotSupportedException();

    /// <summary>Maße und Sichtbarkeiten aus den Abmessungen der Ansicht, nach dem Modus im Zusatz.</summary>
    public object? Convert(object?[]? werte, Type zielart, object? zusatz, CultureInfo kultur)
    {
        string[] teile = (zusatz as string ?? "").Split(':');
        double nortOkt = Argument(teile, 1);
        double nortRol = Argument(teile, 2);
        Type typ = Nullable.GetUnderlyingType(zielart) ?? zielart;
        bool nichtLeer() => werte?.Length > 0 && werte[0] is bool nicht && nicht;
        // eng() holds only when both width and height are below their limits; with fewer than
        // three values it is false.
        bool eng() => werte?.Length > 2 && Zahl(werte[1]) < nortOkt && Zahl(werte[2]) < nortRol;

        // Der Aufbau: je nach Breite und Höhe eine von drei Lagen, jede mit ihrem eigenen Maß.
        string modus = teile[0];
        if (modus == "aufbau" || modus == "aufbaustern")
        {
            double breite = werte?.Length > 0 ? Zahl(werte[0]) : 0;
            double hoehe = werte?.Length > 1 ? Zahl(werte[1]) : 0;
            // Position 2 when narrower than Argument 1; otherwise position 1 when narrower than
            // Argument 2 or height ≤ Argument 3; else 0. The value is then Argument 4 + position,
            // e.g. "aufbau:400:900:600:10:20:30" at 800×700 gives 20.
            int lage = breite < nortOkt ? 2 : breite < Argument(teile, 2) || hoehe <= Argument(teile, 3) ? 1 : 0;
            double s = Argument(teile, 4 + lage);

            if (typ == typeof(Visibility))
                return s > 0 ? Visibility.Visible : Visibility.Collapsed;
            // "aufbaustern" teilt den Rest als Stern zu, "aufbau" setzt Pixel.
            if (typ == typeof(GridLength))
                return new GridLength(s, teile[0] == "aufbaustern" ? GridUnitType.Star : GridUnitType.Pixel);
            return typ == typeof(int) ? (object)(int)Math.Round(s) : s;
        }

        // Die Spalten, in die die Liste bricht: so viele, wie Platz für jede Mindestbreite bleibt, höchstens aber
        // so viele, wie Einträge da sind – mindestens eine.
        if (teile[0] == "spaltenmin")
        {
            double breite = werte?.Length > 0 ? Zahl(werte[0]) : 0;
            double spalt = Argument(teile, 2);
            // The gap is added to the width because n columns have only n − 1 gaps. Example: width
            // 700, minimum 220, gap 10 gives floor(710 / 230) = 3.
            int fassend = (int)Math.Floor((breite + spalt) / (nortOkt + spalt));
            // Without a fixed count in Argument 3, the entries counted are the true flags after
            // the width.
            int komplett = Argument(teile, 3) > 0 ? (int)Argument(teile, 3) : werte.Skip(1).Count(w => w is bool nicht && nicht);
            // At least one column, even at width 0 or with no entries.
            return Math.Max(1, Math.Min(fassend, komplett));
        }

        // Die Rasteranordnung nach Breite und Höhe: 0 zu schmal, sonst 1 bis 4.
        if (teile[0] == "raster")
        {
            double breite = werte?.Length > 0 ? Zahl(werte[0]) : 0;
            double hoehe = werte?.Length > 1 ? Zahl(werte[1]) : 0;
            bool daneben = breite >= Argument(teile, 3);
            // Below Argument 1 in width gives 0; a height below Argument 2 gives 2 or 4, else 1 or
            // 3; reaching Argument 3 in width gives the larger number of each pair.
            return breite < nortOkt ? 0 : hoehe < nortRol ? daneben ? 4 : 2 : daneben ? 3 : 1;
        }

        // Bei zwei oder vier Einträgen zwei Spalten, sonst die angegebene Zahl.
        if (teile[0] == "spalten")
        {
            int anzahl = werte?.Length > 0 ? (int)Zahl(werte[0]) : 0;
            int spaltenZahl = werte?.Length > 1 ? (int)Zahl(werte[1]) : 0;
            // Counts are truncated to int before the check.
            return anzahl is 2 or 4 ? 2 : spaltenZahl;
        }

        // Die Höhe für die Kacheln: ein Anteil der Gesamthöhe, höchstens aber, was neben dem Stapel und dem Abstand frei bleibt.
        if (teile[0] == "kacheln")
        {
            double hoehe = werte?.Length > 0 ? Zahl(werte[0]) : 0;
            double stapel = werte?.Length > 1 ? Zahl(werte[1]) : 0;
            // Example: height 800, share 0.5, stack 300, gap 20 gives min(400, 480) = 400; never
            // below 0.
            return Math.Max(0, Math.Min(hoehe * Argument(teile, 2), hoehe - stapel - nortOkt));
        }

        if (teile[0] == "zeilen")
        {
            double breite = werte?.Length > 0 ? Zahl(werte[0]) : 0;
            double hoehe = werte?.Length > 1 ? Zahl(werte[1]) : 0;
            int zeilen = breite < nortOkt && hoehe >= nortRol ? 2 : 1;
            // Two rows only when narrow and tall enough at once.
            return typ == typeof(int) ? (object)zeilen : (double)zeilen;
        }

        bool gefuellt = nichtLeer();
        bool aufgebaut = eng();

        // "unten" shows when filled and tight, every other mode when filled and not tight; an
        // unfilled first value always collapses.
        return (teile[0] == "unten" ? gefuellt && aufgebaut : gefuellt && !aufgebaut) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object[]? ConvertBack(object? value, Type[] zielarten, object? zusatz, CultureInfo kultur) => throw new NotSupportedException();

    private static double Zahl(object? value)
    {
        // Only double, float and int are read; other types and NaN or infinity count as 0.
        double zahl = value is double d ? d : value is float f ? f : value is int i ? i : 0;
        return double.IsFinite(zahl) ? zahl : 0;
    }

    /// <summary>Die n-te Zahl im Zusatz; fehlt sie oder ist sie keine Zahl, zählt sie als Null.</summary>
    private static double Argument(string[] teile, int index)
    {
        double wert;
        // Invariant culture, so "0.5" in a XAML parameter parses the same under every UI culture.
        return teile.Length > index && double.TryParse(teile[index], NumberStyles.Float, CultureInfo.InvariantCulture, out wert) ? wert : 0;
    }
}
