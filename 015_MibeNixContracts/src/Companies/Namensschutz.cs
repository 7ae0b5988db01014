using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Welche Namen abgewiesen werden: solche, die sich als unser eigener Name ausgeben.
/// </summary>
/// <remarks>
/// Geteilt, weil der Server den Namen am Ende in jedem Fall prueft und die Seite ihn schon beim
/// Eintippen sperrt, statt erst nach einer Pruefung die fehlschlaegt.
/// </remarks>
public static partial class Namensschutz
{
    public const string Marke = "MibeNix";
    public const string Meldung = "MibeNix ist geschützt und darf in keinem Namen vorkommen.";

    /// <summary>
    /// Irgendwo im Namen, auch als Teil eines anderen Wortes,
    /// und auch, wenn ein Buchstabe durch eine Zahl oder ein gleich aussehendes Zeichen ersetzt wurde.
    /// </summary>
    public static bool Geschuetzt(string? text) =>
        !string.IsNullOrWhiteSpace(text) && Muster().IsMatch(Kern(text));

    /// <summary>
    /// FormKD splits accents and ligatures off and folds compatibility forms. Marks are then
    /// dropped and lookalikes mapped, and everything outside a to z is removed, so separators and
    /// digits between letters cannot break the match.
    /// </summary>
    private static string Kern(string text)
    {
        var kern = new StringBuilder(text.Length);
        foreach (var zeichen in text.Normalize(NormalizationForm.FormKD).ToLowerInvariant())
        {
            if (CharUnicodeInfo.GetUnicodeCategory(zeichen) == UnicodeCategory.NonSpacingMark) continue;
            var buchstabe = Gleich(zeichen);
            if (buchstabe is < 'a' or > 'z') continue;
            // Repeated letters are collapsed, so doubling a letter does not evade the pattern, and
            // the pattern must never need a doubled letter.
            if (kern.Length > 0 && kern[^1] == buchstabe) continue;
            kern.Append(buchstabe);
        }
        return kern.ToString();
    }

    private static char Gleich(char zeichen) => zeichen switch
    {
        '!' or '1' or '|' or 'ι' or 'і' => 'i',
        '0' or 'ο' or 'о' => 'o',
        '3' or 'ε' or 'е' or '€' => 'e',
        '4' or '@' or 'α' or 'а' => 'a',
        '$' or '5' or 'ѕ' => 's',
        '+' or '7' or 'τ' or 'т' => 't',
        'ρ' or 'р' => 'p',
        'с' => 'c',
        'н' => 'h',
        'г' => 'r',
        'п' => 'n',
        'υ' => 'u',
        'ß' => 's',
        _ => zeichen,
    };

    [GeneratedRegex("prit?sc?h?ens?tu?di")]
    private static partial Regex Muster();
}
