/*
 * Finds the game's quicksave key and turns it into a virtual key code. Belegungsdatei picks the
 * controls.sii that was written most recently across the profile folders. Lies reads that file and
 * AusText finds the quicksave line and the keyboard name inside its backtick-quoted value. Nummer
 * then maps that name to a code, and every step that fails falls back to F5.
 */
using System.Text.RegularExpressions;

namespace MibeNix.Services;

/// <summary>Die Taste zum Schnellspeichern aus der Tastenbelegung des Spiels.</summary>
public static partial class Speichertaste
{
    /// <summary>Standard, solange keine <c>controls.sii</c> eine andere Taste belegt.</summary>
    public const ushort F5 = 0x74;

    /// <summary>
    /// Captures the text between the backticks after quicksave; only the first match in the file
    /// counts.
    /// </summary>
    [GeneratedRegex("quicksave\\s+`([^`]*)`", RegexOptions.IgnoreCase)]
    private static partial Regex Zeile();
    /// <summary>
    /// Takes only the first keyboard.name inside the captured value, so other devices in the same
    /// binding are ignored.
    /// </summary>
    [GeneratedRegex("keyboard\\.([a-z0-9_]+)", RegexOptions.IgnoreCase)]
    private static partial Regex Taste();

    /// <summary>Die Profile sind am Änderungsdatum der <c>controls.sii</c> neu zu Alt sortiert, deshalb gilt die zuletzt veränderte Datei.</summary>
    public static string? Belegungsdatei(bool ats)
    {
        var ordner = Spielkonto.Ordner(ats);
        if (!Directory.Exists(ordner))
            return null;
        try
        {
            // Profile folders without controls.sii drop out, and the rest are ordered by UTC write
            // time, newest first. The result is null when no profile folder has one.
            return Directory.EnumerateDirectories(ordner).Select(profil => Path.Combine(profil, "controls.sii")).Where(File.Exists)
                .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary><see cref="F5"/> bei fehlender, unlesbarer oder unbekannter Belegung.</summary>
    public static ushort Lies(bool ats)
    {
        try
        {
            var datei = Belegungsdatei(ats);
            // Read errors from File.ReadAllText end in the catch below, which also returns F5.
            return datei is null ? F5 : AusText(File.ReadAllText(datei));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return F5;
        }
    }

    /// <summary>Der virtuelle Tastencode zum Namen hinter <c>keyboard.</c>; <see cref="F5"/> bei fehlender oder unbekannter Belegung.</summary>
    public static ushort AusText(string inhalt)
    {
        if (string.IsNullOrWhiteSpace(inhalt))
            return F5;
        var zeile = Zeile().Match(inhalt);
        if (!zeile.Success)
            return F5;
        var taste = Taste().Match(zeile.Groups[1].Value);
        // A keyboard name that is found but has no mapping in Nummer also gives F5.
        return taste.Success ? Nummer(taste.Groups[1].Value) ?? F5 : F5;
    }

    /// <summary>
    /// Lookups ignore case, and both spellings of scroll lock and of escape map to the same code.
    /// </summary>
    private static readonly Dictionary<string, ushort> Sondertasten = new(StringComparer.OrdinalIgnoreCase)
    {
        ["scrollock"] = 0x91, ["scrolllock"] = 0x91, ["pause"] = 0x13, ["insert"] = 0x2D, ["delete"] = 0x2E,
        ["home"] = 0x24, ["end"] = 0x23, ["pageup"] = 0x21, ["pagedown"] = 0x22,
        ["up"] = 0x26, ["down"] = 0x28, ["left"] = 0x25, ["right"] = 0x27,
        ["space"] = 0x20, ["enter"] = 0x0D, ["tab"] = 0x09, ["backspace"] = 0x08, ["esc"] = 0x1B, ["escape"] = 0x1B, ["capslock"] = 0x14, ["numlock"] = 0x90,
        ["minus"] = 0xBD, ["plus"] = 0xBB, ["comma"] = 0xBC, ["period"] = 0xBE, ["slash"] = 0xBF, ["semicolon"] = 0xBA,
        ["apostrophe"] = 0xDE, ["lbracket"] = 0xDB, ["rbracket"] = 0xDD, ["backslash"] = 0xDC, ["grave"] = 0xC0,
    };

    /// <summary><see langword="null"/> bei unbekanntem Namen; Buchstaben und Ziffern haben ihren Zeichencode, Num-Tasten 0x60 + Ziffer.</summary>
    public static ushort? Nummer(string? name)
    {
        // Null, empty and whitespace-only names all become empty here and return null.
        var n = (name ?? "").Trim().ToLowerInvariant();
        if (n.Length == 0)
            return null;
        if (Sondertasten.TryGetValue(n, out var nummer))
            return nummer;
        // Example: "f5" gives 0x70 + 5 - 1 = 0x74, while "f0" and "f13" fail the range check.
        if (n.Length is 2 or 3 && n[0] == 'f' && int.TryParse(n[1..], out var f) && f is >= 1 and <= 12)
            return (ushort)(0x70 + f - 1);
        // Letters use their uppercase character code, so "a" becomes 0x41.
        if (n.Length == 1 && n[0] is >= 'a' and <= 'z')
            return (ushort)char.ToUpperInvariant(n[0]);
        if (n.Length == 1 && n[0] is >= '0' and <= '9')
            return (ushort)n[0];
        // Example: "num7" gives 0x60 + 7 = 0x67. "numlock" never gets here because the table above
        // has already matched it.
        if (n.Length == 4 && n.StartsWith("num", StringComparison.Ordinal) && n[3] is >= '0' and <= '9')
            return (ushort)(0x60 + (n[3] - '0'));
        return null;
    }
}
