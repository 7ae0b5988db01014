namespace MibeNix.Contracts.Companies;

public sealed record Shoplink(string Adresse);

public sealed record Shopangebot(
    string Name,
    Rechnungsdaten Rechnung,
    Shopartikel[] Artikel,
    bool HandyGekauft,
    string Textversion,
    string Widerrufshinweis,
    string Widerrufszustimmung,
    string Empfaenger = null);

// Was die Seite beim Fertigstellen schickt. Keine Karte und keine Zugangsdaten,
// nur der Code.
public sealed record Shopkaufwunsch(
    // 32 Zeichen ohne Trennzeichen.
    string Code,
    Shopprodukt Produkt,
    Rechnungsdaten Rechnung,
    bool WiderrufBestaetigt,
    string Textversion);

public sealed record Shopkaufantwort(string CheckoutUrl);

// Die Regeln, die beide Seiten teilen, darum liegen sie hier und nicht doppelt.
public static class Shopregeln
{
    public const string Adresse = "https://mibenix.example/shop";
    public const string Textversion = "2026-11-04";
    public const int Codelaenge = 32;
    // Keine Zeichen, die sich leicht verwechseln lassen, darum kein 0, O, 1, l, I.
    private const string Codezeichen = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";

    public const string Widerrufshinweis = "Bei diesem Kauf handelt es sich um eine digitale Dienstleistung. Mit deiner Bestätigung beginnt die Ausführung sofort mit Vertragsschluss, dein 14-tägiges Widerrufsrecht erlischt dadurch bereits mit Beginn der Nutzung (§ 356 Abs. 4 BGB i. V. m. § 312d BGB).";
    public const string Widerrufszustimmung = "Ich stimme der sofortigen Ausführung zu und bestätige, dass ich mein Widerrufsrecht dadurch verliere.";

    // Vier Artikel: ein und sechs Monate als Overlay, zwölf Monate als Overlay
    // plus Live-Karte, die Handy-App als dauerhafter Einmalkauf.
    private static string[] Overlayinhalt => new[]
    {
        Anzeigetext.Text("Ingame-Overlay für Euro Truck Simulator 2 und American Truck Simulator"),
        Anzeigetext.Text("Cockpitleiste mit LKW, Kennzeichen, Tacho, Tank, Reichweite und Schäden"),
        Anzeigetext.Text("Gang, Tempo, Tempolimit, Tempomat und Spielzeit"),
        Anzeigetext.Text("Während eines Auftrags: Fracht, Start, Ziel, Reststrecke, Ankunft und Erlös"),
        Anzeigetext.Text("Hinweise zu Start, Ablieferung, Pause und Abbruch direkt im Spiel"),
        Anzeigetext.Text("Lage und sichtbare Teile frei einstellbar"),
    };
    private static string[] Livekarteninhalt => new[]
    {
        Anzeigetext.Text("Live-Karte: alle Fahrer deiner Spedition mit Navi-Pfeil, am PC und am Handy"),
        Anzeigetext.Text("Fahrer anklicken und verfolgen, mit allen Daten der Fahrt"),
        Anzeigetext.Text("Die letzte Position bleibt stehen, auch wenn jemand offline geht"),
    };

    /// <summary>
    /// Every access builds fresh arrays and texts, so no caller can change the list another caller
    /// sees.
    /// </summary>
    public static IReadOnlyList<Shopartikel> Artikel => new[]
    {
        Overlay(Shopprodukt.OverlayEinMonat, OverlayPaket.EinMonat, Overlayinhalt),
        Overlay(Shopprodukt.OverlaySechsMonate, OverlayPaket.SechsMonate, Overlayinhalt),
        Overlay(Shopprodukt.OverlayZwoelfMonate, OverlayPaket.ZwoelfMonate, Overlayinhalt.Concat(Livekarteninhalt).ToArray(), empfohlen: true),
        new(Shopprodukt.HandyApp, Anzeigetext.Text("Handy-App für Android"), Anzeigetext.Text("Einmalig, dauerhaft für dein Konto"), 349, new[]
        {
            Anzeigetext.Text("Deine Spedition auf dem Android-Handy"),
            Anzeigetext.Text("Unterwegs, Dispo, Mitglieder, Bewerbungen, Finanzen und Werkstatt"),
            Anzeigetext.Text("Die ersten {0} Tage sind kostenlos", 7),
            Anzeigetext.Text("Die Live-Karte am Handy gibt es mit dem Ingame-Overlay für 12 Monate"),
        }),
    };

    private static Shopartikel Overlay(Shopprodukt produkt, OverlayPaket paket, string[] inhalt, bool empfohlen = false)
    {
        var (name, monate, preisCents) = Overlaypakete.Info(paket);
        return new Shopartikel(produkt,
            Anzeigetext.Text("Ingame-Overlay {0}", name),
            monate == 1 ? Anzeigetext.Text("1 Monat, endet von selbst") : Anzeigetext.Text("{0} Monate, endet von selbst", monate),
            preisCents,
            inhalt,
            empfohlen);
    }

    public static IReadOnlyList<Shopartikel> Overlayartikel => Artikel.Where(artikel => artikel.IstOverlay).ToList();

