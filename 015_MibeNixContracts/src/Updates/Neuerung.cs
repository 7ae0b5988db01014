namespace MibeNix.Contracts.Updates;

/// <summary>Ein Eintrag im Verlauf: eine Überschrift und der Text, der zu ihr gehört.</summary>
public sealed record Neuerung(string Titel, string Text)
{
    /// <summary>Ob etwas geschrieben steht, jenseits der Überschrift.</summary>
    public bool HatText => Text.Length > 0;

    /// <summary>
    /// Übersetzt Versionsnotizen in Einträge.
    /// Eine Zeile, die mit einem Doppelkreuz beginnt, eröffnet einen neuen Eintrag mit dieser Überschrift.
    /// Was davor stand, wird zu Einträgen ohne Titel; dort trennt eine Leerzeile die Einträge.
    /// Die Zeilen innerhalb eines Absatzes werden zu Fließtext aneinandergereiht,
    /// und was mit einem Aufzählungszeichen beginnt, bleibt als eigene Zeile mit Punkt stehen.
    /// </summary>
    public static IReadOnlyList<Neuerung> AusText(string notizen)
    {
        if (string.IsNullOrEmpty(notizen))
            return Array.Empty<Neuerung>();

        // CRLF and a lone CR both become LF first, so each line is split once and leaves no stray
        // empty pieces.
        var zeilen = notizen.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var ergebnis = new List<Neuerung>();
        var titel = "";
        var absatz = new List<string>();

        void Schliesse()
        {
            var text = Zusammen(absatz);
            if (titel.Length > 0 || text.Length > 0)
                ergebnis.Add(new Neuerung(titel, text));
            absatz.Clear();
        }

        foreach (var zeile in zeilen)
        {
            var rein = zeile.Trim();

            // "##" or more opens a heading, and "### Neu" gives the title "Neu". A single "#"
            // stays ordinary text.
            if (rein.StartsWith("##", StringComparison.Ordinal))
            {
                Schliesse();
                titel = rein.TrimStart('#').Trim();
                continue;
            }

            if (rein.Length == 0)
            {
                // Blank lines split entries only before the first heading. Under a heading they
                // are dropped, so all its paragraphs join into one entry.
                if (absatz.Count > 0 && titel.Length == 0)
                    Schliesse();
                continue;
            }

            absatz.Add(rein);
        }

        // Flushes the last paragraph, which has no heading or blank line after it.
        Schliesse();

        return ergebnis.Where(e => e.Titel.Length > 0 || e.Text.Length > 0).ToList();
    }

    private static string Zusammen(List<string> zeilen)
    {
        var stuecke = new List<string>();
        var lauf = new List<string>();

        void Fliess()
        {
            if (lauf.Count == 0) return;
            // Consecutive plain lines join with spaces: "a", "b" gives "a b".
            stuecke.Add(string.Join(" ", lauf));
            lauf.Clear();
        }

        foreach (var zeile in zeilen)
        {
            if (zeile.StartsWith("- ", StringComparison.Ordinal)
                || zeile.StartsWith("* ", StringComparison.Ordinal)
                || zeile.StartsWith("• ", StringComparison.Ordinal))
            {
                Fliess();
                // "- Fix" becomes "•  Fix" and ends any running paragraph before it.
                stuecke.Add("•  " + zeile[2..].Trim());
                continue;
            }
            lauf.Add(zeile);
        }
        Fliess();

        return string.Join("\n", stuecke).Trim();
    }
}
