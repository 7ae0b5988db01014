using System;
using System.Linq;

namespace MibeNix.Contracts.Wartung;

/// <summary>
/// Auf welche Fracht ein Ersatzteil in der Dispo gehört.
/// </summary>
/// <remarks>Namen stehen deutsch und englisch, der Vergleich zählt, solange ein Name im anderen steckt.</remarks>
public static class Frachtvorschlag
{
    /// <summary>
    /// Fallback für Ersatzteile ohne eigene Liste.
    /// </summary>
    private static readonly string[] Standard = ["Ölfilter", "Oil Filters", "Schwermetalle", "Heavy Metals", "Metallschrott", "Scrap Metals"];

    /// <summary>
    /// Frachtnamen, die als Dispofracht für ein Ersatzteil gemeinsam vorgeschlagen werden können.
    /// </summary>
    public static string[] Namen(Ersatzteil teil) => teil switch
    {
        Ersatzteil.Motor => ["Motorkühler", "Radiators", "Motoren", "Engines"],
        Ersatzteil.Getriebe => ["Getriebe", "Gearboxes", "Transmissions"],
        Ersatzteil.Bremsbelag => ["Bremsbeläge", "Brake Pads", "Bremsklötze"],
        Ersatzteil.Bremsscheibe => ["Bremsbeläge", "Brake Pads", "Bremsscheiben", "Brake Discs"],
        Ersatzteil.Bremsventil => ["Kugelventile", "Rückschlagventile", "Ball Valves", "Check Valves", "Ventile", "Valves"],
        Ersatzteil.Lichtmaschine => ["Lkw-Batterien", "Truck Batteries", "Batterien", "Batteries"],
        Ersatzteil.Luftaufbereitungsanlage => ["Lüftungsschacht", "Ventilation Shaft", "Klimaanlagen", "Air Conditioners"],
        Ersatzteil.Querlenker => ["Ölfilter", "Oil Filters"],
        Ersatzteil.Reifenset => ["Lkw-Reifen", "Truck Tyres", "Truck Tires", "Reifen", "Tyres", "Tires"],
        Ersatzteil.Sattelplatte => ["Schwermetalle", "Heavy Metals", "Metallträger", "Metal Beams", "Stahlseile", "Steel Cord"],
        Ersatzteil.Stabilisator => ["Stoßdämpfer", "Shock Absorbers", "Dämpfer"],
        Ersatzteil.Schwingungsdaempfer => ["Stoßdämpfer", "Shock Absorbers", "Dämpfer"],
        Ersatzteil.Windschutzscheibe => ["Verpacktes Glas", "Packaged Glass", "Glas", "Glass"],
        _ => Standard
    };

    /// <summary>Die erste passende Fracht, sie reicht zum Anzeigen.</summary>
    public static string FuerTeil(Ersatzteil teil) => Namen(teil)[0];

    /// <summary>Die passenden Frachtnamen durch Kommas getrennt.</summary>
    public static string Auswahltext(Ersatzteil teil) => string.Join(", ", Namen(teil));

    /// <summary>
    /// Ob ein gemeldeter Frachtname zu <paramref name="teil"/> gehört. Der Vergleich ist von Satzzeichen, Leerzeichen und Groß-
    /// und Kleinschreibung befreit und lässt Teilnamen zu: „Batterien" zählt wie „Lkw-Batterien".
    /// </summary>
    public static bool Passt(Ersatzteil teil, string gemeldet)
    {
        // Blank or null input never matches, so an empty report cannot pass as any cargo.
        if (string.IsNullOrWhiteSpace(gemeldet)) { return false; }
        // Both sides are reduced the same way, so "Lkw-Batterien" and "LKW Batterien" both become
        // "lkwbatterien" before comparing.
        string g = Schlicht(gemeldet);
        // A report made only of punctuation or spaces ends up empty here and must not match.
        if (g.Length == 0) { return false; }
        // Any one name of the part's list is enough; the order of the list only matters for
        // FuerTeil.
        foreach (string name in Namen(teil))
        {
            string ziel = Schlicht(name);
            // An entry that reduces to nothing is skipped so it cannot match everything through
            // Contains.
            if (ziel.Length > 0 && PasstPaar(ziel, g)) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Ob <paramref name="gemeldet"/> zu irgendeinem Ersatzteil gehört.
    /// </summary>
    public static bool Kennt(string gemeldet)
        => Enum.GetValues<Ersatzteil>().Any(teil => Passt(teil, gemeldet));

    /// <summary>Namen passen, wenn sie gleich sind oder, ab vier Zeichen, einer den anderen enthält.</summary>
    private static bool PasstPaar(string links, string rechts)
    {
        // Exact matches count even for names under four letters.
        if (links == rechts) { return true; }
        // Below four letters a substring would hit too many cargo names, so short names must match
        // exactly.
        if (links.Length < 4 || rechts.Length < 4) { return false; }
        return links.StartsWith(rechts, StringComparison.Ordinal)
            || rechts.StartsWith(links, StringComparison.Ordinal)
            || links.Contains(rechts, StringComparison.Ordinal)
            || rechts.Contains(links, StringComparison.Ordinal);
    }

    private static string Schlicht(string wert)
    {
        // Null counts as empty text; only letters and digits survive, lowercased without regard to
        // culture.
        string o = new((wert ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        // Umlauts are folded after lowercasing, so "Ölfilter" and "Olfilter" reduce to the same
        // key; "ß" becomes a single "s".
        return o.Replace('ä', 'a').Replace('ö', 'o').Replace('ü', 'u').Replace('ß', 's');
    }
}
