/*
 * Checks a requested bus line and matches planned routes against driven trips. Fehler runs its
 * checks in order and returns the first German error message, or null when the request is valid.
 * Haltliste trims the stop list and drops blank entries, and both Fehler and Verbinde rely on it.
 * Verbinde and Trenne turn a stop list into a '|'-joined string and back, which is why Fehler
 * rejects stops that contain the separator. Every city comparison goes through Gleich, which
 * ignores case, surrounding spaces and diacritics.
 */
using System.Globalization;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Dispo;

/// <summary>Die wachsenden Grenzen einer Buslinie.</summary>
public static class Buslinienregeln
{
    public const int StadtMaximum = 128;
    public const int NotizMaximum = 300;
    public const int TageHoechstens = 14;
    public const int HalteHoechstens = 8;
    public const char Trenner = '|';

    public static string? Fehler(Buslinienwunsch wunsch)
    {
        var von = wunsch.VonStadt.Trim();
        var nach = wunsch.NachStadt.Trim();
        if (von.Length == 0 || nach.Length == 0) return "Start und Ziel fehlen.";
        if (von.Length > StadtMaximum || nach.Length > StadtMaximum) return "Der Stadtname ist zu lang.";
        if (wunsch.Tage is < 1 or > TageHoechstens) return $"Die Frist geht von 1 bis {TageHoechstens} Tagen.";
        if ((wunsch.Notiz ?? "").Trim().Length > NotizMaximum) return "Die Notiz ist zu lang.";
        var halte = Haltliste(wunsch.Halte);
        if (halte.Count > HalteHoechstens) return $"Höchstens {HalteHoechstens} Zwischenhalte.";
        if (halte.Any(halt => halt.Length > StadtMaximum || halt.Contains(Trenner))) return "Ein Zwischenhalt ist ungültig.";
        // Start and goal may be the same city only when the line is a round trip, that is, when it
        // has at least one stop.
        if (Gleich(von, nach) && halte.Count == 0) return "Eine Rundfahrt braucht mindestens einen Zwischenhalt.";
        var fahrt = new List<string> { von };
        fahrt.AddRange(halte);
        fahrt.Add(nach);
        // Walks the full path (start, stops, goal) and rejects neighbours that are the same city;
        // for example A, A, B fails at i = 1.
        for (var i = 1; i < fahrt.Count; i++)
            if (Gleich(fahrt[i - 1], fahrt[i])) return "Zwei Halte hintereinander sind dieselbe Stadt.";
        return null;
    }

    public static IReadOnlyList<string> Haltliste(IReadOnlyList<string>? halte) =>
        (halte ?? Array.Empty<string>()).Select(halt => halt.Trim()).Where(halt => halt.Length > 0).ToList();

    public static string Verbinde(IReadOnlyList<string> halte) => string.Join(Trenner, Haltliste(halte));

    /// <summary>
    /// Entries are trimmed and empty ones dropped, so Trenne(Verbinde(x)) gives back Haltliste(x)
    /// for stops without '|'.
    /// </summary>
    public static IReadOnlyList<string> Trenne(string? halte) =>
        (halte ?? "").Split(Trenner, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>Der Plan streckt sich aus den Strecken zurück: jede Reise endet an einem Halt, die letzte bei Ziel.</summary>
    public static IReadOnlyList<string> Zwischenhalte(IReadOnlyList<Busstrecke> strecken) =>
        strecken.Take(Math.Max(0, strecken.Count - 1)).Select(strecke => strecke.Nach).Where(halt => halt.Length > 0).ToList();

    /// <summary>Eine reine Strecke vergleicht wie bisher nur Start und Ziel, ein Plan auch die Folge der Zwischenhalte.</summary>
    public static bool Passt(
        string planVon,
        string planNach,
        IReadOnlyList<string> planHalte,
        string fahrtVon,
        string fahrtNach,
        IReadOnlyList<string> fahrtHalte)
    {
        if (!Passt(planVon, planNach, fahrtVon, fahrtNach)) return false;
        // With no planned stops, or no stop list for the trip, only start and goal decide the
        // match.
        if (planHalte.Count == 0 || fahrtHalte == null) return true;
        var gefunden = 0;
        // Planned stops must appear in the trip in order, and other stops may lie between them:
        // plan [B, D] with trip [B, C, D] ends at gefunden 2 and matches, while trip [D, B] ends
        // at 1 and does not.
        foreach (var halt in fahrtHalte)
            if (gefunden < planHalte.Count && Gleich(planHalte[gefunden], halt)) gefunden++;
        return gefunden == planHalte.Count;
    }

    /// <summary>
    /// Erledigt wins over begonnen, and the deadline counts only after both; a deadline equal to
    /// jetzt is still Offen.
    /// </summary>
    public static Buslinienstatus Status(DateTime bis, bool begonnen, bool erledigt, DateTime jetzt) =>
        erledigt ? Buslinienstatus.Gefahren : begonnen ? Buslinienstatus.Unterwegs : bis >= jetzt ? Buslinienstatus.Offen : Buslinienstatus.Abgelaufen;

    public static bool Passt(string planVon, string planNach, string fahrtVon, string fahrtNach) =>
        Gleich(planVon, fahrtVon) && Gleich(planNach, fahrtNach);

    private static bool Gleich(string links, string rechts) => string.Compare(
        links.Trim(),
        rechts.Trim(),
        CultureInfo.InvariantCulture,
        CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) == 0;
}
