using System.Collections.Frozen;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using MibeNix.Contracts;
using MibeNix.Contracts.Karte;

namespace MibeNix;

/// <summary>Die Gemeinsam-Seite der Einsprachigkeit: tauscht jeden sichtbaren Text gegen seine Übersetzung der gewählten Sprache. Die Texte liegen im Bauwerk selbst (Sprachen.Kürzel.json); ein Text ohne Übersetzung bleibt Deutsch.</summary>
public static class Uebersetzung
{
    /// <summary>Die Sprache, in der die Kennungen des Bauwerks stehen; eine Sprache ohne eigene Datei zeigt genau diese.</summary>
    public const string Quelle = "de";

    public static string Aktuell { get; private set; } = Quelle;

    public static event Action? Gewechselt;

    public static string Vormerken(string deutsch) => deutsch;

    /// <summary>Der Regler an der Schalterbank: gilt von sofort, wird gemerkt, holt den neuen Bestand.</summary>
    public static void Waehle(string kuerzel)
    {
        // The call returns early only when both the display side and the city side already use
        // this code. A change on just one side still goes through.
        if (!Gibt(kuerzel) || (kuerzel == Aktuell && kuerzel == _stadtsprache)) return;
        _stadtsprache = kuerzel;
        Merke(kuerzel);
        Lade(kuerzel);
        Gewechselt?.Invoke();
    }

    /// <summary>Übersetzt einen festen Bezeichner; ohne eigene Zeile bleibt er.</summary>
    public static string Text(string deutsch) => _texte.TryGetValue(deutsch, out var uebersetzt) && uebersetzt.Length > 0 ? uebersetzt : deutsch;

    /// <summary>Übersetzt einen Bezeichner mit Platzhaltern; passt die Übersetzung nicht zu den Werten, gilt der deutsche.</summary>
    public static string Text(string deutsch, params object[] werte)
    {
        // If the translation's placeholders do not fit the values, the German pattern is used
        // instead. A bad German pattern still throws.
        try { return string.Format(CultureInfo.CurrentCulture, Text(deutsch), werte); }
        catch (FormatException) { return string.Format(CultureInfo.CurrentCulture, deutsch, werte); }
    }

    /// <summary>Hängt die Übersetzung an die Anzeigetexte und lädt die gemerkte Wahl oder die Sprache des Geräts.</summary>
    public static void Starte()
    {
        // The hook is attached before loading, so every display text after start goes through the
        // translation.
        Anzeigetext.Uebersetze = Text;
        StarteStaedte();
        Lade(GespeicherteWahl() ?? Geraetesprache());
    }

    /// <summary>Die Stadtseite: liest die gemerkte Wahl und meldet den Stadtanzeigen, ob Deutsch gilt.</summary>
    public static void StarteStaedte()
    {
        // The city side reads the saved choice on its own and can run without Starte.
        _stadtsprache = GespeicherteWahl() ?? Geraetesprache();
        Stadtanzeige.Deutsch = () => _stadtsprache == Quelle;
    }

    private static string _stadtsprache = Quelle;

    /// <summary>Des Geräts Sprache, trifft sie eine der EU-Sprachen, sonst Deutsch</summary>
    public static string Geraetesprache()
    {
        var kultur = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return Gibt(kultur) ? kultur : Quelle;
    }

    /// <summary>Eine Sammlung aus ihrem Bauwerk; liegt keine bei, bleibt es Deutsch</summary>
    public static IReadOnlyDictionary<string, string> Texte(string kuerzel)
    {
        // The resource name is built from the code, for example "MibeNix.Sprachen.fr.json". A
        // missing resource gives an empty table, so every text stays German.
        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"MibeNix.Sprachen.{kuerzel}.json");
        return stream == null ? new Dictionary<string, string>() : JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new Dictionary<string, string>();
    }

    /// <summary>
    /// Ablageordner is assumed non-null. Setting it to null makes reading and saving the choice
    /// throw NullReferenceException, which the IO handlers do not catch.
    /// </summary>
    private static string Wahldatei() => Path.Combine(Ablageordner!(), "sprache.txt");

    private static string? GespeicherteWahl()
    {
        try
        {
            var datei = Wahldatei();
            if (!File.Exists(datei)) return null;
            var kuerzel = File.ReadAllText(datei).Trim();
            // A saved code that is not in Alle counts as no choice.
            return Gibt(kuerzel) ? kuerzel : null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { Trace.TraceWarning("Sprachwahl nicht lesbar: " + e.Message); return null; }
    }

    private static void Merke(string kuerzel)
    {
        // The folder is created first, because WriteAllText fails when the folder is missing.
        // Failures are only traced, so the choice then lasts for this session only.
        try { Directory.CreateDirectory(Ablageordner!()); File.WriteAllText(Wahldatei(), kuerzel); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { Trace.TraceWarning("Sprachwahl nicht gespeichert: " + e.Message); }
    }

    /// <summary>Alle wählbaren Sprachen in Kürzelfolge</summary>
    public static IReadOnlyList<Sprachwahl> Alle { get; } = new[]
    {
        new Sprachwahl("bg", "Български"), new Sprachwahl("cs", "Čeština"), new Sprachwahl("da", "Dansk"),
        new Sprachwahl("de", "Deutsch"), new Sprachwahl("el", "Ελληνικά"), new Sprachwahl("en", "English"),
        new Sprachwahl("es", "Español"), new Sprachwahl("et", "Eesti"), new Sprachwahl("fi", "Suomi"),
        new Sprachwahl("fr", "Français"), new Sprachwahl("ga", "Gaeilge"), new Sprachwahl("hr", "Hrvatski"),
        new Sprachwahl("hu", "Magyar"), new Sprachwahl("it", "Italiano"), new Sprachwahl("lt", "Lietuvių"),
        new Sprachwahl("lv", "Latviešu"), new Sprachwahl("mt", "Malti"), new Sprachwahl("nl", "Nederlands"),
        new Sprachwahl("pl", "Polski"), new Sprachwahl("pt", "Português"), new Sprachwahl("ro", "Română"),
        new Sprachwahl("sk", "Slovenčina"), new Sprachwahl("sl", "Slovenščina"), new Sprachwahl("sv", "Svenska")
    };

    /// <summary>
    /// This is a linear scan over the 24 entries, with an exact, case-sensitive match.
    /// </summary>
    private static bool Gibt(string kuerzel) => Alle.Any(s => s.Kuerzel == kuerzel);

    private static void Lade(string kuerzel)
    {
        // An unknown code falls back to German instead of failing.
        Aktuell = Gibt(kuerzel) ? kuerzel : Quelle;
        // German needs no table, because Text returns the key itself. Other tables are copied.
        _texte = Aktuell == Quelle ? new Dictionary<string, string>() : new Dictionary<string, string>(Texte(Aktuell));
    }

    private static Dictionary<string, string> _texte = new();

    /// <summary>Der Ordner, in dem die Sprachwahl gemerkt wird; die jeweilige Seite kann ihn setzen.</summary>
    public static Func<string> Ablageordner { get; set; } = () =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MibeNix");
}
