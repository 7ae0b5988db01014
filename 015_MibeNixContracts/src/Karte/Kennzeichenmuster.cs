using System.Collections.Generic;
using System.Linq;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Contracts.Karte;

/// <summary>
/// Wie die Kennzeichen der Länder aussehen — und ein frischer Vorschlag für ein Kennzeichen,
/// das noch nicht vergeben ist.
/// </summary>
public static class Kennzeichenmuster
{
    /// <summary>Der Vorschlag, wenn das Land nicht erkannt wird.</summary>
    public const string Standard = "AB 1234";

    /// <summary>Die Buchstaben, aus denen gewürfelt wird — ohne I, O und Q.</summary>
    private const string Buchstaben = "ABCDEFGHJKLMNPRSTUVWXYZ";

    /// <summary>Ein Beispielkennzeichen je Land.</summary>
    private static readonly Dictionary<string, string> Beispiele = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["DE"] = "HH-PS 1234",
        ["AT"] = "W-123AB",
        ["CH"] = "ZH 123456",
        ["NL"] = "12-ABC-3",
        ["BE"] = "1-ABC-123",
        ["LU"] = "AB 1234",
        ["FR"] = "AB-123-CD",
        ["IT"] = "AB 123 CD",
        ["ES"] = "1234 ABC",
        ["PT"] = "AA-12-BB",
        ["PL"] = "WA 12345",
        ["CZ"] = "1A2 3456",
        ["SK"] = "BA 123AB",
        ["HU"] = "ABC-123",
        ["SI"] = "LJ AB-123",
        ["HR"] = "ZG 123-AB",
        ["RO"] = "B 12 ABC",
        ["BG"] = "CA 1234 AB",
        ["GR"] = "ABC 1234",
        ["DK"] = "AB 12 345",
        ["SE"] = "ABC 12A",
        ["NO"] = "AB 12345",
        ["FI"] = "ABC-123",
        ["IS"] = "AB 123",
        ["EE"] = "123 ABC",
        ["LV"] = "AB-1234",
        ["LT"] = "ABC 123",
        ["GB"] = "AB12 CDE",
        ["IE"] = "12-D-12345",
        ["RU"] = "A123BC 77",
        ["UA"] = "AA 1234 BB",
        ["BY"] = "1234 AB-7",
        ["TR"] = "34 ABC 123",
        ["RS"] = "BG 123-AB",
        ["BA"] = "A12-B-123",
        ["MK"] = "SK 123-AB",
        ["ME"] = "PG AB123",
        ["AL"] = "AA 123 BB",
        ["XK"] = "01 123 AB",
        ["MD"] = "ABC 123",
        ["CY"] = "ABC 123",
        ["US"] = "ABC 1234",
        ["CA"] = "ABC 123",
    };

    /// <summary>Die LKW-Nationalzeichen — so, wie die Länder sie überall verlangen.</summary>
    private static readonly Dictionary<string, string> Nationalzeichen = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["AL"] = "AL", ["AT"] = "A", ["BA"] = "BIH", ["BE"] = "B", ["BG"] = "BG",
        ["BY"] = "BY", ["CH"] = "CH", ["CY"] = "CY", ["CZ"] = "CZ", ["DE"] = "D",
        ["DK"] = "DK", ["EE"] = "EST", ["ES"] = "E", ["FI"] = "FIN", ["FR"] = "F",
        ["GB"] = "UK", ["GR"] = "GR", ["HR"] = "HR", ["HU"] = "H", ["IE"] = "IRL",
        ["IS"] = "IS", ["IT"] = "I", ["LT"] = "LT", ["LU"] = "L", ["LV"] = "LV",
        ["MD"] = "MD", ["ME"] = "MNE", ["MK"] = "NMK", ["MT"] = "M", ["NL"] = "NL",
        ["NO"] = "N", ["PL"] = "PL", ["PT"] = "P", ["RO"] = "RO", ["RS"] = "SRB",
        ["RU"] = "RUS", ["SE"] = "S", ["SI"] = "SLO", ["SK"] = "SK", ["TR"] = "TR",
        ["UA"] = "UA", ["XK"] = "RKS",
    };

    /// <summary>Das Unterscheidungszeichen, das im LKW-Kennzeichen vorn steht — hier bewusst nicht das Euro-LKZ.</summary>
    public static string Nationalitaetszeichen(string kuerzel)
        => kuerzel is { Length: > 0 } k && Nationalzeichen.TryGetValue(k, out string? z)
            ? z
            : (kuerzel ?? "").ToUpperInvariant();

    /// <summary>Das Kennzeichen, das zu einem Land passt; unbekannt → der Standard.</summary>
    public static string Beispiel(string kuerzel)
        => kuerzel is { Length: > 0 } k && Beispiele.TryGetValue(k, out string? b) ? b : Standard;

    /// <summary>
    /// Ein Kennzeichen nach dem Muster des <paramref name="kuerzel">Landes</paramref>, dessen Ziffern und
    /// Buchstaben mit <paramref name="wuerfel"/> gewürfelt werden, bis es unter den
    /// <paramref name="vergeben"/>en Kennzeichen frei ist. Nach 50 Versuchen bleibt es beim Muster.
    /// </summary>
    public static string Vorschlag(string kuerzel, System.Collections.Generic.IEnumerable<string> vergeben, System.Random wuerfel)
    {
        // An unknown or empty country code gives the pattern "AB 1234", which is then filled in
        // like any other.
        string muster = Beispiel(kuerzel);
        // Die vergebenen Kennzeichen werden bereinigt verglichen.
        var belegt = vergeben.Select(Fuhrparkregeln.SaeubereKennzeichen).ToHashSet(System.StringComparer.Ordinal);
        // Bei „DE" bleibt der Ort vor dem ersten Bindestrich fest.
        int ortsteil = kuerzel == "DE" ? muster.IndexOf('-') : -1;
        // The 50 tries put a limit on the loop, so a country whose plates are nearly all taken
        // cannot make it run forever.
        for (int versuch = 0; versuch < 50; versuch++)
        {
            // Each character of the pattern is replaced by position. Digits stay digits and
            // letters stay letters, so the result has the same length and layout as the pattern.
            var ausgefuellt = new string(muster.Select((z, stelle) =>
            {
                // For "DE" the pattern is "HH-PS 1234", so the value is 2 and "HH" is kept as it
                // is. For every other code it is -1, so nothing is kept.
                if (stelle < ortsteil) return z;
                // The first digit of a run of digits is drawn from 1 to 9, and the rest from 0 to
                // 9. For "1234" this gives "1000" to "9999", so a new number never starts with 0.
                if (char.IsDigit(z)) return (char)('0' + wuerfel.Next(stelle == 0 || !char.IsDigit(muster[stelle - 1]) ? 1 : 0, 10));
                // Spaces and hyphens are copied, so the separators stay where they are. Letters
                // are drawn from the 23 letters in Buchstaben.
                return char.IsLetter(z) ? Buchstaben[wuerfel.Next(Buchstaben.Length)] : z;
            }).ToArray());
            // The first result that is not in the set is returned, so the number of draws depends
            // on how many plates are taken.
            if (!belegt.Contains(ausgefuellt)) return ausgefuellt;
        }
        // After 50 clashes the pattern itself is returned, whether or not it is already in use.
        return muster;
    }

    /// <summary>Die Zeile, die auf der Vorschau steht — mit dem Land des Betriebs.</summary>
    public static string Hinweis(string kuerzel, string landname)
        => $"So sieht ein Kennzeichen in {landname switch { { Length: > 0 } l => l, _ => "diesem Land" }} aus:";

    /// <summary>Ob das Nummernschild einen gelben Untergrund hat.</summary>
    public static bool GelberGrund(string kuerzel) => kuerzel is "NL" or "LU" or "GB";

    /// <summary>
    /// Only Denmark is given a red border here. This matches the "DK" template, which has Daenenrot
    /// as its Rand.
    /// </summary>
    public static bool RoterRand(string kuerzel) => kuerzel == "DK";
}
