namespace MibeNix.Contracts.Companies;

// Der Austausch der Spediteure untereinander. Begrenzt wird die Länge des Textes.
public static class Partnergespraech
{
    public const int TextMaximum = 2000;                              // längste Nachricht in Zeichen

    // Den Nachrichtentext aufbereiten: getrimmt. Leer oder über der Grenze kommt er als ungültig zurück.
    public static (bool gueltig, string sauber) PruefeText(string roh)
    {
        var sauber = (roh ?? "").Trim();
        // Whitespace-only text counts as empty. Over-long text is rejected, not cut: 2001
        // characters give (false, ""), unlike the partner request message.
        return sauber.Length <= 0 || sauber.Length > TextMaximum ? (false, "") : (true, sauber);
    }
}
