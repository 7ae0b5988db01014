using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MibeNix.Contracts.Karte;

/// <summary>Die Kartenkennung eines installierten Spieles, aus dessen Protokoll gelesen. Kennung wie „promods-2.14+rusmap-6.42": die gefundenen Erweiterungen mit ihrer Fassung, alphabetisch; ohne Erweiterung „standard".</summary>
public static partial class Kartenkennung
{
    public const string Standard = "standard";

    // Archivzeilen im Protokoll: „[hashfs] pfad/datei.scs"
    [GeneratedRegex(@"\[hashfs\]\s+([^\s:]+\.scs)", RegexOptions.IgnoreCase)]
    private static partial Regex Archivzeile();
    // Versionsangabe im Archivnamen, etwa „v2.14" oder „v213"
    [GeneratedRegex(@"v(\d+)(?:[._](\d+))?", RegexOptions.IgnoreCase)]
    private static partial Regex Fassung();

    public static IReadOnlyList<string> Archive(string protokoll)
    {
        // Paths reduced to their file name count once, regardless of case.
        HashSet<string> funde = new(StringComparer.OrdinalIgnoreCase);
        foreach (System.Text.RegularExpressions.Match m in Archivzeile().Matches(protokoll))
            funde.Add(Path.GetFileName(m.Groups[1].Value));
        // Sorted so the same log always gives the same order.
        return funde.OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// The first entry whose prefix matches wins. That is why "promods-canada" comes before
    /// "promods", and why "promods-tgs" falls to thegreatsteppe: the promods prefixes do not cover
    /// it.
    /// </summary>
    private static readonly (string Token, string[] Anfang)[] Erweiterungen =
    [
        ("promods-canada", ["promods-canada", "promods_canada"]),
        ("promods", ["promods-eu", "promods_eu", "promods-assets", "promods-def", "promods-map", "promods-model"]),
        ("rusmap", ["rusmap"]),
        ("thegreatsteppe", ["tgs-", "promods-tgs"]),
        ("middleeast", ["promods-me"]),
        ("morocco", ["promods-ma"]),
        ("southernregion", ["southern_region", "southernregion"]),
        ("greatsteppe", ["great_steppe"]),
        ("roextended", ["roextended", "rte_"]),
    ];

    public static IReadOnlyList<string> Karten(IEnumerable<string> archive)
    {
        // A sorted set keeps each token once and in alphabetical order, which gives the identifier
        // its stable form.
        SortedSet<string> karten = new(StringComparer.OrdinalIgnoreCase);
        foreach (string archiv in archive)
        {
            // Base-game and DLC archives never count as an extension, even if a prefix would
            // match.
            if (IstGrundspiel(archiv))
                continue;
            foreach ((string token, string[] anfaenge) in Erweiterungen)
                if (anfaenge.Any(anfang => archiv.StartsWith(anfang, StringComparison.OrdinalIgnoreCase)))
                {
                    karten.Add(token);
                    // Stop after the first matching extension, so one archive yields at most one
                    // token.
                    break;
                }
        }
        return karten.ToList();
    }

    /// <summary>Die Fassung einer Erweiterung aus dem ersten passenden Archivnamen, etwa „2.14"; leer, wenn keine gefunden wird.</summary>
    public static string Version(IEnumerable<string> archive, string kennung)
    {
        bool bekannt = Erweiterungen.Any(e => e.Token.Equals(kennung, StringComparison.OrdinalIgnoreCase));
        foreach (string archiv in archive)
            if (bekannt
                ? string.Equals(TokenVon(archiv), kennung, StringComparison.OrdinalIgnoreCase)
                : archiv.Contains(kennung.Split('-')[0], StringComparison.OrdinalIgnoreCase))
            {
                // Takes the first "v" followed by digits anywhere in the name.
                Match m = Fassung().Match(archiv);
                if (m.Success)
                {
                    string haupt = m.Groups[1].Value, unter = m.Groups[2].Value;
                    // "v2_14" gives "2.14", and "v213" gives "2.13" through Zerlege.
                    return unter.Length > 0 ? haupt + "." + unter : Zerlege(haupt);
                }
            }
        return "";
    }

    // The token of the first extension whose prefix matches the archive name, as in Karten; null if none does.
    private static string TokenVon(string archiv) =>
        Erweiterungen.FirstOrDefault(e => e.Anfang.Any(anfang => archiv.StartsWith(anfang, StringComparison.OrdinalIgnoreCase))).Token;

    // „213" wird zu „2.13"; kürzere Ziffernfolgen bleiben, wie sie sind
    private static string Zerlege(string ziffern) =>
        ziffern.Length < 3 ? ziffern : $"{ziffern[0]}.{ziffern[1..]}";

    /// <summary>Die Kennung aus dem Protokoll.</summary>
    public static string Aus(string protokoll)
    {
        IReadOnlyList<string> archive = Archive(protokoll);
        IReadOnlyList<string> karten = Karten(archive);
        // If no extension is found, the identifier is "standard" with no version.
        if (karten.Count == 0)
            return Standard;
        IEnumerable<string> noetigt = karten.Select(karte =>
        {
            string fassung = Version(archive, karte);
            return fassung.Length > 0 ? karte + "-" + fassung : karte;
        });
        return string.Join("+", noetigt);
    }

    // Basisspiel und DLC heißen anders als Erweiterungen; locale/effect/dlc_sound tragen ebenfalls keine Karte
    private static bool IstGrundspiel(string archiv) =>
        archiv.StartsWith("base", StringComparison.OrdinalIgnoreCase)
        || archiv.StartsWith("core", StringComparison.OrdinalIgnoreCase)
        || archiv.StartsWith("def", StringComparison.OrdinalIgnoreCase)
        || archiv.StartsWith("dlc_", StringComparison.OrdinalIgnoreCase)
        || archiv.StartsWith("locale", StringComparison.OrdinalIgnoreCase)
        || archiv.StartsWith("effect", StringComparison.OrdinalIgnoreCase)
        || archiv.StartsWith("version", StringComparison.OrdinalIgnoreCase);
}
