using System.Text;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Wann zwei Name als derselbe gelten.
///
/// Der Bestätigungswert ist die Absicherung dafür, dass ein Klick genau die
/// Spedition trifft, die man angezeigt bekommt — und was die Seite als Name
/// zurückgibt, ist nicht die Tastatur des Menschen. Deshalb wird beidseitig
/// normalisiert: einmal die Eingabe, einmal der Name aus der Datenbank.
/// </summary>
public static class Speditionsnamen
{
    /// <summary>Unsichtbare Zeichen, per Verabredung aussortiert.</summary>
    public static string Vergleichsform(string name)
    {
        // FormKC folds compatibility forms first, so a full-width letter and its plain counterpart
        // compare equal.
        var normalisiert = (name ?? "").Normalize(NormalizationForm.FormKC);

        var geblieben = new string(normalisiert.Where(zeichen => zeichen is not (
            '\u200B' or                    // unsichtbarer Trenner
            '\u200C' or                    // unsichtbarer Verbinder
            '\u200D' or                    // unsichtbarer Verbinder
            '\u2060' or                    // Wortverbinder
            '\uFEFF')).ToArray());         // Byte-Order-Markierung

        // Splitting on null breaks at any whitespace; rejoining with one space collapses runs and
        // drops leading and trailing blanks, e.g. " Alpha  Trans " becomes "Alpha Trans".
        return string.Join(' ', geblieben.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }

    public static bool StimmtUeberein(string echt, string eingabe)
    {
        var erwartet = Vergleichsform(echt);
        // A real name that normalizes to empty never matches, so an empty or invisible-only name
        // cannot be confirmed by an empty input.
        return erwartet.Length > 0 && string.Equals(erwartet, Vergleichsform(eingabe), StringComparison.OrdinalIgnoreCase);
    }
}
