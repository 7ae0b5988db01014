/*
 * Stores and edits a layout of six named tiles, kept as a comma list of "name:width" entries laid
 * out in rows of three whose widths add up to twelve. Lies parses a stored string, falls back to
 * the default layout on any problem and rescales each row. Schreib turns a layout back into that
 * string. Tausche swaps two tiles and rebalances the rows involved. Versatz and Platz locate a
 * tile within its row.
 */
namespace MibeNix.Contracts.Telemetrie;

public static class Fahrtkacheln
{
    public const string Tacho = "tacho";
    public const string Auftrag = "auftrag";
    public const string Fahrzeug = "fahrzeug";
    public const string Tank = "tank";
    public const string Dispo = "dispo";
    public const string Zustand = "zustand";
    public const int Spalten = 3;
    public const double Reihenbreite = 12;
    public const double Mindestbreite = 2;

    public static readonly IReadOnlyList<string> Standard =
    [
        Tacho,
        Auftrag,
        Fahrzeug,
        Tank,
        Dispo,
        Zustand,
    ];

    public static IReadOnlyList<Kachelplatz> Anfang { get; } =
    [
        .. Standard.Select(kachel => new Kachelplatz(kachel, Grundbreite(kachel))),
    ];

    /// <summary>
    /// Default widths make both default rows add up to twelve: 4+5+3.
    /// </summary>
    public static double Grundbreite(string kachel) => kachel switch
    {
        Tacho or Tank => 4,
        Auftrag or Dispo => 5,
        _ => 3,
    };

    public static IReadOnlyList<Kachelplatz> Lies(string gespeichert)
    {
        var teile = (gespeichert ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var ordnung = teile.Select(LiesPlatz).OfType<Kachelplatz>().ToList();
        // A bad entry, a wrong count or a repeated name yields the default layout, so a returned
        // layout always holds each standard tile exactly once.
        if (teile.Length != Standard.Count
            || ordnung.Count != Standard.Count
            || ordnung.Select(platz => platz.Kachel).Distinct().Count() != Standard.Count)
        {
            return Anfang;
        }

        // Stored widths need not add up to twelve, so each row is rescaled; for example, widths 4,
        // 4 and 2 become 4.8, 4.8 and 2.4.
        for (var reihe = 0; reihe < ordnung.Count; reihe += Spalten)
        {
            Verteile(ordnung, Reihe(reihe), Reihenbreite);
        }

        return ordnung;
    }

    private static Kachelplatz? LiesPlatz(string teil)
    {
        var wert = teil.Split(':', StringSplitOptions.TrimEntries);
        var kachel = wert[0];
        // An unknown name or more than one colon rejects the entry, and a bare name gets its
        // default width.
        if (!Standard.Contains(kachel) || wert.Length > 2)
        {
            return null;
        }

        if (wert.Length == 1)
        {
            return new Kachelplatz(kachel, Grundbreite(kachel));
        }

        // The width is parsed with the invariant culture, matching Schreib, and must lie between 2
        // and 12.
        return double.TryParse(wert[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var breite)
            && breite >= Mindestbreite
            && breite <= Reihenbreite
                ? new Kachelplatz(kachel, breite)
                : null;
    }

    public static string Schreib(IReadOnlyList<Kachelplatz> ordnung) => string.Join(",", ordnung.Select(platz =>
        $"{platz.Kachel}:{platz.Breite.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)}"));

    public static IReadOnlyList<Kachelplatz> Tausche(IReadOnlyList<Kachelplatz> ordnung, string von, string nach)
    {
        var liste = ordnung.ToList();
        var quelle = liste.FindIndex(platz => platz.Kachel == von);
        var ziel = liste.FindIndex(platz => platz.Kachel == nach);
        // Unknown names or a swap of a tile with itself return the input unchanged.
        if (quelle < 0 || ziel < 0 || quelle == ziel)
        {
            return ordnung;
        }

        (liste[quelle], liste[ziel]) = (liste[ziel], liste[quelle]);
        // Within a single row the widths only move with the tiles, so the row still adds up to
        // twelve.
        if (quelle / Spalten == ziel / Spalten)
        {
            return liste;
        }

        // Capping at 8 leaves 4 for the other two tiles in the target row, which is their minimum
        // of 2 each.
        var breite = Math.Min(liste[ziel].Breite, 8);
        liste[ziel] = liste[ziel] with { Breite = breite };
        Verteile(liste, [.. Reihe(ziel).Where(stelle => stelle != ziel)], Reihenbreite - breite);
        Verteile(liste, Reihe(quelle), Reihenbreite);
        return liste;
    }

    /// <summary>
    /// Adds up the widths of the tiles to the left in the same row; for position 5 in rows of 4, 5
    /// and 3, it gives 9.
    /// </summary>
    public static double Versatz(IReadOnlyList<Kachelplatz> ordnung, int stelle) =>
        ordnung.Skip(stelle - (stelle % Spalten)).Take(stelle % Spalten).Sum(platz => platz.Breite);

    public static (int Reihe, int Spalte) Platz(int stelle) => (stelle / Spalten, stelle % Spalten);

    /// <summary>
    /// Gives the three positions of the row that holds the given position; for example, 4 gives 3,
    /// 4 and 5.
    /// </summary>
    private static IReadOnlyList<int> Reihe(int stelle) => [.. Enumerable.Range(stelle - (stelle % Spalten), Spalten)];

    /// <summary>
    /// Scales the widths at the given positions in proportion so that they add up to platz. The
    /// clamp keeps each width at least Mindestbreite and leaves Mindestbreite for every later slot.
    /// The last slot takes whatever remains.
    /// </summary>
    private static void Verteile(List<Kachelplatz> liste, IReadOnlyList<int> stellen, double platz)
    {
        var alt = stellen.Sum(stelle => liste[stelle].Breite);
        var rest = platz;
        for (var stelle = 0; stelle < stellen.Count; stelle++)
        {
            var noch = stellen.Count - stelle - 1;
            var breite = Math.Clamp(noch == 0 ? rest : liste[stellen[stelle]].Breite * platz / alt, Mindestbreite, rest - (Mindestbreite * noch));
            liste[stellen[stelle]] = liste[stellen[stelle]] with { Breite = breite };
            rest -= breite;
        }
    }
}
