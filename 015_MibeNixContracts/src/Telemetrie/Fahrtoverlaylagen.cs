using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Die Lage eines Overlays.
/// </summary>
public enum Fahrtoverlaylage
{
    /// <summary>Irgendwo im Spiel, mit der Maus zu verschieben.</summary>
    Frei,

    /// <summary>Eine Leiste über die volle Breite am oberen Rand.</summary>
    LeisteOben,

    /// <summary>Eine Leiste über die volle Breite am unteren Rand.</summary>
    LeisteUnten,

    /// <summary>Eine Karte am linken Rand, man schiebt sie nur hoch und runter.</summary>
    SeiteLinks,

    /// <summary>Eine Karte am rechten Rand, nur hoch und runter.</summary>
    SeiteRechts
}

/// <summary>
/// Helpers for reading, classifying and placing overlay positions; relative positions are fractions
/// of the free space left inside the anchor.
/// </summary>
public static class Fahrtoverlaylagen
{
    /// <summary>
    /// The same value AusNummer falls back to, so a missing and a broken setting both give a free
    /// card.
    /// </summary>
    public const Fahrtoverlaylage Standard = Fahrtoverlaylage.Frei;

    /// <summary>Zum Lesen aus der Einstellungsdatei, jeder Wert außerhalb der Liste wird Frei.</summary>
    public static Fahrtoverlaylage AusNummer(int nummer) =>
        Enum.IsDefined(typeof(Fahrtoverlaylage), nummer) ? (Fahrtoverlaylage)nummer : Fahrtoverlaylage.Frei;

    /// <summary>Eine Leiste am oberen oder unteren Rand.</summary>
    public static bool IstLeiste(this Fahrtoverlaylage lage) =>
        lage is Fahrtoverlaylage.LeisteOben or Fahrtoverlaylage.LeisteUnten;

    /// <summary>Eine Karte am linken oder rechten Rand, auf der man nur hoch und runter ziehen kann.</summary>
    public static bool IstSeite(this Fahrtoverlaylage lage) =>
        lage is Fahrtoverlaylage.SeiteLinks or Fahrtoverlaylage.SeiteRechts;

    /// <summary>
    /// Die Ecke eines Overlays, in Pixeln, innerhalb des Ankers. <paramref name="relX"/> und
    /// <paramref name="relY"/> sind die relative Lage zwischen 0 und 1.
    /// </summary>
    public static Overlayplatz Platz(Fahrtoverlaylage lage, double relX, double relY, Ankerflaeche anker, double overlayBreite, double overlayHoehe)
    {
        // Free space beside and below the overlay; clamped at zero so an overlay larger than the
        // anchor sits at its corner instead of moving out to the left or top.
        double rest = Math.Max(0, anker.Breite - overlayBreite);
        double resth = Math.Max(0, anker.Hoehe - overlayHoehe);
        // Stored fractions outside 0 to 1 are pulled back in, so the overlay never leaves the
        // anchor.
        double x = Math.Clamp(relX, 0d, 1d);
        double y = Math.Clamp(relY, 0d, 1d);
        // Example: anchor 1000 wide at Links 0, overlay 200 wide, relX 0.5 gives Links 400. Bars
        // take the full anchor width and ignore both fractions; side cards ignore relX.
        return lage switch
        {
            Fahrtoverlaylage.LeisteOben => new Overlayplatz(anker.Links, anker.Oben, anker.Breite),
            Fahrtoverlaylage.LeisteUnten => new Overlayplatz(anker.Links, anker.Oben + resth, anker.Breite),
            Fahrtoverlaylage.SeiteLinks => new Overlayplatz(anker.Links, anker.Oben + resth * y, null),
            Fahrtoverlaylage.SeiteRechts => new Overlayplatz(anker.Links + rest, anker.Oben + resth * y, null),
            _ => new Overlayplatz(anker.Links + rest * x, anker.Oben + resth * y, null)
        };
    }

    /// <summary>
    /// Die relative Lage aus der Stelle, an die das Overlay gezogen wurde. Leisten behalten ihre
    /// bisherige Lage, Seitenkarten ändern nur die Höhe.
    /// </summary>
    public static (double X, double Y) AusGezogen(Fahrtoverlaylage lage, double relX, double relY, double links, double oben, Ankerflaeche anker, double overlayBreite, double overlayHoehe)
    {
        // Bars do not move when dragged, so the stored fractions stay as they were.
        if (IstLeiste(lage))
        {
            return (relX, relY);
        }

        // Unlike Platz this is not clamped; zero or negative free space is handled below by
        // returning 0.
        double rest = anker.Breite - overlayBreite;
        double resth = anker.Hoehe - overlayHoehe;
        // Example: anchor Oben 0, Hoehe 800, overlay 200 high dropped at Oben 300 gives 300 / 600
        // = 0.5. The division is skipped when no space is left.
        double y = resth > 0 ? Math.Clamp((oben - anker.Oben) / resth, 0d, 1d) : 0d;
        if (IstSeite(lage))
        {
            // A side card keeps its stored X so its edge does not change when it is dragged up or
            // down.
            return (relX, y);
        }

        double x = rest > 0 ? Math.Clamp((links - anker.Links) / rest, 0d, 1d) : 0d;
        return (x, y);
    }

