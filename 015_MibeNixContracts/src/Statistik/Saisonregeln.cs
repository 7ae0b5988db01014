/*
 * Maps UTC dates to quarterly seasons, parses year-quarter identifiers and lists the seasons from
 * the current one back to the first. The remaining-days count and the runtime text both build on
 * the quarter that Aktuell derives from a date.
 */
using System.Globalization;

namespace MibeNix.Contracts.Statistik;

/// <summary>Die feste Einteilung der Jahreszeiten.</summary>
public static class Saisonregeln
{
    /// <summary>Die erste Saison.</summary>
    public static readonly Saison Erste = new(2026, 2);

    /// <summary>Die Saison ist das Quartal des Datums.</summary>
    public static Saison Aktuell(DateTime utc) => new(utc.Year, ((utc.Month - 1) / 3) + 1);

    /// <summary>
    /// Returns null instead of throwing, so "2026-2" parses but "2026-+2" or "2026- 2" does not,
    /// because NumberStyles.None rejects signs and inner spaces.
    /// </summary>
    public static Saison? AusKennung(string kennung)
    {
        if (string.IsNullOrWhiteSpace(kennung)) return null;
        var teile = kennung.Trim().Split('-');
        if (teile.Length != 2 || !int.TryParse(teile[0], NumberStyles.None, CultureInfo.InvariantCulture, out var jahr) || !int.TryParse(teile[1], NumberStyles.None, CultureInfo.InvariantCulture, out var quartal)
            || jahr is < 2000 or > 2100 || quartal is < 1 or > 4)
            return null;
        return new Saison(jahr, quartal);
    }

    /// <summary>Alle bisherigen Saisonen, die laufende zuerst.</summary>
    public static IReadOnlyList<Saison> Bisher(DateTime utc)
    {
        var liste = new List<Saison>();
        // Steps back through Vorige; a date before the first season yields an empty list.
        for (var saison = Aktuell(utc); saison.Beginn >= Erste.Beginn; saison = saison.Vorige)
            liste.Add(saison);
        return liste;
    }

    /// <summary>
    /// A started day counts as whole: at 2026-06-30 12:00 UTC half a day remains, giving 1.
    /// </summary>
    public static int RestTage(DateTime utc) => Math.Max(0, (int)Math.Ceiling((Aktuell(utc).Ende - utc).TotalDays));

    public static string Laufzeittext(Saison saison, DateTime utc)
    {
        // Record equality compares year and quarter, so any other season shows its months instead
        // of the days left.
        if (saison != Aktuell(utc)) return Anzeigetext.Text("{0}, {1}", saison.Name, saison.Monate);
        var rest = RestTage(utc);
        return rest == 1
            ? Anzeigetext.Text("{0}, noch 1 Tag bis zur nächsten Saison", saison.Name)
            : Anzeigetext.Text("{0}, noch {1} Tage bis zur nächsten Saison", saison.Name, rest);
    }
}
