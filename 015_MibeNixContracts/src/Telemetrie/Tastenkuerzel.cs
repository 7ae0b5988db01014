using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Tastenkürzel zum An- und Ausschalten von Anti-AFK: Strg/Alt/Umschalt + <paramref name="Taste"/>.
/// <paramref name="Taste"/> ist ein <see cref="System.Windows.Input.Key"/>-Name
/// (zB "E"); eine gesetzte Taste ist Pflicht, damit das Kürzel als gesetzt gilt.
/// Record-Gleichheit hängt an Taste/Strg/Alt/Umschalt.
/// </summary>
public sealed record Tastenkuerzel(string Taste, bool Strg = false, bool Alt = false, bool Umschalt = false)
{
    /// <summary>Kein Tastenkürzel gesetzt (Erstbetrieb, Knopf aus).</summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile",
        Justification = "Öffentliche Schnittstelle der Diagnose-Plugins (CD §179)")]
    public static readonly Tastenkuerzel Keines = new("");

    /// <summary>Ist eine Taste gesetzt (Pflicht)?</summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Datenklasse-Element")]
    public bool Gesetzt => Taste.Length > 0;

    /// <summary>Anzeige "Strg+Alt+A" — vorhandene Bausteine in fester Reihenfolge, Taste zuletzt.</summary>
    public override string ToString()
    {
        // An unset shortcut writes as empty text, which Lies turns back into Keines, so saving and
        // reloading an empty shortcut round-trips.
        if (!Gesetzt) return "";
        var teile = new List<string>(4);
        if (Strg) teile.Add("Strg");
        if (Alt) teile.Add("Alt");
        if (Umschalt) teile.Add("Umschalt");
        // The fixed order Strg, Alt, Umschalt, key matches what Lies accepts, so Schreibe output
        // always parses back to an equal record.
        teile.Add(Taste);
        return string.Join("+", teile);
    }

    /// <summary>Anzeige für Menschen: "Strg + Alt + A", Tastennamen lesbar.</summary>
    public string Anzeige
    {
        get
        {
            // The empty case returns a display message instead of empty text, so Anzeige is meant
            // for display only and never for saving.
            if (!Gesetzt) return Anzeigetext.Text("Kein Kürzel gesetzt");
            var teile = new List<string>(4);
            if (Strg) teile.Add(Anzeigetext.Text("Strg"));
            if (Alt) teile.Add(Anzeigetext.Text("Alt"));
            if (Umschalt) teile.Add(Anzeigetext.Text("Umschalt"));
            // Only the key goes through Tastennamen; the modifier labels are fixed texts.
            teile.Add(Tastennamen.Lesbar(Taste));
            return string.Join(" + ", teile);
        }
    }
}

/// <summary>Wandelt technische Taste-Namen (System.Windows.Input.Key) in Anzeigetexte.</summary>
public static class Tastennamen
{
    /// <summary>Tasten mit eigenem Anzeigetext (sonst der Name in Großbuchstaben).</summary>
    private static Dictionary<string, string> Besondere => new(StringComparer.OrdinalIgnoreCase)
    {
        ["Space"] = Anzeigetext.Text("Leertaste"), ["Return"] = Anzeigetext.Text("Enter"),
        ["Enter"] = Anzeigetext.Text("Enter"), ["Back"] = Anzeigetext.Text("Rücktaste"),
        ["Tab"] = Anzeigetext.Text("Tab"), ["Escape"] = Anzeigetext.Text("Esc"),
        ["Capital"] = Anzeigetext.Text("Feststell"), ["Insert"] = Anzeigetext.Text("Einfg"),
        ["Delete"] = Anzeigetext.Text("Entf"), ["Home"] = Anzeigetext.Text("Pos1"),
        ["End"] = Anzeigetext.Text("Ende"), ["PageUp"] = Anzeigetext.Text("Bild auf"),
        ["Prior"] = Anzeigetext.Text("Bild auf"), ["PageDown"] = Anzeigetext.Text("Bild ab"),
        ["Next"] = Anzeigetext.Text("Bild ab"), ["Left"] = Anzeigetext.Text("Pfeil links"),
        ["Right"] = Anzeigetext.Text("Pfeil rechts"), ["Up"] = Anzeigetext.Text("Pfeil hoch"),
        ["Down"] = Anzeigetext.Text("Pfeil runter"), ["Add"] = Anzeigetext.Text("Num +"),
        ["Subtract"] = Anzeigetext.Text("Num -"), ["Multiply"] = Anzeigetext.Text("Num *"),
        ["Divide"] = Anzeigetext.Text("Num /"), ["Decimal"] = Anzeigetext.Text("Num ,"),
        ["OemComma"] = ",", ["OemPeriod"] = ".", ["OemMinus"] = "-", ["OemPlus"] = "+",
        ["Snapshot"] = Anzeigetext.Text("Druck"), ["Scroll"] = Anzeigetext.Text("Rollen"),
        ["Pause"] = Anzeigetext.Text("Pause"), ["NumLock"] = Anzeigetext.Text("Num-Feststell"),
        ["Apps"] = Anzeigetext.Text("Menütaste"),
    };

