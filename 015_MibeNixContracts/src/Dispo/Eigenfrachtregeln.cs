/*
 * Builds a nested offer list from freight assignments: each start company name gets the freights
 * it ships, and each freight gets the cities and companies that accept it, with distance and
 * price. Ziel finds one entry of such a list from a dispatch wish.
 */
namespace MibeNix.Contracts.Dispo;

public static class Eigenfrachtregeln
{
    /// <summary>
    /// Both parts are lowercased, so "ABC"/"Steel" and "abc"/"steel" give the same key "abc|steel".
    /// </summary>
    private static string Schluessel(string firma, string fracht) => firma.ToLowerInvariant() + "|" + fracht.ToLowerInvariant();

    public static Frachtstart[] Baue(string startfirma, IEnumerable<Spielfirma> startfirmen, IEnumerable<Ortsfirma> zielfirmen, IReadOnlyDictionary<string, int> kmJeStadt, IReadOnlyDictionary<string, string> frachten, IEnumerable<Frachtzuordnung> zuordnungen, decimal tonnen, Ladungsart ladung, int spiel)
    {
        var luecken = zuordnungen.ToList();
        var versand = luecken.Where(zeile => zeile.Richtung == Frachtrichtung.Versand).Select(zeile => Schluessel(zeile.Firmentoken, zeile.Frachttoken)).ToHashSet();
        var annahme = luecken.Where(zeile => zeile.Richtung == Frachtrichtung.Annahme).Select(zeile => Schluessel(zeile.Firmentoken, zeile.Frachttoken)).ToHashSet();
        // Targets in cities without a known distance are dropped here, so the kmJeStadt lookups
        // below always find their city.
        var ziele = zielfirmen.Where(ziel => kmJeStadt.ContainsKey(ziel.Stadt)).ToList();
        var ordnung = StringComparer.CurrentCultureIgnoreCase;
        var zeichen = spiel == 1 ? "$" : "€";
        // Companies sharing a name are merged, freights with the same display name form one
        // choice, and cities are merged ignoring case. Empty choices and starts are removed,
        // startfirma sorts first, and spiel 1 shows dollars.
        return startfirmen.GroupBy(firma => firma.Name)
            .Select(start => new Frachtstart(start.Key, [.. frachten.Where(fracht => start.Any(firma => versand.Contains(Schluessel(firma.Token, fracht.Key)))).GroupBy(fracht => fracht.Value).Select(gruppe => new Frachtwahl(gruppe.Key, [.. ziele.Where(ziel => gruppe.Any(fracht => annahme.Contains(Schluessel(ziel.Token, fracht.Key)))).GroupBy(ziel => ziel.Stadt, StringComparer.OrdinalIgnoreCase).Select(stadt => new Frachtziel(stadt.Key, kmJeStadt[stadt.Key], Frachtmarktregeln.PreisCents(kmJeStadt[stadt.Key], tonnen, ladung), [.. stadt.Select(ziel => ziel.Name).Distinct().OrderBy(name => name, ordnung)], zeichen)).OrderBy(ziel => ziel.Stadt, ordnung)])).Where(wahl => wahl.Ziele.Length > 0).OrderBy(wahl => wahl.Fracht, ordnung)]))
            .Where(start => start.Ladungen.Length > 0)
            .OrderByDescending(start => string.Equals(start.Firma, startfirma, StringComparison.OrdinalIgnoreCase))
            .ThenBy(start => start.Firma, ordnung)
            .ToArray();
    }

    /// <summary>
    /// Firm, freight and city must match exactly and case-sensitively; the first target listing
    /// NachFirma is returned, or null.
    /// </summary>
    public static Frachtziel? Ziel(Frachtabhier auswahl, Frachtabhierwunsch wunsch) => auswahl.Starts.Where(start => start.Firma == wunsch.VonFirma).SelectMany(start => start.Ladungen).Where(wahl => wahl.Fracht == wunsch.Fracht).SelectMany(wahl => wahl.Ziele).FirstOrDefault(ziel => ziel.Stadt == wunsch.NachStadt && ((ReadOnlySpan<string>)ziel.Firmen).Contains(wunsch.NachFirma));
}
