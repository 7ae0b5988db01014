/*
 * Turns raw error reports into explained rules and computes the dashboard's warnings. Einordnen
 * tests the message, area and kind in a fixed order and returns the first matching Ereignisregel
 * with its cause, title, explanation and steps. Ampel and Auffaellig rate 24-hour and hourly
 * counts, DarfGefixt gates marking a cause as fixed by role, and the version helpers pick the
 * highest or lowest parseable version.
 */
namespace MibeNix.Contracts.Companies;

public static class Ereignisbereiche
{
    public const string Fahrt      = "Fahrt";
    public const string Navikarte  = "Navikarte";
    public const string Dispo      = "Dispo";
    public const string Server     = "Server";
    public const string Anmeldung  = "Anmeldung";
    public const string Update     = "Update";

    public static IReadOnlyList<string> Alle { get; } =
        [Fahrt, Navikarte, Dispo, Server, Anmeldung, Update];

    /// <summary>
    /// Matching is exact and case-sensitive. "Aktualisierung" and "Login" fold into Update and
    /// Anmeldung, and every other value, including "Server" and "Fahrt", falls through to Fahrt.
    /// </summary>
    public static string AusRohbereich(string bereich) => bereich switch
    {
        Navikarte                                => Navikarte,
        Dispo                                    => Dispo,
        "Update" or "Aktualisierung"             => Update,
        "Anmeldung" or "Login"                   => Anmeldung,
        _                                        => Fahrt,
    };
}

public sealed record Ereignisregel(
    string Id,
    string Ampelbereich,
    string Ursache,
    string Titel,
    string Erklaerung,
    IReadOnlyList<string> Schritte);