    /// <summary>"D7" → "7", "NumPad2" → "Num 2", "E" → "E", "Return" → "Enter".</summary>
    public static string Lesbar(string technisch)
    {
        if (string.IsNullOrWhiteSpace(technisch)) return "";
        var name = technisch.Trim();
        // The special-name table is consulted before the digit and NumPad rules, so an entry there
        // wins; lookup ignores case, so "return" and "Return" both show as Enter.
        if (Besondere.TryGetValue(name, out var besonders)) return besonders;
        // Only a two-character name of D or d plus a digit counts as a digit key: "D7" becomes
        // "7", while "D" or "DD" fall through to upper-casing.
        if (name.Length == 2 && (name[0] == 'D' || name[0] == 'd') && char.IsDigit(name[1])) return "" + name[1];
        // The remainder after the prefix is passed on unchecked, so "NumPad2" gives "Num 2" and a
        // bare "NumPad" gives "Num " with an empty number.
        if (name.StartsWith("NumPad", StringComparison.OrdinalIgnoreCase))
            return Anzeigetext.Text("Num {0}", name["NumPad".Length..]);
        // Anything without a special rule is shown upper-cased, e.g. "oem1" becomes "OEM1".
        return name.ToUpperInvariant();
    }
}

/// <summary>
/// Regeln und Lesen/Schreiben des Tastenkürzels (Pflicht-Taste, Strg+Alt+A-Vorbelegung).
/// Reine Logik, ohne Plattform-Typen.
/// </summary>
public static class Tastenkuerzelregeln
{
    /// <summary>Die Vorbelegung für Neuinstallationen.</summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Datenklasse-Element")]
    public const string Standard = "Strg+Alt+A";

    /// <summary>Funktionstaste F1–F24.</summary>
    public static bool IstFunktionstaste(string taste) =>
        taste.Length >= 2 && taste[0] == 'F' && int.TryParse(taste[1..], out var nummer) && nummer is >= 1 and <= 24;

    /// <summary>Gültig ist nur ein gesetztes Kürzel.</summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Datenklasse-Element")]
    public static bool Gueltig(Tastenkuerzel kuerzel) => kuerzel.Gesetzt;

    /// <summary>
    /// Riskant → Hinweis: ohne jeden Modifier und keine F-Taste — die Taste
    /// wird überall abgefangen, auch beim normalen Chat-Schreiben.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Datenklasse-Element")]
    public static bool Riskant(Tastenkuerzel kuerzel) =>
        kuerzel.Gesetzt && !kuerzel.Strg && !kuerzel.Alt && !kuerzel.Umschalt && !IstFunktionstaste(kuerzel.Taste);

