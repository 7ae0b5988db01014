/*
 * Cleans vehicle text input, rejects a Fahrzeugaufnahme whose cleaned Marke is empty, and supplies
 * a fixed hint text; Beanstandung relies on Saeubere for its check.
 */
namespace MibeNix.Contracts.Niederlassungen;

public static class Modfahrzeugregeln
{
    public const int NameMaximum = 60;

    /// <summary>
    /// Null becomes empty, and the value is trimmed. Runs of spaces then shrink to one, and the
    /// result is cut to 60 characters, so "  MAN   TGX " gives "MAN TGX".
    /// </summary>
    public static string Saeubere(string roh)
    {
        var wert = (roh ?? "").Trim();

        while (wert.Contains("  ", StringComparison.Ordinal))
        {
            wert = wert.Replace("  ", " ", StringComparison.Ordinal);
        }

        if (wert.Length <= NameMaximum)
        {
            return wert;
        }

        return wert.Substring(0, NameMaximum);
    }

    /// <summary>
    /// Returns the message when the brand is missing, otherwise null; Modell is not checked.
    /// </summary>
    public static string? Beanstandung(Fahrzeugaufnahme aufnahme)
    {
        if (Saeubere(aufnahme.Marke).Length == 0)
        {
            return Anzeigetext.Text("Ohne Marke geht es nicht. Starte das Spiel und setz dich in den LKW.");
        }

        return null;
    }

    public static string Hinweis =>
        Anzeigetext.Text("Kostet kein Spielgeld. Danach steht der LKW für die ganze Spedition in der Kaufliste ")
        + Anzeigetext.Text("und lässt sich kaufen und zuweisen.");
}
