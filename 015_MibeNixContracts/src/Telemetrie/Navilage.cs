using System.Globalization;

namespace MibeNix.Contracts.Telemetrie;

public sealed record Navilage(double Anteil, IReadOnlySet<string> Aus, bool Klassisch = false);

/// <summary>
/// Die gespeicherte Aufteilung der Naviansicht: Anteil der Straßensicht,
/// ausgeblendete Teile und ob die klassische Ansicht gewählt ist.
/// </summary>
public static class Naviansicht
{
    public const string Auftrag = "auftrag", Dispo = "dispo", Tacho = "tacho",
        Tank = "tank", Fahrzeug = "fahrzeug", Zustand = "zustand";

    public static IReadOnlyList<(string Schluessel, string Name)> Teile =>
    [
        (Auftrag, Anzeigetext.Text("Aktueller Auftrag")),
        (Naviansicht.Dispo, Anzeigetext.Text("Dispo-Plan")),
        (Tank, Anzeigetext.Text("Tankuhr")),
        (Fahrzeug, Anzeigetext.Text("Fahrzeug")),
        (Zustand, Anzeigetext.Text("Zustand")),
    ];

    public const double Standardanteil = 0.6, Mindestanteil = 0.25, Hoechstanteil = 0.85;
    public const string Klassischmarke = "klassisch";
    public static readonly Navilage Anfang = new(Standardanteil, new HashSet<string>());

