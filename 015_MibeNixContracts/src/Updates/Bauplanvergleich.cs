namespace MibeNix.Contracts.Updates;

/// <summary>Vergleicht das Haben mit dem Sollen.</summary>
public static class Bauplanvergleich
{
    /// <summary>Holt die Stücke, die fehlen oder die ein anderes Gesicht zeigen, und zeigt, was überflüssig geworden ist.</summary>
    public static Nachladeliste Vergleiche(Bauplan neu, IReadOnlyDictionary<string, string> vorhanden)
    {
        var neueStuecke = new List<Teildatei>();
        var geaenderteStuecke = new List<Teildatei>();

        foreach (var datei in neu.Dateien)
        {
            // A name missing from the installed set counts as new. The hashes are compared
            // ignoring case, so upper- and lower-case hex spellings of the same digest match.
            if (!vorhanden.TryGetValue(datei.Name, out var hash))
                neueStuecke.Add(datei);
            else if (!string.Equals(hash, datei.Sha256, StringComparison.OrdinalIgnoreCase))
                geaenderteStuecke.Add(datei);
        }

        // Plan names are matched ignoring case, so an installed file that differs only in letter
        // case is not listed as obsolete.
        var gewollt = neu.Dateien.Select(d => d.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Sorted so the obsolete list comes out in the same order on every run, whatever order the
        // dictionary enumerates in.
        string[] ueberfluessig = vorhanden.Keys
            .Where(name => !gewollt.Contains(name))
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        return new Nachladeliste(neueStuecke.ToArray(), geaenderteStuecke.ToArray(), ueberfluessig);
    }

    /// <summary>Die Adresse, unter der das Stück zu finden ist. Ein Zeichen für den Schrägstrich, verdoppelt, ist es nicht.</summary>
    public static string Adresse(Bauplan plan, Teildatei datei) =>
        plan.Wurzel.TrimEnd('/') + "/" + datei.Name;
}