public static class Ereigniswissen
{
    private static bool Enthaelt(string text, string teil) =>
        text.Contains(teil, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Order decides the result because the first hit returns. Message text is matched without
    /// case, but bereich and art are compared exactly. A Dispo report containing "(500 " therefore
    /// becomes the server rule, not dispo400, and an expired-session text wins over everything. The
    /// internet rule and the fallback take their area from AusRohbereich, while the other rules use
    /// a fixed area.
    /// </summary>
    public static Ereignisregel Einordnen(string bereich, string aktion, string art, string meldung)
    {
        if (Enthaelt(meldung, "Anmeldung ist nicht mehr gültig"))
            return new("anmeldung", "Anmeldung", "Fahrer",
                "Anmeldung abgelaufen",
                "Die Sitzung des Fahrers war abgelaufen. Die App meldet ihn ab, nach dem nächsten Anmelden läuft es wieder.",
                ["Fahrer bitten, sich neu anzumelden.",
                 "Kommt es bei vielen gleichzeitig: Anmeldung am Server prüfen."]);

        if (Enthaelt(meldung, "(500 ") || Enthaelt(meldung, "nicht rechtzeitig geantwortet"))
            return new("server", "Server", "Server",
                Enthaelt(meldung, "(500 ") ? $"Fehler 500 bei {Lesbar(aktion, bereich)}" : $"Server zu langsam bei {Lesbar(aktion, bereich)}",
                "Die API konnte die Anfrage nicht verarbeiten. Der Fahrer sah an dieser Stelle eine Fehlermeldung oder eine leere Anzeige. Das passiert fast immer direkt nach einem API-Update, wenn eine Abfrage nicht zur Datenbank passt.",
                ["Prüfen, ob nach dem letzten Update noch Meldungen kamen.",
                 "Wenn nein: als gefixt markieren.",
                 "Wenn ja: Server-Log ansehen und die API zurückrollen."]);

        if (Enthaelt(meldung, "Keine Verbindung zum Server") || Enthaelt(meldung, "error occurred while sending"))
            return new("internet", Ereignisbereiche.AusRohbereich(bereich), "Internet",
                "Keine Verbindung zum Server",
                "Die App kam nicht zum Server durch. Meist hängt das Internet des Fahrers oder ein Virenschutz blockt die App.",
                ["Fahrer bitten, die Verbindung zu prüfen und die App neu zu starten.",
                 "Melden viele gleichzeitig: Server und Apache prüfen."]);

        if (bereich == Ereignisbereiche.Navikarte && art == "Prozessfehler")
            return new("gpu", "Navikarte", "Rechner",
                "Grafik der Navikarte abgestürzt",
                "Die Grafikkarte hat den Teil beendet, der die Navikarte zeichnet. Die App zeichnet die Karte danach ohne Grafikkarte weiter.",
                ["Fahrer den Grafiktreiber aktualisieren lassen.",
                 "Bleibt es: die Karte in den Einstellungen ohne Grafikkarte zeichnen lassen."]);

        if (bereich == Ereignisbereiche.Navikarte && art == "Haenger")
            return new("haenger", "Navikarte", "Rechner",
                "Navikarte eingefroren, App hat sie neu aufgebaut",
                "Die Karte hat 15 Sekunden nicht geantwortet. Die App hat sie neu gestartet, der Fahrer sah kurz eine leere Karte.",
                ["Bei einzelnen Fahrern: der Rechner ist ausgelastet, nichts zu tun.",
                 "Bei vielen: Kartenkacheln und Navi prüfen."]);

        if (bereich == Ereignisbereiche.Navikarte && art == "Grafikverlust")
            return new("grafikverlust", "Navikarte", "Rechner",
                "Navikarte hat die Grafik verloren",
                "Der Grafikkarte ist der Speicher für die Karte verloren gegangen, meist beim Wechsel aus dem Vollbild. Die App baut die Karte neu auf.",
                ["Nichts zu tun, solange es selten bleibt.",
                 "Bei vielen: Grafiktreiber und Kartenteil prüfen."]);

        if (bereich == Ereignisbereiche.Dispo && Enthaelt(meldung, "(400 "))
            return new("dispo400", "Dispo", "App",
                $"Dispo: {Lesbar(aktion, bereich)} abgelehnt",
                "Die App wollte in der Dispo etwas tun, das der Server abgelehnt hat, zum Beispiel eine Etappe beginnen, die noch nicht dran war. Der Fahrer musste es noch einmal versuchen.",
                ["Prüfen, ob die Reihenfolge am Anhänger stimmt.",
                 "Kommt es oft: Fehler in der Dispo-Erkennung, an Jonas geben."]);

        if (Ereignisbereiche.AusRohbereich(bereich) == Ereignisbereiche.Update)
            return new("update", "Update", "Rechner",
                "Update ließ sich nicht installieren",
                "Die App konnte das Update nicht laden oder nicht einspielen. Meist fehlen Rechte im Ordner oder ein Virenschutz hält die Datei fest.",
                ["Fahrer die App einmal als Administrator starten lassen.",
                 "Hilft das nicht: Setup von der Webseite neu laden lassen."]);

        return new("app", Ereignisbereiche.AusRohbereich(bereich), "App",
            Lesbar(aktion, bereich),
            "Die App hat an dieser Stelle einen Fehler gemeldet. Den genauen Text zeigt der Rohtext unten.",
            ["Rohtext lesen und mit dem Fahrer klären.",
             "Kommt es bei mehreren Fahrern: an Jonas geben."]);
    }

    /// <summary>
    /// Gives "bereich · aktion" when an action is present, otherwise the area alone, or "ohne
    /// Angabe" when both are empty.
    /// </summary>
    private static string Lesbar(string aktion, string bereich) =>
        aktion.Length > 0 ? $"{bereich} · {aktion}" : bereich is { Length: > 0 } ? bereich : "ohne Angabe";

    /// <summary>
    /// For Server and App causes this relies on the enum's numeric order, so Superadmin and any
    /// higher-valued role pass. Other causes defer to the role's rights for Adminbereich.Fehler.
    /// </summary>
    public static bool DarfGefixt(Systemrolle rolle, string ursache) =>
        ursache is "Server" or "App"
            ? (int)rolle >= (int)Systemrolle.Superadmin
            : Adminbereiche.Darf(rolle, Adminbereich.Fehler);

    /// <summary>
    /// Returns the refusal text for the same two causes that DarfGefixt restricts, and empty
    /// otherwise.
    /// </summary>
    public static string Gefixtsperre(string ursache) =>
        ursache is "Server" or "App"
            ? "Fehler an Server oder App setzt nur ein Superadmin auf gefixt."
            : "";

    /// <summary>
    /// Checks run in priority order. No events gives green, any server error gives red, and a
    /// single affected driver gives yellow, even if only internet errors occurred. Next comes grey
    /// for internet-only errors, then yellow when there are at least 5 events and more than twice
    /// the daily average: 8 against an average of 3 gives "beobachten", but 8 against 4 gives
    /// "normal".
    /// </summary>
    public static (string Text, string Ton) Ampel(int anzahl24, int fahrer24, bool server24, bool nurInternet24, double schnittProTag)
    {
        if (anzahl24 == 0)    return ("ruhig", "gruen");
        if (server24)         return ("Server", "rot");
        if (fahrer24 == 1)    return ("1 Fahrer", "gelb");
        if (nurInternet24)    return ("nur Internet", "grau");
        if (anzahl24 >= 5 && anzahl24 > schnittProTag * 2) return ("beobachten", "gelb");
        return ("normal", "gruen");
    }

    /// <summary>
    /// Hours with fewer than 3 events are never flagged, nor is anything when there is no history.
    /// Otherwise the hour needs at least 2.5 times the average, so an average of 2 requires 5 or
    /// more.
    /// </summary>
    public static bool Auffaellig(int stunde, IReadOnlyList<int> stunden)
    {
        if (stunde < 3 || stunden.Count == 0) return false;
        var normal = stunden.Average();
        return stunde >= normal * 2.5;
    }

    /// <summary>
    /// With two or more parts it takes the first letter of the first two, so "lkw_fahrer" gives
    /// "LF". A single-part name gives its first two characters, a one-character name itself, and an
    /// empty name gives "".
    /// </summary>
    public static string Initialen(string name)
    {
        var teile = name.Split([' ', '_', '-', '.'], StringSplitOptions.RemoveEmptyEntries);
        var text  = teile.Length > 1 ? $"{teile[0][0]}{teile[1][0]}" : name.Length > 1 ? name[..2] : name;
        return text.ToUpperInvariant();
    }

    /// <summary>
    /// Entries that Version cannot parse are dropped, which includes single numbers like "2"
    /// because a major and minor part are required. Comparison is numeric, so "1.10" beats "1.9",
    /// and with no valid entry the result is "".
    /// </summary>
    public static string NeuesteFassung(IEnumerable<string> fassungen) =>
        fassungen.Where(fassung => Version.TryParse(fassung, out _))
                 .OrderByDescending(fassung => Version.Parse(fassung))
                 .FirstOrDefault() ?? "";

    public static string FruehesteFassung(IEnumerable<string> fassungen) =>
        fassungen.Where(fassung => Version.TryParse(fassung, out _))
                 .OrderBy(fassung => Version.Parse(fassung))
                 .FirstOrDefault() ?? "";
}
