namespace MibeNix.Contracts.Updates;

/// <summary>
/// REQ-UPD-011: Die Neuerungen eines Updates aus den Release-Notes, nach Bereich
/// geordnet. Legt der Herausgeber Ueberschriften wie "#### Neu" an, werden die
/// Neuerungen von Korrekturen getrennt.
/// </summary>
public sealed record Neuerungsuebersicht(IReadOnlyList<Neuerungsbereich> Bereiche)
{
    /// <summary>
    /// Each point counts once, so Korrekturen is simply every point not filed under a "new"
    /// heading.
    /// </summary>
    public int Anzahl => Bereiche.Sum(b => b.Anzahl);
    public int Neue => Bereiche.Sum(b => b.Punkte.Count(p => p.IstNeu));
    public int Korrekturen => Anzahl - Neue;
    public bool HatEtwas => Anzahl > 0;

    /// <summary>
    /// Worum es in einem Update geht: nur neue Funktionen, nur Korrekturen oder
    /// beides (REQ-UPD-012).
    /// </summary>
    public string Art => Neue == 0 ? "Korrekturen" : Korrekturen == 0 ? "Neuerungen" : "Neu und behoben";

    /// <summary>
    /// Zerlegt einen Text in Neuerungen. Eine Ueberschrift ("#") legt fest, ob die
    /// folgenden Punkte neu sind; jeder Aufzaehlungspunkt ("- ", "* ", "• ") wird
    /// seinem Bereich zugeordnet. Die Bereiche mit den meisten Punkten stehen vorn.
    /// </summary>
    public static Neuerungsuebersicht AusText(string? notizen)
    {
        // Null or empty notes give an overview with no areas, so HatEtwas is false.
        if (string.IsNullOrEmpty(notizen)) return new Neuerungsuebersicht([]);
        // Normalising "\r\n" first and then lone "\r" keeps Windows line ends from producing an
        // empty extra line per line.
        var zeilen = notizen.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

        var reihenfolge = new List<string>();
        var gesammelt = new Dictionary<string, List<Neuerungspunkt>>(StringComparer.OrdinalIgnoreCase);
        // Points before any heading count as fixes, and every heading resets the flag, so an
        // unlisted heading such as "Behoben" switches back to fixes.
        var neu = false;
        foreach (var zeile in zeilen)
        {
            var gezogen = zeile.Trim();
            if (gezogen.StartsWith('#'))
            {
                var ueberschrift = gezogen.TrimStart('#').Trim();
                // The heading must match a listed word exactly, ignoring case; "Neu in 2.0" does
                // not count.
                neu = NeuUeberschriften.Contains(ueberschrift, StringComparer.OrdinalIgnoreCase);
            }
            else if (IstPunkt(gezogen))
            {
                // All three markers plus their space are two characters, so [2..] drops exactly
                // the marker.
                var inhalt = gezogen[2..].Trim();
                if (inhalt.Length == 0) continue;

                var (bereich, text) = Trenne(inhalt);
                if (!gesammelt.TryGetValue(bereich, out var punkte))
                {
                    punkte = [];
                    gesammelt[bereich] = punkte;
                    reihenfolge.Add(bereich);
                }
                var (neuerung, behebung) = TrenneZustand(text);
                punkte.Add(new Neuerungspunkt(bereich, neuerung, behebung, neu));
            }
        }

        // The dictionary ignores case, so "Fenster" and "fenster" share one area named after the
        // first spelling, capitalised.
        var bereiche = reihenfolge
            .Select(name => new Neuerungsbereich(Sauber(name), gesammelt[name]))
            .OrderByDescending(b => b.Anzahl)
            .ThenBy(b => reihenfolge.FindIndex(n => string.Equals(Sauber(n), b.Name, StringComparison.OrdinalIgnoreCase)))
            .ToList();
        return new Neuerungsuebersicht(bereiche);
    }

    private static bool IstPunkt(string zeile) =>
        zeile.StartsWith("- ", StringComparison.Ordinal)
        || zeile.StartsWith("* ", StringComparison.Ordinal)
        || zeile.StartsWith("• ", StringComparison.Ordinal);

