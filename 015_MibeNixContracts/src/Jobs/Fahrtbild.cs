namespace MibeNix.Contracts.Jobs;

using System;
using System.Linq;

/// <summary>Ein Foto zum Auftrag: der Verweis auf die Datei, wer es hochgeladen hat, eine Bemerkung und der Zeitpunkt des Hochladens.</summary>
public sealed record Fahrtbild(
    int Id,
    int JobId,
    int UserId,
    string Wer,
    string Bemerkung,
    DateTime Hochgeladen);

/// <summary>
/// Wie ein Fahrtbild beschaffen sein darf, bevor es angenommen wird.
/// </summary>
public static class Fahrtbildregeln {
    /// <summary>Höchstens so viele Bytes je Datei: sechs Binärmegabyte.</summary>
    public const int HoechstensBytes = 6 * 1024 * 1024;
    /// <summary>Höchstens so viele Bilder je Fahrtauftrag.</summary>
    public const int HoechstensJeFahrt = 5;
    /// <summary>Höchstlänge einer Bemerkung.</summary>
    public const int BemerkungHoechstens = 300;

    /// <summary>Die Endungen, die als Bild angenommen werden (Kleinbuchstaben mit Punkt).</summary>
    public static readonly string[] Endungen = { ".png", ".jpg", ".jpeg" };

    /// <summary>Ob der Dateiname auf eine der zugelassenen Endungen endet, ohne Rücksicht auf Groß und Klein.</summary>
    public static bool TypTaugt(string name)
    {
        // Null becomes empty, which matches no extension; trimming first means trailing spaces
        // after the extension are ignored, so "Foto.JPG " is accepted.
        string endung = (name ?? "").Trim().ToLowerInvariant();
        // Ordinal comparison is enough because the name is already lowercased with the invariant
        // culture, so the result does not depend on the current culture.
        return Endungen.Any(e => endung.EndsWith(e, StringComparison.Ordinal));
    }

    /// <summary>Die Bemerkung getrimmt und gekürzt auf <see cref="BemerkungHoechstens"/>; leer wird leer.</summary>
    public static string Bemerkung(string text)
    {
        // Trimming happens before the length check, so surrounding whitespace does not count
        // toward the 300 characters.
        string t = (text ?? "").Trim();
        // After cutting at 300 characters the end is trimmed again, so a cut that lands on a space
        // never leaves trailing whitespace; the result may be shorter than 300.
        return t.Length <= BemerkungHoechstens ? t : t.Substring(0, BemerkungHoechstens).TrimEnd();
    }

    /// <summary>Ob ein Fahrtbild noch anhängbar ist – der Auftrag ist fix (<c>Status ≠ 0</c>) und nicht abgerechnet.</summary>
    public static bool DarfAnhaengen(int status, bool abgerechnet) => status != 0 && !abgerechnet;
}
