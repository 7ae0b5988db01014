/*
 * Central rules for operations: role checks for maintenance and the blocklist, length and
 * character checks for reasons, filter words and Steam IDs, validation of a planned maintenance
 * window, warning texts shown in Berlin time, and whole-word search for forbidden words. All
 * members are static and keep no state, so callers can run the Taugt checks and Planfehler before
 * building texts with Warntitel and Warntext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace MibeNix.Contracts.Companies;

public static class Betriebsregeln
{
    public const string WartungAn = "wartung.an";
    public const string WartungGrund = "wartung.grund";
    public const int GrundMindestens = 3;
    public const int GrundHoechstens = 300;
    public const int WortMindestens = 3;
    public const int WortHoechstens = 64;
    public const int PlanHoechstensTage = 30;

    /// <summary>
    /// Only Supervisor passes, whereas the blocklist check below compares by the numeric order of
    /// the Systemrolle values.
    /// </summary>
    public static bool DarfWarten(Systemrolle rolle) => rolle == Systemrolle.Supervisor;

    public static bool DarfSperrliste(Systemrolle rolle) => rolle >= Systemrolle.Admin;

    public static bool GrundTaugt(string? grund)
    {
        // Null counts as empty, and length is measured after trimming, so "  ab  " has length 2
        // and fails the minimum of 3.
        var laenge = (grund ?? "").Trim().Length;
        return laenge >= GrundMindestens && laenge <= GrundHoechstens;
    }

    public static bool WortTaugt(string? wort)
    {
        var bereinigt = (wort ?? "").Trim();
        var laenge = bereinigt.Length;
        if (laenge >= WortMindestens && laenge <= WortHoechstens)
        { return !bereinigt.Any(char.IsControl); }
        return false;
    }

    public static bool SteamIdTaugt(string? id)
    {
        var bereinigt = (id ?? "").Trim();
        var laenge = bereinigt.Length;
        // Checks only for 1 to 255 ASCII digits after trimming, so unlike SteamIdAus it needs
        // neither the fixed prefix nor 17 digits.
        if (laenge > 0 && laenge <= 255)
        { return bereinigt.All(char.IsAsciiDigit); }
        return false;
    }

    public static string? SteamIdAus(string? eingabe)
    {
        // Takes the first 7656119 followed by exactly ten digits found anywhere in the input. The
        // lookarounds reject a match inside a longer digit run, so an 18-digit number yields null.
        var treffer = SteamIdMuster.Match(eingabe ?? "");
        return treffer.Success ? treffer.Value : null;
    }

    public static string? Planfehler(DateTime beginnUtc, int minuten, int vorwarnung, string? text, DateTime jetztUtc)
    {
        // The checks run in this order and return the first failure's message, while null means
        // the plan is acceptable. Duration and warning lead must be exactly one listed value.
        if (!Wartungsdauern.Contains(minuten))
        { return "Bitte eine Dauer aus der Liste wählen."; }

        if (!Vorwarnungen.Contains(vorwarnung))
        { return "Bitte eine Warnzeit aus der Liste wählen."; }

        if (!GrundTaugt(text))
        { return $"Bitte einen Text für die Fahrer mit {GrundMindestens} bis {GrundHoechstens} Zeichen eingeben."; }

        if (beginnUtc <= jetztUtc)
        { return "Der Beginn liegt nicht in der Zukunft."; }

        // The limit is inclusive: with now at 1 March 10:00, a start at 31 March 10:00 passes and
        // 10:01 fails.
        if (beginnUtc > jetztUtc.AddDays(PlanHoechstensTage))
        { return $"Eine Wartung lässt sich höchstens {PlanHoechstensTage} Tage im Voraus planen."; }

        return null;
    }

    public static string Warntitel(DateTime beginnUtc) =>
        $"Wartung um {TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(beginnUtc, DateTimeKind.Utc), Zeitzone):HH:mm} Uhr";

    public static string Warntext(string text, int minuten) =>
        $"{text.Trim()} Dauer etwa {minuten} Minuten.";

    private static TimeZoneInfo Zeitzone
    {
        get
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");
            }
            catch (TimeZoneNotFoundException)
            {
                // Hosts without this zone id get UTC times in the titles. The lookup repeats on
                // every access.
                return TimeZoneInfo.Utc;
            }
        }
    }

    public static string? ErstesVerbotenesWort(string? name, IEnumerable<string> woerter) =>
        VerboteneStelle(name, woerter)?.Item2;

    /// <summary>
    /// Returns the first word in list order that matches, not the earliest match in the name, with
    /// its index in the lowercased name. The word keeps its original casing, and empty entries are
    /// skipped.
    /// </summary>
    public static (int, string)? VerboteneStelle(string? name, IEnumerable<string> woerter)
    {
        var text = (name ?? "").ToLowerInvariant();
        foreach (var wort in woerter)
        {
            if (wort.Length == 0)
            { continue; }

            var stelle = StehtAlleine(text, wort.ToLowerInvariant());
            if (stelle >= 0)
            { return (stelle, wort); }
        }
        return null;
    }

    private static int StehtAlleine(string text, string wort)
    {
        var ab = 0;
        while (true)
        {
            // Example: for "bad" in "badly" the letter after the match blocks it and the search
            // ends at -1, while in "so bad." it returns 3.
            var stelle = text.IndexOf(wort, ab, StringComparison.Ordinal);
            if (stelle < 0)
            { return -1; }

            var davorFrei = stelle == 0 || !Buchstabe(text[stelle - 1]);
            var danachFrei = stelle + wort.Length >= text.Length || !Buchstabe(text[stelle + wort.Length]);
            if (davorFrei && danachFrei)
            { return stelle; }

            // Advancing by one instead of past the word also finds overlapping occurrences.
            ab = stelle + 1;
        }
    }

    private static bool Buchstabe(char zeichen) => char.IsLetterOrDigit(zeichen);

    private static readonly Regex SteamIdMuster =
        new(@"(?<!\d)7656119\d{10}(?!\d)", RegexOptions.CultureInvariant);

    public static readonly IReadOnlyList<int> Wartungsdauern = [15, 30, 60, 120];

    public static readonly IReadOnlyList<int> Vorwarnungen = [15, 30, 60];
}