    // Die Tabelle unter den Karten: jede Zeile aus den Overlay-Paketen, mit
    // einem Haken je Paket, das sie enthält.
    public static IReadOnlyList<Shopvergleichszeile> Vergleich
    {
        get
        {
            // Read once, because every access to Artikel builds the whole list anew, and the
            // columns must line up with the same articles for every row.
            var overlayartikel = Overlayartikel;
            // Distinct keeps the order of first appearance, so the overlay rows come first and the
            // live map rows last. Each flag array has one entry per overlay article, in the order
            // of Overlayartikel. With the packages above, an overlay row is true, true, true and a
            // live map row is false, false, true. Rows match by string equality of the display
            // text.
            return overlayartikel
                .SelectMany(artikel => artikel.Inhalt)
                .Distinct()
                .Select(zeile => new Shopvergleichszeile(zeile, overlayartikel
                    .Select(artikel => artikel.Inhalt.Contains(zeile))
                    .ToArray()))
                .ToList();
        }
    }

    /// <summary>
    /// Gives null for a product that has no article.
    /// </summary>
    public static Shopartikel Finde(Shopprodukt produkt) =>
        Artikel.FirstOrDefault(artikel => artikel.Produkt == produkt);

    /// <summary>
    /// Only the overlay products map to a package. The phone app and any other value give null.
    /// </summary>
    public static OverlayPaket? Paket(Shopprodukt produkt) => produkt switch
    {
        Shopprodukt.OverlayEinMonat => OverlayPaket.EinMonat,
        Shopprodukt.OverlaySechsMonate => OverlayPaket.SechsMonate,
        Shopprodukt.OverlayZwoelfMonate => OverlayPaket.ZwoelfMonate,
        _ => null,
    };

    /// <summary>
    /// The comma and the two-digit cents are fixed and do not follow the current culture. Example:
    /// 349 gives "3,49 €", 1200 gives "12,00 €".
    /// </summary>
    public static string Preistext(int preisCents) =>
        (preisCents / 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (Math.Abs(preisCents) % 100).ToString("00", System.Globalization.CultureInfo.InvariantCulture) + " €";

    // Link mit dem schon übertragenen Code, so landet ein Klick im Shop und nicht
    // bei "Code fehlt". Mit Produkt, sonst landet der Klick immer bei der Auswahl.
    public static string Link(string code, Shopprodukt? produkt) =>
        produkt == null ? $"{Adresse}?code={code}" : $"{Adresse}?code={code}&produkt={(int)produkt.Value}";

    public static readonly TimeSpan CodeGueltig = TimeSpan.FromHours(2);

    // Ein Code muss genau so aussehen wie einer, den wir ausgegeben hätten. Spart eine
    // Fahrt zum Server bei jedem Tippfehler und ist kein Schutz, der zählt.
    public static bool SiehtWieCodeAus(string code) =>
        code != null && code.Length == Codelaenge && code.All(Codezeichen.Contains);

    // Zufallsquelle als Parameter, der Aufrufer bringt seine eigene mit.
    public static string NeuerCode(Func<int, int> zufall) =>
        new(Enumerable.Range(0, Codelaenge).Select(_ => Codezeichen[zufall(Codezeichen.Length)]).ToArray());

    // Eine Verlängerung fügt an das, was noch läuft, statt von heute aus zu zählen.
    public static DateTime NeuesEnde(DateTime? bisher, DateTime jetzt, int monate)
    {
        // A time still running is only kept when it lies after jetzt; a null or past end counts
        // from jetzt. Example: bisher 10.03., jetzt 01.03., six months gives 10.09. AddMonths
        // clamps to the month's last day, so 31.01. plus one month becomes 28.02. or 29.02.
        var basis = bisher is { } ende && ende > jetzt ? ende : jetzt;
        return basis.AddMonths(monate);
    }

    // Diese Grenzen teilt die Seite, darum stehen sie hier neben dem Code und
    // nicht doppelt im Frontend.
    public const int SucheMindestens = 2;
    public const int SucheHoechstens = 64;
    public const int TrefferHoechstens = 8;

    public static bool SucheTaugt(string suche)
    {
        var getrimmt = suche?.Trim();
        // The length is checked after trimming, so a text of only spaces fails, and so does null.
        // The caller still holds the untrimmed text.
        return getrimmt is { Length: >= SucheMindestens and <= SucheHoechstens };
    }

    // Geschenk-Briefe im Shop. Brief vom Schenker, Antwort nach der Bezahlung.
    public static string Geschenktext(string von, string produkt, DateTime? bis) =>
        bis is { } ende
            ? $"{von} hat dir {produkt} geschenkt. Es ist schon freigeschaltet, bis {ende:dd.MM.yyyy}. Du musst nichts eingeben."
            : $"{von} hat dir {produkt} geschenkt. Es ist schon dauerhaft freigeschaltet. Du musst nichts eingeben.";

    public static string Geschenkdanktext(string an, string produkt) =>
        $"Deine Zahlung ist bezahlt. {an} hat {produkt} jetzt freigeschaltet und eine Nachricht im Postfach. Deine Rechnung kommt per E-Mail.";

    public const string Geschenktitel = "Du hast ein Geschenk bekommen";
    public const string Geschenkdanktitel = "Dein Geschenk ist angekommen";
}