    /// <summary>
    /// Zieht den Bereich aus der ersten Aussage, wenn sie mit einem Doppelpunkt
    /// beginnt und erst danach die Sache kommt — "Fenster: Die Seite wird
    /// aufgeraeumt". Weiterer kurzer Text ist kein Bereich, sondern schon die Sache.
    /// </summary>
    private static (string Bereich, string Text) Trenne(string inhalt)
    {
        var stelle = inhalt.IndexOf(':');
        // A colon at the start or after position 26 means no area, so long sentences with a colon
        // stay whole under "Allgemein".
        if (stelle <= 0 || stelle > 26) return ("Allgemein", inhalt);

        var kopf = inhalt[..stelle].Trim();
        if (kopf.Length == 0) return ("Allgemein", inhalt);
        // Quotes, brackets or sentence punctuation before the colon mark it as part of the text,
        // not an area name.
        if (kopf.Any(z => z is '"' or '“' or '„' or '(' or ')' or ',' or '.' or ';')) return ("Allgemein", inhalt);
        // Mehr als drei Woerter sind keine Ueberschrift.
        if (kopf.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length > 3) return ("Allgemein", inhalt);

        var rest = inhalt[(stelle + 1)..].Trim();
        // "Fenster:" with nothing after it stays whole under "Allgemein" rather than leaving an
        // empty point.
        return rest.Length == 0 ? ("Allgemein", inhalt) : (kopf, Gross(rest));
    }

    /// <summary>
    /// Teilt einen Punkt an einem Satzanfang in zwei Teile: zuerst an einem Satz,
    /// der mit "Jetzt" beginnt, sonst am letzten Satz, der "jetzt" nennt. Ohne
    /// solche Stelle bleibt der erste Teil leer und der Text ganz im zweiten.
    /// </summary>
    private static (string New, string BugFix) TrenneZustand(string text)
    {
        var anfaenge = Satzanfaenge(text);
        // A single sentence is never split; the whole text goes into the second part.
        if (anfaenge.Count < 2) return ("", text);

        // The first sentence is skipped, so a split always leaves a non-empty left part.
        for (var schritt = 1; schritt < anfaenge.Count; schritt++)
        {
            if (text[anfaenge[schritt]..].StartsWith("Jetzt", StringComparison.Ordinal))
                return Zerlege(text, anfaenge[schritt]);
        }
        // Searching backwards splits at the last sentence naming "jetzt", e.g. "A. B jetzt. C
        // jetzt." splits before "C".
        for (var schritt = anfaenge.Count - 1; schritt >= 1; schritt--)
        {
            if (NenntJetzt(text[anfaenge[schritt]..])) return Zerlege(text, anfaenge[schritt]);
        }
        return ("", text);
    }

    private static (string New, string BugFix) Zerlege(string text, int stelle)
    {
        var links = text[..stelle].TrimEnd();
        var rechts = text[stelle..].Trim();
        return links.Length == 0 || rechts.Length == 0 ? ("", text) : (links, rechts);
    }

    /// <summary>
    /// Ob der Satz "jetzt" als ganzes Wort enthaelt, gleich in welcher Schreibung.
    /// </summary>
    private static bool NenntJetzt(string satz)
    {
        var stelle = satz.IndexOf("jetzt", StringComparison.OrdinalIgnoreCase);
        // Five is the length of "jetzt"; neighbouring letters rule out words like "bisjetzt" or
        // "jetztig".
        return stelle >= 0 && (stelle == 0 || !char.IsLetter(satz[stelle - 1])) &&
               (stelle + 5 >= satz.Length || !char.IsLetter(satz[stelle + 5]));
    }

    /// <summary>
    /// Die Stellen, an denen ein Satz beginnt: der Textanfang und jede Stelle nach
    /// einem Punkt (samt schliessenden Anfuehrungszeichen) und Leerzeichen, an der
    /// ein Grossbuchstabe oder ein oeffnendes Anfuehrungszeichen folgt.
    /// </summary>
    private static List<int> Satzanfaenge(string text)
    {
        var liste = new List<int> { 0 };
        // Stopping two short of the end ignores a full stop in the last two characters, so a
        // trailing "." never starts a sentence.
        for (var stelle = 1; stelle < text.Length - 2; stelle++)
        {
            if (text[stelle] != '.') continue;

            var ende = stelle + 1;
            while (ende < text.Length && text[ende] is '"' or '\'' or '“' or '”') ende++;
            // A full stop without a following space, as in "1.5" or "z.B.", is not a sentence end.
            if (ende >= text.Length || text[ende] != ' ') continue;
            while (ende < text.Length && text[ende] == ' ') ende++;

            var folgt = ende < text.Length && (char.IsUpper(text[ende]) || text[ende] == '"' || text[ende] == '„');
            if (folgt) liste.Add(ende);
        }
        return liste;
    }

    private static string Gross(string text) => text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];

    // Ueberschriften, unter denen neue Funktionen stehen.
    private static readonly string[] NeuUeberschriften = ["neu", "hinzugefügt", "hinzugefuegt", "neuerungen"];

    /// <summary>
    /// Schreibt den Bereichsnamen mit grossem Anfangsbuchstaben.
    /// </summary>
    private static string Sauber(string name) => name.Length == 0 ? name : char.ToUpperInvariant(name[0]) + name[1..];
}
