/*
 * Maps a country or region name to a two-letter code by trying lookups in a fixed order: the
 * English table, the German table, the Canadian provinces and then the listed US states. A name
 * that matches none of them gives "no_flag", or "US" when istAts is true. Flaggenkuerzel first
 * tries a full table of US states, but only in ATS; otherwise it passes the name on to Kuerzel.
 * AlleKuerzel and Bundesstaatenkuerzel return the distinct codes from these tables. Eventflagge
 * stands apart: it marks two town names with "halloween" and returns null for every other name.
 */
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Karte;

/// <summary>
/// Übersetzt englische oder deutsche Ländernamen in die zweistelligen Länderkürzel.
/// Die Namen sind Großkleinschreibung-neutral; unbekannte Namen ergeben den Platzhalter,
/// in ATS die US-Flagge.
/// </summary>
public static class Laenderkennung
{
    /// <summary>Der Platzhalter, wenn kein Land erkannt wird.</summary>
    public const string Unbekannt = "no_flag";

    /// <summary>Die Eventflagge für die Halloween-Orte.</summary>
    public const string Halloween = "halloween";

    /// <summary>Englische Ländernamen → Kürzel.</summary>
    private static readonly Dictionary<string, string> NachKuerzel = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["afghanistan"] = "AF", ["albania"] = "AL", ["algeria"] = "DZ", ["armenia"] = "AM",
        ["austria"] = "AT", ["azerbaijan"] = "AZ", ["belarus"] = "BY", ["belgium"] = "BE",
        ["bosnia"] = "BA", ["bulgaria"] = "BG", ["croatia"] = "HR", ["cyprus"] = "CY",
        ["czech"] = "CZ", ["denmark"] = "DK", ["egypt"] = "EG", ["estonia"] = "EE",
        ["finland"] = "FI", ["france"] = "FR", ["georgia"] = "GE", ["germany"] = "DE",
        ["greece"] = "GR", ["greenland"] = "GL", ["hungary"] = "HU", ["iceland"] = "IS",
        ["iran"] = "IR", ["iraq"] = "IQ", ["ireland"] = "IE", ["israel"] = "IL",
        ["italy"] = "IT", ["jordan"] = "JO", ["kazakhstan"] = "KZ", ["kosovo"] = "XK",
        ["latvia"] = "LV", ["lebanon"] = "LB", ["lithuania"] = "LT", ["luxembourg"] = "LU",
        ["macedonia"] = "MK", ["malta"] = "MT", ["moldova"] = "MD", ["montenegro"] = "ME",
        ["morocco"] = "MA", ["netherlands"] = "NL", ["niger"] = "NE", ["nigeria"] = "NG",
        ["norway"] = "NO", ["pakistan"] = "PK", ["poland"] = "PL", ["portugal"] = "PT",
        ["romania"] = "RO", ["russia"] = "RU", ["saudia"] = "SA", ["serbia"] = "RS",
        ["slovakia"] = "SK", ["slovenia"] = "SI", ["spain"] = "ES", ["sweden"] = "SE",
        ["switzerland"] = "CH", ["syria"] = "SY", ["tunisia"] = "TN", ["turkey"] = "TR",
        ["turkmenistan"] = "TM", ["uk"] = "GB", ["ukraine"] = "UA", ["uzbekistan"] = "UZ",
        ["westbank"] = "PS",
    };

    /// <summary>
    /// German names mapped to codes. Keys are given both with umlauts and with spellings like "oe"
    /// and "ae", so "Österreich" and "Oesterreich" both yield "AT". Multi-word keys such as
    /// "tschechische republik" must match exactly, spaces included.
    /// </summary>
    private static readonly Dictionary<string, string> AufDeutsch = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["afghanistan"] = "AF", ["albanien"] = "AL", ["belgien"] = "BE",
        ["bosnien und herzegowina"] = "BA", ["bulgarien"] = "BG", ["dänemark"] = "DK",
        ["daenemark"] = "DK", ["deutschland"] = "DE", ["estland"] = "EE", ["finnland"] = "FI",
        ["frankreich"] = "FR", ["griechenland"] = "GR", ["grönland"] = "GL", ["groenland"] = "GL",
        ["irland"] = "IE", ["island"] = "IS", ["italien"] = "IT", ["kosovo"] = "XK",
        ["kroatien"] = "HR", ["lettland"] = "LV", ["litauen"] = "LT", ["luxemburg"] = "LU",
        ["malta"] = "MT", ["moldau"] = "MD", ["montenegro"] = "ME", ["niederlande"] = "NL",
        ["niger"] = "NE", ["nigeria"] = "NG", ["nordmazedonien"] = "MK", ["norwegen"] = "NO",
        ["österreich"] = "AT", ["oesterreich"] = "AT", ["polen"] = "PL", ["portugal"] = "PT",
        ["rumänien"] = "RO", ["rumaenien"] = "RO", ["russland"] = "RU", ["schweden"] = "SE",
        ["schweiz"] = "CH", ["serbien"] = "RS", ["slowakei"] = "SK", ["slowenien"] = "SI",
        ["spanien"] = "ES", ["tschechien"] = "CZ", ["tschechische republik"] = "CZ",
        ["türkei"] = "TR", ["tuerkei"] = "TR", ["ukraine"] = "UA", ["ungarn"] = "HU",
        ["vereinigtes königreich"] = "GB", ["vereinigtes koenigreich"] = "GB",
        ["weißrussland"] = "BY", ["weissrussland"] = "BY", ["zypern"] = "CY",
    };

    /// <summary>Das Kürzel für einen Ländernamen; unbekannt → der Platzhalter, in ATS „US".</summary>
    public static string Kuerzel(string? land, bool istAts)
    {
        // Null, empty or whitespace-only input returns the placeholder even when istAts is true.
        // The ATS fallback to "US" at the end applies only to names that are not blank.
        if (string.IsNullOrWhiteSpace(land)) return Unbekannt;

        // Only the outer whitespace is trimmed. Inner spaces and underscores stay as written, so
        // each lookup below has to list every spelling it accepts.
        string name = land.Trim();
        // The English table is checked first. So "georgia" yields "GE" here even in ATS, and only
        // Flaggenkuerzel's state table turns it into "US-GA" before this method runs.
        if (NachKuerzel.TryGetValue(name, out string? kuerzel)) return kuerzel;
        // Some names, such as "afghanistan", "malta", "portugal" and "ukraine", appear in both
        // tables with the same code, so the order of these two lookups does not change their
        // result.
        if (AufDeutsch.TryGetValue(name, out kuerzel)) return kuerzel;
        // The province set and the US set share no names, so checking Canada before the US cannot
        // change which code comes back.
        if (Kanada.Contains(name)) return "CA";
        // This set holds only some states. For example, "florida" is not in it and falls through
        // to the fallback below, which gives "US" in ATS and the placeholder otherwise.
        if (Vereinigtestaaten.Contains(name)) return "US";

        // In ATS fällt ein unbekannter Name auf die US-Flagge zurück.
        return istAts ? "US" : Unbekannt;
    }

    /// <summary>
    /// Both "new mexico" and "new_mexico" are listed because Kuerzel does not turn underscores into
    /// spaces, unlike Flaggenkuerzel. "kalifornien" and "california" both map to "US".
    /// </summary>
    private static readonly HashSet<string> Vereinigtestaaten = new(System.StringComparer.OrdinalIgnoreCase)
    {
        "arizona", "kalifornien", "nevada", "new mexico", "oregon", "utah", "idaho",
        "colorado", "wyoming", "montana", "texas", "oklahoma", "kansas", "nebraska",
        "arkansas", "missouri", "iowa", "washington", "california", "new_mexico",
    };

    /// <summary>
    /// Only the underscore form "british_columbia" is listed. "British Columbia" written with a
    /// space matches nothing here and falls through to the fallback.
    /// </summary>
    private static readonly HashSet<string> Kanada = new(System.StringComparer.OrdinalIgnoreCase)
    {
        "alberta", "british_columbia", "manitoba", "ontario", "quebec", "saskatchewan",
    };

    /// <summary>Alle Länderkürzel, dazu Kanada und die USA.</summary>
    public static IEnumerable<string> AlleKuerzel => NachKuerzel.Values.Concat(["CA", "US"]).Distinct();

    /// <summary>Die US-Bundesstaaten → ihre Kürzel (US-XX).</summary>
    private static readonly Dictionary<string, string> Bundesstaaten = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["alabama"] = "US-AL", ["alaska"] = "US-AK", ["arizona"] = "US-AZ", ["arkansas"] = "US-AR",
        ["california"] = "US-CA", ["kalifornien"] = "US-CA", ["colorado"] = "US-CO", ["connecticut"] = "US-CT",
        ["delaware"] = "US-DE", ["florida"] = "US-FL", ["georgia"] = "US-GA", ["hawaii"] = "US-HI",
        ["idaho"] = "US-ID", ["illinois"] = "US-IL", ["indiana"] = "US-IN", ["iowa"] = "US-IA",
        ["kansas"] = "US-KS", ["kentucky"] = "US-KY", ["louisiana"] = "US-LA", ["maine"] = "US-ME",
        ["maryland"] = "US-MD", ["massachusetts"] = "US-MA", ["michigan"] = "US-MI", ["minnesota"] = "US-MN",
        ["mississippi"] = "US-MS", ["missouri"] = "US-MO", ["montana"] = "US-MT", ["nebraska"] = "US-NE",
        ["nevada"] = "US-NV", ["new hampshire"] = "US-NH", ["new jersey"] = "US-NJ", ["new mexico"] = "US-NM",
        ["new york"] = "US-NY", ["north carolina"] = "US-NC", ["north dakota"] = "US-ND", ["ohio"] = "US-OH",
        ["oklahoma"] = "US-OK", ["oregon"] = "US-OR", ["pennsylvania"] = "US-PA", ["rhode island"] = "US-RI",
        ["south carolina"] = "US-SC", ["south dakota"] = "US-SD", ["tennessee"] = "US-TN", ["texas"] = "US-TX",
        ["utah"] = "US-UT", ["vermont"] = "US-VT", ["virginia"] = "US-VA", ["washington"] = "US-WA",
        ["west virginia"] = "US-WV", ["wisconsin"] = "US-WI", ["wyoming"] = "US-WY",
    };

    /// <summary>In ATS das Kürzel des Bundesstaats, sonst das des Landes.</summary>
    public static string Flaggenkuerzel(string? land, bool istAts)
        => istAts && !string.IsNullOrWhiteSpace(land) && Bundesstaaten.TryGetValue(land.Trim().Replace('_',' '), out string? n)
            ? n
            : Kuerzel(land, istAts);

    /// <summary>Alle Kürzel der Bundesstaaten.</summary>
    public static IEnumerable<string> Bundesstaatenkuerzel => Bundesstaaten.Values.Distinct();

    /// <summary>Die Orte, an denen die Halloween-Flagge gezeigt wird.</summary>
    private static readonly HashSet<string> Halloweenorte = new(System.StringComparer.OrdinalIgnoreCase)
    {
        "Brackenreach", "Pumpkin Farm",
    };

    /// <summary>
    /// The town name is trimmed and compared ignoring case, so " pumpkin farm " returns
    /// "halloween". Null and every other name return null.
    /// </summary>
    public static string? Eventflagge(string? stadt) =>
        stadt != null && Halloweenorte.Contains(stadt.Trim()) ? Halloween : null;
}
