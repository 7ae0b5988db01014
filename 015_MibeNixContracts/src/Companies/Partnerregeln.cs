namespace MibeNix.Contracts.Companies;

// Leitplanken der Partnerpflege: die Grenzen für Wunschnachricht und Suche.
public static class Partnerregeln
{
    public const int HoechstlaengeNachricht = 300;  // die Wunschnachricht an eine Spedition
    public const int HoechstzahlTreffer = 200;      // die längste Trefferliste der Suche

    // Die Wunschnachricht aufbereiten: ohne Zeilenumbrüche, getrimmt und auf die Höchstlänge gekürzt.
    public static string SaubereNachricht(string nachricht)
    {
        // Line breaks become spaces before trimming, so a trailing newline disappears and inner
        // breaks keep the words apart.
        var sauber = (nachricht ?? "").Replace('\r', ' ').Replace('\n', ' ').Trim();
        // Longer text is cut, not rejected: 350 characters keep the first 300.
        return sauber.Length > HoechstlaengeNachricht ? sauber[..HoechstlaengeNachricht] : sauber;
    }

    // Die Suche aufbereiten: Platzhalter im Suchbegriff so wegmaskiert, dass der Text nichts tut,
    // was der Sucher nicht gemeint hat. Ein leerer Suchbegriff ergibt null.
    public static string? SaubereSuche(string suche)
    {
        var sauber = (suche ?? "").Trim();
        if (sauber.Length == 0) return null;
        // The backslash must be doubled first, or the backslashes added before % and _ would be
        // doubled again. Example: "50%_a" becomes "50\%\_a".
        return sauber.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
    }
}
