/*
 * Normalizes a dismissal reason into a non-empty text of bounded length.
 */
namespace MibeNix.Contracts.Companies;

public static class Entlassungsgrund
{
    public const string Ohne = "Ohne Angabe";
    public const int Hoechstlaenge = 200;

    /// <summary>
    /// Null or whitespace becomes Ohne. Longer text is cut to Hoechstlaenge and then trimmed again,
    /// so a cut that ends in spaces returns fewer than 200 characters.
    /// </summary>
    public static string Sauber(string? grund)
    {
        var text = (grund ?? "").Trim();
        if (text.Length == 0) return Ohne;
        return text.Length <= Hoechstlaenge ? text : text[..Hoechstlaenge].TrimEnd();
    }
}
