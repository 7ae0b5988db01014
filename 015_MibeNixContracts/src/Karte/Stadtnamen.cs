/*
 * Maps place names both ways between German names and the map's local spellings, and reduces names
 * to a plain key for comparison. Kartenschreibweisen is the only hand-kept table.
 * Deutschschreibweisen is its inversion, built on first use, so one entry serves both directions.
 * Both lookups only trim and ignore case, not Schlicht, so accents must match exactly, and an
 * unknown name gives null, leaving the fallback to the caller. Schlicht and Gleich do not use the
 * tables.
 */
namespace MibeNix.Contracts.Karte;

/// <summary>
/// Übersetzt die Ortsnamen der Daten an der Stelle, wo sie angezeigt werden.
/// </summary>
public static class Stadtnamen
{
    /// <summary>
    /// Deutscher Name → Schreibweise der Karte.
    /// </summary>
    private static readonly Dictionary<string, string> Kartenschreibweisen =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Allenstein"] = "Olsztyn",
            ["Argostoli"] = "Αργοστόλι",
            ["Athen"] = "Αθήνα",
            ["Banja Luka"] = "Бања Лука",
            ["Barchau"] = "Bacău",
            ["Belgrad"] = "Београд",
            ["Bihać"] = "Бихаћ",
            ["Bijelo Polje"] = "Бијело Поље",
            ["Bitola"] = "Битола",
            ["Breslau"] = "Wrocław",
            ["Brünn"] = "Brno",
            ["Brüssel"] = "Brussel",
            ["Bukarest"] = "București",
            ["Burgas"] = "Бургас",
            ["Chania"] = "Χανιά",
            ["Chios"] = "Χίος",
            ["Danzig"] = "Gdańsk",
            ["Debrezin"] = "Debrecen",
            ["Dorpat"] = "Tartu",
            ["Dünaburg"] = "Daugavpils",
            ["Eisenmarkt"] = "Hunedoara",
            ["Evora"] = "Évora",
            ["Florenz"] = "Firenze",
            ["Fünfkirchen"] = "Pécs",
            ["Galatz"] = "Galați",
            ["Genf"] = "Genève",
            ["Genua"] = "Genova",
            ["Ioannina"] = "Ιωάννινα",
            ["Iraklion"] = "Ηράκλειο",
            ["Istanbul"] = "İstanbul",
            ["Jassy"] = "Iași",
            ["Kalamata"] = "Καλαμάτα",
            ["Kaliningrad"] = "Калининград",
            ["Karakaj"] = "Каракај",
            ["Karlovo"] = "Карлово",
            ["Kaschau"] = "Košice",
            ["Kattowitz"] = "Katowice",
            ["Kavala"] = "Καβάλα",
            ["Klausenburg"] = "Cluj-Napoca",
            ["Konstanza"] = "Constanța",
            ["Kopenhagen"] = "København",
            ["Kozloduy"] = "Козлодуй",
            ["Kragujevac"] = "Крагујевац",
            ["Krajowa"] = "Craiova",
            ["Krakau"] = "Kraków",
            ["Kronstadt"] = "Brașov",
            ["Laibach"] = "Ljubljana",
            ["Lamia"] = "Λαμία",
            ["Larissa"] = "Λάρισα",
            ["Libau"] = "Liepāja",
            ["Lissabon"] = "Lisboa",
            ["Luga"] = "Луга",
            ["Luxemburg"] = "Luxembourg",
            ["Lüttich"] = "Liège",
            ["Mailand"] = "Milano",
            ["Marburg"] = "Maribor",
            ["Memel"] = "Klaipėda",
            ["Moscheiken"] = "Mažeikiai",
            ["Mostar"] = "Мостар",
            ["Mytilini"] = "Μυτιλήνη",
            ["Narwa"] = "Narva",
            ["Neapel"] = "Napoli",
            ["Neumarkt am Mieresch"] = "Târgu Mureș",
            ["Neusatz"] = "Нови Сад",
            ["Newcastle upon Tyne"] = "Newcastle-upon-Tyne",
            ["Nikšić"] = "Никшић",
            ["Nizza"] = "Nice",
            ["Niš"] = "Ниш",
            ["Ostrau"] = "Ostrava",
            ["Patras"] = "Πάτρα",
            ["Pernau"] = "Pärnu",
            ["Pernik"] = "Перник",
            ["Pirdop"] = "Пирдоп",
            ["Plewen"] = "Плевен",
            ["Plowdiw"] = "Пловдив",
            ["Podgorica"] = "Подгорица",
            ["Ponewiesch"] = "Panevėžys",
            ["Posen"] = "Poznań",
            ["Prag"] = "Praha",
            ["Pristina"] = "Prishtinë",
            ["Pskow"] = "Псков",
            ["Reschitza"] = "Reșița",
            ["Rhodos"] = "Ρόδος",
            ["Riga"] = "Rīga",
            ["Rom"] = "Roma",
            ["Rositten"] = "Rēzekne",
            ["Russe"] = "Русе",
            ["Sankt Petersburg"] = "Санкт-Петербург",
            ["Saragossa"] = "Zaragoza",
            ["Sarajewo"] = "Сарајево",
            ["Schaulen"] = "Šiauliai",
            ["Skopje"] = "Скопје",
            ["Sofia"] = "София",
            ["Sosnowy Bor"] = "Сосновый Бор",
            ["Stettin"] = "Szczecin",
            ["Straßburg"] = "Strasbourg",
            ["Szegedin"] = "Szeged",
            ["Tarent"] = "Taranto",
            ["Temeswar"] = "Timișoara",
            ["Thessaloniki"] = "Θεσσαλονίκη",
            ["Tirana"] = "Tiranë",
            ["Triest"] = "Trieste",
            ["Trikala"] = "Τρίκαλα",
            ["Turin"] = "Torino",
            ["Tuzla"] = "Тузла",
            ["Utenen"] = "Utena",
            ["Valencia"] = "València",
            ["Varna"] = "Варна",
            ["Venedig"] = "Venezia",
            ["Villarreal"] = "Vila-real",
            ["Warschau"] = "Warszawa",
            ["Weliko Tarnowo"] = "Велико Търново",
            ["Wilna"] = "Vilnius",
            ["Windau"] = "Ventspils",
            ["Wolmar"] = "Valmiera",
            ["Wyborg"] = "Выборг",
            ["Zenica"] = "Зеница"
        };

    /// <summary>
    /// Built once, on the first Deutschname call, by swapping keys and values. If two German names
    /// share a map spelling, ignoring case, ToDictionary throws. Lazy's default mode then rethrows
    /// that same exception on every later call. A new city only needs an entry in the forward
    /// table.
    /// </summary>
    private static readonly Lazy<Dictionary<string, string>> Deutschschreibweisen =
        new(() => Kartenschreibweisen.ToDictionary(paar => paar.Value, paar => paar.Key, StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Der Name, wie ihn die Karte in der Sprache des Ortes schreibt; null, wo es keinen gibt.
    /// </summary>
    public static string? Kartenname(string? name) =>
        Kartenschreibweisen.GetValueOrDefault((name ?? "").Trim());

    /// <summary>
    /// Der deutsche Name zu einer Schreibweise der Karte; null, wo es keinen gibt.
    /// </summary>
    public static string? Deutschname(string? name) =>
        Deutschschreibweisen.Value.GetValueOrDefault((name ?? "").Trim());

    /// <summary>
    /// Ein Name in vergleichbarer Form — ohne Akzente, Satzzeichen und Groß-/Kleinschreibung.
    /// </summary>
    public static string Schlicht(string? name)
    {
        // Null, empty and whitespace-only names give an empty key, which Gleich treats as matching
        // nothing.
        if (string.IsNullOrWhiteSpace(name))
            return "";

        // Letters without a canonical decomposition pass through unchanged and keep their shape.
        // So "Wrocław" keeps its "ł", while "İstanbul" splits into "I" plus a combining dot and
        // ends up as "istanbul".
        var zerlegt = name.Trim().Normalize(System.Text.NormalizationForm.FormD);
        // The decomposed length is an upper bound, since the loop only drops characters.
        var text = new System.Text.StringBuilder(zerlegt.Length);
        // Only letters and digits survive, in any script, lower-cased without regard to culture.
        // Spaces, hyphens and apostrophes vanish, so "Newcastle upon Tyne" and
        // "Newcastle-upon-Tyne" both become "newcastleupontyne".
        foreach (var zeichen in zerlegt)
        {
            // Zerlegt wird ein Akzent (ș, ț, ñ) zu einem eigenen Zeichen der Kategorie NonSpacingMark;
            // fällt es weg, trifft "Timisoara" auf "Timișoara".
            if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(zeichen)
                != System.Globalization.UnicodeCategory.NonSpacingMark
                && char.IsLetterOrDigit(zeichen))
                text.Append(char.ToLowerInvariant(zeichen));
        }

        // After the marks are gone, "ü" is already "u". The digraph folds map the spelled-out form
        // onto the same key: "Brünn" and "Bruenn" both become "brunn". The folds apply anywhere in
        // the word, not only to umlaut spellings, so "Lissabon" becomes "lisabon".
        return text.ToString()
            .Normalize(System.Text.NormalizationForm.FormC)
            .Replace("ae", "a", StringComparison.Ordinal)
            .Replace("oe", "o", StringComparison.Ordinal)
            .Replace("ue", "u", StringComparison.Ordinal)
            .Replace("ss", "s", StringComparison.Ordinal);
    }

    /// <summary>
    /// Meinen zwei Namen dieselbe Stadt? Geprüft wird in schlichter Schreibweise.
    /// </summary>
    public static bool Gleich(string? eins, string? zwei)
    {
        // The second name is only reduced when the first gives a non-empty key. Two blank or
        // punctuation-only names are therefore never equal. Gleich("Timișoara", "timisoara") is
        // true, while Gleich("", "") and Gleich("--", "--") are false.
        var erster = Schlicht(eins);
        return erster.Length > 0 && string.Equals(erster, Schlicht(zwei), StringComparison.Ordinal);
    }
}
