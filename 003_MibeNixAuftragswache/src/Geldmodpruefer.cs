/*
 * Flags money-cheat mods by name: IstVerboten folds a name to lowercase with single spaces and
 * looks for any fixed pattern inside it, and Finde walks the folders from Ordner, returning the
 * first entry name that matches. When OrdnerFuerTests is set it replaces the folder list entirely.
 * A folder that cannot be read is written to the error stream and skipped.
 */
namespace MibeNix.Auftragswache;

/// <summary>
/// Prüft, ob ein Geld-Mod im Mod-Ordner des Spiels liegt. Erkannt wird anhand des Dateinamens.
/// </summary>
public static class GeldmodPruefer
{
    /// <summary>
    /// Text offered to callers; nothing in this class uses it.
    /// </summary>
    public const string Sperrtext = "Tour kann nicht eingetragen werden, weil ein nicht erlaubter Geld-Mod aktiv ist.";

    /// <summary>Ersetzt die Mod-Ordner: ein Greifpunkt für Tests.</summary>
    public static Func<string, IEnumerable<string>>? OrdnerFuerTests;

    /// <summary>
    /// Patterns are lowercase with single spaces to match the folded name; matching is by
    /// substring, so a pattern anywhere in a longer name counts.
    /// </summary>
    private static readonly string[] Muster =
    [
        "money cheat", "moneychat", "moneychaet", "unlimited money", "infinite money",
        "easy money", "more money", "free money", "add money", "cheat money",
        "money hack", "moneyhack", "money mod", "million money", "billions money",
        "cash cheat", "geld cheat", "geldcheat", "unendlich geld", "unbegrenztes geld",
        "unbegrenzt geld", "cheat geld",
    ];

    public static bool IstVerboten(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }
        // Unter-, Trennstriche und Punkte zählen wie Leerzeichen.
        var normal = name.Replace('_', ' ').Replace('-', ' ').Replace('.', ' ').ToLowerInvariant();
        // Example: "Money__Cheat-v2" becomes "money  cheat v2", then "money cheat v2", which
        // contains "money cheat".
        while (normal.Contains("  ", StringComparison.Ordinal))
        {
            normal = normal.Replace("  ", " ", StringComparison.Ordinal);
        }
        return Muster.Any(muster => normal.Contains(muster, StringComparison.Ordinal));
    }

    /// <summary>Sucht im Mod-Ordner des Spiels nach einem verdächtigen Datei- oder Ordnernamen und
    /// gibt den ersten gefundenen zurück.</summary>
    public static string? Finde(string? spiel)
    {
        foreach (var ordner in Ordner(spiel))
        {
            try
            {
                if (!Directory.Exists(ordner))
                {
                    continue;
                }
                foreach (var eintrag in Directory.EnumerateFileSystemEntries(ordner))
                {
                    // Files and subfolders are both checked; the part after the last dot is
                    // dropped, so "free_money.scs" is tested as "free_money".
                    var datei = Path.GetFileNameWithoutExtension(eintrag);
                    if (!IstVerboten(datei))
                    {
                        continue;
                    }
                    // The first hit ends the search; later entries and folders are not scanned.
                    return datei;
                }
            }
            catch (Exception laufzeitFehler)
            {
                // Ein Zugriffsproblem an einem Ordner führt nicht zur Sperre.
                Console.Error.WriteLine(laufzeitFehler);
            }
        }
        // Null means no match, including when every folder was missing or unreadable.
        return null;
    }

    private static IEnumerable<string> Ordner(string? spiel)
    {
        if (OrdnerFuerTests is not null)
        {
            foreach (var ordner in OrdnerFuerTests(spiel!))
            {
                yield return ordner;
            }
            yield break;
        }
        var dokumente = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Without a documents folder there is nothing to scan.
        if (dokumente.Length == 0)
        {
            yield break;
        }
        // "American Truck Simulator" gives only its folder, "Euro Truck Simulator 2" only its own,
        // null gives both with Euro Truck Simulator 2 first, and any other name gives none.
        if (spiel == "American Truck Simulator")
        {
            yield return Path.Combine(dokumente, "American Truck Simulator", "mod");
            yield break;
        }
        if (spiel == null || spiel == "Euro Truck Simulator 2")
        {
            yield return Path.Combine(dokumente, "Euro Truck Simulator 2", "mod");
        }
        if (spiel == null)
        {
            yield return Path.Combine(dokumente, "American Truck Simulator", "mod");
        }
    }
}