    /// <summary>Die Lagen in der Reihenfolge der Auswahl, mit Name und Wirkung für die Einstellungen.</summary>
    public static readonly IReadOnlyList<(Fahrtoverlaylage Lage, string Name, string Erklaerung)> Alle =
    [
        (Fahrtoverlaylage.Frei, "Frei", "Cockpitkarte, überall hinziehbar."),
        (Fahrtoverlaylage.LeisteOben, "Leiste oben", "Cockpitleiste über die ganze Breite am oberen Rand, mit Fahrzeug, Gang, Tempo, Spielzeit und Fracht."),
        (Fahrtoverlaylage.LeisteUnten, "Leiste unten", "Cockpitleiste über die ganze Breite am unteren Rand."),
        (Fahrtoverlaylage.SeiteLinks, "Seite links", "Cockpitkarte am linken Rand, nur hoch und runter."),
        (Fahrtoverlaylage.SeiteRechts, "Seite rechts", "Cockpitkarte am rechten Rand, nur hoch und runter."),
    ];
}

/// <summary>
/// Die Fläche, in der ein Fahrtoverlay liegt (Fenster oder Spiel), in Pixeln.
/// </summary>
public readonly record struct Ankerflaeche(double Links, double Oben, double Breite, double Hoehe);

/// <summary>
/// Wohin ein Fahrtoverlay gezeichnet wird, in Pixeln. <see cref="Breite"/> füllt bei einer Leiste
/// die ganze Breite des Ankers, bei einer Karte gibt es sie nicht.
/// </summary>
public readonly record struct Overlayplatz(double Links, double Oben, double? Breite);

/// <summary>
/// Die gemeinsamen Regeln der Fahrtoverlays: wie groß sie gezeichnet werden und wie Spielzeit
/// und Gang als Text aussehen.
/// </summary>
public static class Fahrtoverlayregeln
{
    /// <summary>
    /// Size settings in percent; 100 is the normal size and is also what zero or negative input
    /// falls back to.
    /// </summary>
    public const int Standard = 100;
    public const int Kleinste = 70;
    public const int Groesste = 160;
    public const int Schritt = 5;

    private static readonly string[] Wochentage = ["Mo", "Di", "Mi", "Do", "Fr", "Sa", "So"];

    /// <summary>
    /// Rounds to the nearest 5 and keeps it within 70 to 160. Example: 83 gives 85, 200 gives 160,
    /// 0 gives 100.
    /// </summary>
    public static int SaeubereGroesse(int prozent)
    {
        if (prozent <= 0)
        {
            return Standard;
        }

        // Math.Round rounds halves to even, so 72.5 percent steps, e.g. 12 / 5 = 2.4 gives 10
        // before clamping to 70.
        return Math.Clamp((int)(Math.Round(prozent / (double)Schritt) * Schritt), Kleinste, Groesste);
    }

    /// <summary>Der Schrift- und Grafikfaktor, aus den Prozent.</summary>
    public static double Faktor(int prozent) => SaeubereGroesse(prozent) / 100d;

    public static string Text(int prozent)
    {
        int p = SaeubereGroesse(prozent);
        // Uses the cleaned value, so 98 percent, which rounds to 100, is also shown as "Normal".
        return p == Standard ? "Normal" : $"{p} %";
    }

    /// <summary>Wochentag Stunde:Minute aus den Spielminuten, leer solange kein Spielstand geladen ist.</summary>
    public static string Spielzeit(int minuten)
    {
        // Zero is taken to mean no save is loaded, so nothing is shown instead of a Monday
        // midnight.
        if (minuten <= 0)
        {
            return "";
        }

        // Minute 0 is Monday 00:00. Example: 1500 minutes gives "Di 01:00"; the week wraps every
        // 10080 minutes.
        return $"{Wochentage[(minuten / 1440) % 7]} {(minuten % 1440) / 60:00}:{minuten % 60:00}";
    }

    /// <summary>N für neutral und R1, R2 für den Rückwärtsgang, so wie der LKW sie nennt.</summary>
    public static string Gang(int gang) => gang switch
    {
        0 => "N",
        < 0 => $"R{-gang}",
        _ => $"{gang}"
    };
}