    /// <summary>
    /// Liest "Strg+Alt+A" → Record; ein Einzelname wird die Taste allein ("E").
    /// Null/leer/nicht lesbar → <see cref="Tastenkuerzel.Keines"/> (kein Fehler).
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Datenklasse-Element")]
    public static Tastenkuerzel Lies(string? roh)
    {
        // Null, empty or blank text never throws; it maps to the shared Keines instance.
        if (string.IsNullOrWhiteSpace(roh)) return Tastenkuerzel.Keines;
        // Splitting drops empty and padded parts, so " Strg + +A " gives ["Strg", "A"]; a lone "+"
        // splits to nothing, hence the length check below.
        var teile = roh.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (teile.Length == 0) return Tastenkuerzel.Keines;
        // Modifier flags are found anywhere in the list, including the last part, and both the
        // German and English names count, so "Ctrl+Shift+E" reads the same as "Strg+Umschalt+E".
        bool strg = teile.Any(t => t.Equals("Strg", StringComparison.OrdinalIgnoreCase)
                                   || t.Equals("Ctrl", StringComparison.OrdinalIgnoreCase));
        bool alt = teile.Any(t => t.Equals("Alt", StringComparison.OrdinalIgnoreCase));
        bool umschalt = teile.Any(t => t.Equals("Umschalt", StringComparison.OrdinalIgnoreCase)
                                       || t.Equals("Shift", StringComparison.OrdinalIgnoreCase));
        // The key is always the last part, so modifiers may stand anywhere before it; "A+Strg"
        // yields key "Strg", which the next check rejects, while "Strg+A+B" keeps only "B" and
        // silently drops "A".
        var taste = teile[^1];
        if (Istzusatz(taste)) return Tastenkuerzel.Keines; // "Strg+Alt" ohne Hauptteil ist keins
        return new Tastenkuerzel(taste, strg, alt, umschalt);
    }

    /// <summary>Ist das Teil ein Zusatz (Strg/Alt/Umschalt) statt einer Taste?</summary>
    private static bool Istzusatz(string teil) =>
        teil.Equals("Strg", StringComparison.OrdinalIgnoreCase) || teil.Equals("Ctrl", StringComparison.OrdinalIgnoreCase)
        || teil.Equals("Alt", StringComparison.OrdinalIgnoreCase) || teil.Equals("Umschalt", StringComparison.OrdinalIgnoreCase)
        || teil.Equals("Shift", StringComparison.OrdinalIgnoreCase);

    /// <summary>Kombination → Einstellungs-Text ("Strg+Alt+A"); feste Reihenfolge Strg, Alt, Umschalt, Taste.</summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Mehrzweck-Methode")]
    public static string Schreibe(Tastenkuerzel kuerzel) => kuerzel.ToString();

    /// <summary>
    /// Hinweistext für die Einstellungen: je nach Kürzel ein anderer Wortlaut.
    /// Allgemeinverständlich formuliert; sagt auch, was das Kürzel auslöst.
    /// </summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Datenklasse-Element")]
    public static string Hinweis(Tastenkuerzel kuerzel)
    {
        // An unset shortcut gets only the prompt and never the risk warning, since Riskant is
        // false for it anyway.
        if (!Gueltig(kuerzel))
            return Anzeigetext.Text("Drück die Taste oder Tastenkombination, die schalten soll.");
        var grund = Anzeigetext.Text("{0} schaltet Anti-AFK an und aus, auch wenn das Spiel im Vordergrund ist.", kuerzel.Anzeige);
        // The warning is appended only when no modifier is held and the key is not F1 to F24; "E"
        // alone triggers it, "F5" alone does not.
        if (Riskant(kuerzel))
            grund += Anzeigetext.Text(" Diese Taste wird dabei überall abgefangen, auch beim Schreiben im Chat.");
        return grund;
    }

    /// <summary>Die Aufforderung zur Tasteneingabe.</summary>
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "Öffentliche Datenklasse-Element")]
    public static string Aufforderung => Anzeigetext.Text("Drück jetzt die Tasten");
}