    public static Navilage Lies(string text)
    {
        // Null, empty or blank text yields the shared default layout, whose hidden set is empty.
        if (string.IsNullOrWhiteSpace(text)) return Anfang;
        var teile = text.Split('|');
        // An unreadable share falls back to the default. A readable one is clamped, so "0.9|tank"
        // loads as 0.85.
        var anteil = double.TryParse(teile[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var a) ? Begrenze(a) : Standardanteil;
        // Panel keys that are not listed in Teile are dropped. Empty and padded entries are
        // ignored, so " tank,,x " yields only "tank".
        var aus = teile.Length > 1 ? teile[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Where(s => Teile.Any(t => t.Schluessel == s)).ToHashSet() : new HashSet<string>();
        // The classic flag needs the third field to be exactly "klassisch" apart from surrounding
        // spaces. Anything else reads as false.
        return new Navilage(anteil, aus, teile.Length > 2 && teile[2].Trim() == Klassischmarke);
    }

    /// <summary>
    /// Hidden panels are written in ordinal order, so the same set always produces the same text.
    /// For example, share 0.6 with "tank" and "dispo" hidden is written as "0.6|dispo,tank", and
    /// Lies reads it back unchanged.
    /// </summary>
    public static string Schreib(Navilage lage) =>
        Begrenze(lage.Anteil).ToString("0.###", CultureInfo.InvariantCulture)
        + "|" + string.Join(',', lage.Aus.Order(StringComparer.Ordinal))
        + (lage.Klassisch ? "|" + Klassischmarke : "");

    /// <summary>Der Anteil in den erlaubten Grenzen; ungültige Werte ergeben den Standardanteil.</summary>
    public static double Begrenze(double anteil) => double.IsFinite(anteil) ? Math.Clamp(anteil, Mindestanteil, Hoechstanteil) : Standardanteil;
}

/// <summary>
/// Ein kommendes Manöver der Route, wie das Navi es listet: Art, Text und
/// Entfernung.
/// </summary>
public sealed record Naviabschnitt(Manoeverart Art, string Text, string Weite);

/// <summary>
/// Anzeigetexte des Navis: Manöver, Pfeile, Entfernungen und Spielzeit.
/// </summary>
public static class Navitexte
{
    /// <summary>Abkürzungen der Wochentage.</summary>
    private static string[] Tage => [Anzeigetext.Text("Mo"), Anzeigetext.Text("Di"), Anzeigetext.Text("Mi"), Anzeigetext.Text("Do"), Anzeigetext.Text("Fr"), Anzeigetext.Text("Sa"), Anzeigetext.Text("So")];

    /// <summary>
    /// Der Text zu einer Manöverart.
    /// </summary>
    public static string Text(Manoeverart art) => art switch
    {
        Manoeverart.LinksHalten => Anzeigetext.Text("links halten"),
        Manoeverart.RechtsHalten => Anzeigetext.Text("rechts halten"),
        Manoeverart.Links => Anzeigetext.Text("links abbiegen"),
        Manoeverart.Rechts => Anzeigetext.Text("rechts abbiegen"),
        Manoeverart.Wenden => Anzeigetext.Text("wenden"),
        Manoeverart.Kreisverkehr => Anzeigetext.Text("Kreisverkehr"),
        _ => Anzeigetext.Text("Ziel"),
    };

    /// <summary>
    /// Der Bildname der Pfeilgrafik; <c>null</c> oder unbekanntes Manöver
    /// zeigen die Fahrt geradeaus.
    /// </summary>
    public static string Pfeil(Manoeverart? art) => art switch
    {
        Manoeverart.LinksHalten => "linkshalten",
        Manoeverart.RechtsHalten => "rechtshalten",
        Manoeverart.Links => "links",
        Manoeverart.Rechts => "rechts",
        Manoeverart.Wenden => "wenden",
        Manoeverart.Ziel => "ziel",
        Manoeverart.Kreisverkehr => "kreisverkehr",
        _ => "gerade",
    };

    /// <summary>
    /// Die Entfernung, wie das Navi sie formuliert: unter einem Kilometer in
    /// gerundeten 50 m, sonst in Kilometern.
    /// </summary>
    public static string Weite(float meter)
    {
        // Ungültige oder negative Werte zählen als 0.
        if (!float.IsFinite(meter) || meter < 0) meter = 0;
        // Values below one kilometre are rounded to 50 m with round-half-to-even. For example, 975
        // m becomes 1000 m and 925 m becomes 900 m.
        if (meter < 1000) return Anzeigetext.Text("{0} m", (int)(Math.Round(meter / 50) * 50));
        var kilometers = meter / 1000;
        // From 10 km on, whole kilometres are shown with a dot as the thousands separator, so
        // 1,234,567 m gives "1.235 km".
        if (kilometers >= 10) return Anzeigetext.Text("{0} km", ((int)Math.Round(kilometers)).ToString("#,0", CultureInfo.InvariantCulture).Replace(',', '.'));
        // Below 10 km one decimal is shown with a comma, so 2500 m gives "2,5 km".
        return Anzeigetext.Text("{0} km", kilometers.ToString("0.0", CultureInfo.InvariantCulture).Replace('.', ','));
    }

    /// <summary>
    /// Abschnitte der noch zu fahrenden Route ab der übergebenen Verbleibendstrecke.
    /// </summary>
    public static IReadOnlyList<Naviabschnitt> Abschnitte(IReadOnlyList<Manoever> hinweise, float restmeter)
        => [.. hinweise.Select(hinweis => new Naviabschnitt(hinweis.Art, Text(hinweis), Weite(restmeter - hinweis.Restmeter)))];

    /// <summary>
    /// Der Text eines Hinweises; im Kreisverkehr mit der Nummer der Ausfahrt.
    /// </summary>
    public static string Text(Manoever hinweis) => hinweis.Art == Manoeverart.Kreisverkehr && hinweis.Ausfahrt > 0
        ? Anzeigetext.Text("Kreisverkehr, {0}. Ausfahrt", hinweis.Ausfahrt)
        : Text(hinweis.Art);

    /// <summary>
    /// Kalenderzeit aus Spielminuten seit Spielbeginn: Wochentag, Stunde und
    /// Minute.
    /// </summary>
    public static string Spielzeit(long minuten)
    {
        // Negative minutes give an empty text.
        if (minuten < 0) return "";
        // A day has 1440 minutes, and minute 0 falls on the first entry of Tage. For example, 1500
        // minutes gives the second weekday at 01:00.
        var tag = Tage[(minuten / 1440) % 7];
        var tageszeit = minuten % 1440;
        return $"{tag} {tageszeit / 60:00}:{tageszeit % 60:00}";
    }
}
