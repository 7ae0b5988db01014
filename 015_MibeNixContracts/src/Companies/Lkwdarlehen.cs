namespace MibeNix.Contracts.Companies;

/// <summary>Eine wählbare Art des Austritts mit ihrem Text, für
/// Auswahlfelder.</summary>
/// <param name="Wert">Welcher Austritt das ist.</param>
/// <param name="Name">Der angezeigte Text.</param>
public sealed record Darlehensart(
    Darlehensaustritt Wert,
    string Name);

/// <summary>
/// Ein eigener LKW, der auf Raten gekauft wurde und noch nicht voll
/// abgezahlt ist.
/// </summary>
public sealed record Lkwdarlehen(
    int Id,
    int PrivatlkwId,
    string Spedition,
    long BetragCents,
    long RestCents,
    long RateCents)
{
    /// <summary>Die Zeile am LKW, mit Restschuld und nächster Rate.</summary>
    public string Zeile =>
        Anzeigetext.Text(
            "Darlehen von {0}: noch {1} offen, {2} im Monat vom Gehalt",
            Spedition,
            Darlehensregeln.Euro(RestCents),
            Darlehensregeln.Euro(
                Darlehensregeln.NaechsteRate(
                    RestCents,
                    RateCents)));
}

/// <summary>
/// Die Regeln und Texte rund um das LKW-Darlehen.
/// </summary>
public static class Darlehensregeln
{
    /// <summary>
    /// Das Darlehen wird in 36 gleich hohen Raten zurückgezahlt, ohne
    /// Zinsen.
    /// </summary>
    public const int Raten = 36;

    /// <summary>
    /// Die Rate in Cent, aufgerundet, damit die 36 Raten zusammen nie
    /// weniger sind als der Preis selbst. Bei 60.000 Euro also 166.667
    /// Cent, nicht 166.666.
    /// </summary>
    public static long Rate(long betragCents) =>
        betragCents > 0
            ? (betragCents + Raten - 1) / Raten
            : 0;

    /// <summary>Die Rate, die fällig wird: die volle, aber nie mehr als
    /// das, was noch offen ist.</summary>
    public static long NaechsteRate(
        long restCents,
        long rateCents) =>
        Math.Max(
            0,
            Math.Min(restCents, rateCents));

    /// <summary>Die Rate, die tatsächlich abgezogen wird: die nächste
    /// Rate, aber nie mehr, als das Privatkonto hat.</summary>
    public static long Abzug(
        long restCents,
        long rateCents,
        long verfuegbarCents) =>
        Math.Max(
            0,
            Math.Min(
                NaechsteRate(restCents, rateCents),
                verfuegbarCents));

    /// <summary>
    /// Ein Zahlwert als Austrittsart. Eine Zahl, die es nicht gibt, gilt
    /// als "sofort fällig".
    /// </summary>
    public static Darlehensaustritt Pruefe(int wert) =>
        Enum.IsDefined(
            typeof(Darlehensaustritt),
            wert)
            ? (Darlehensaustritt)wert
            : Darlehensaustritt.SofortFaellig;

    /// <summary>
    /// Alle Arten mit ihrem Text, für die Auswahl.
    /// </summary>
    public static IReadOnlyList<Darlehensart> Arten =>
        [
            new(
                Darlehensaustritt.SofortFaellig,
                Anzeigetext.Text(
                    "Restschuld sofort fällig")),
            new(
                Darlehensaustritt.LkwAnSpedition,
                Anzeigetext.Text(
                    "LKW geht an die Spedition")),
            new(
                Darlehensaustritt.RatenWeiter,
                Anzeigetext.Text(
                    "Raten laufen weiter"))
        ];

    /// <summary>
    /// Euro ohne Nachkommastellen, mit Tausendertrennzeichen.
    /// </summary>
    public static string Euro(long cents) =>
        $"{cents / 100m:N0} €";

    /// <summary>
    /// Die Frage im Kaufdialog, mit Preis, Rate und erster Versicherung.
    /// </summary>
    public static string Kauffrage(
        Privatkatalogwagen wagen,
        string spedition) =>
        Anzeigetext.Text(
            "{0} mit Darlehen von {1} kaufen? {2} zahlst du " +
            "in {3} Monatsraten zu {4} zurück, ohne Zinsen. " +
            "Die Rate geht am Zahltag vom Gehalt ab. Die " +
            "erste Versicherung ({5}) zahlst du sofort.",
            wagen.Name,
            spedition,
            Privatlkwregeln.Betrag(
                wagen.PreisCents,
                wagen.Ats),
            Raten,
            Euro(Rate(
                Finanzen.Waehrung.InEuro(
                    wagen.PreisCents,
                    wagen.Ats))),
            Privatlkwregeln.Betrag(
                Privatlkwregeln.Beitrag(wagen.Ats),
                wagen.Ats));

    /// <summary>
    /// Der Verwendungszweck der Rate.
    /// </summary>
    public static string Bezugrate(string name) =>
        "Darlehensrate " + name;

    /// <summary>Der Verwendungszweck der Auszahlung des Darlehens.</summary>
    public static string Bezugauszahlung(
        string name,
        string fahrer) =>
        "LKW-Darlehen " + name + ", " + fahrer;

    /// <summary>Der Verwendungszweck der Rückzahlung auf das Konto.</summary>
    public static string Bezugrueckzahlung(
        string name,
        string fahrer) =>
        "Darlehensrate " + name + ", " + fahrer;

    /// <summary>Der Verwendungszweck für die sofortige Restzahlung beim
    /// Austritt.</summary>
    public static string Bezugrestschuld(string name) =>
        "Restschuld Darlehen " + name;

    /// <summary>Der Hinweis am Austrittsdialog, die gewählte Art als
    /// Satz.</summary>
    public static string Austrittshinweis(Darlehensaustritt art) =>
        art == Darlehensaustritt.LkwAnSpedition
            ? Anzeigetext.Text(
                "Wer mit offenem Darlehen geht, gibt den LKW an die " +
                "Spedition ab. Gezahlte Raten gibt es nicht zurück.")
            : art == Darlehensaustritt.RatenWeiter
            ? Anzeigetext.Text(
                "Wer mit offenem Darlehen geht, zahlt die Raten jeden " +
                "Monat vom Privatkonto weiter.")
            : Anzeigetext.Text(
                "Wer mit offenem Darlehen geht, zahlt den Rest sofort vom " +
                "Privatkonto. Reicht das Geld nicht, laufen die Raten " +
                "weiter.");

    /// <summary>Überschrift des Austrittsdialogs.</summary>
    public static string Austrittstitel =>
        "Dein LKW-Darlehen";

    /// <summary>
    /// Der Satz nach dem Austritt. Er sagt, was mit dem LKW und dem Rest
    /// geschah, für jede der drei Arten und abhängig vom Restbetrag.
    /// </summary>
    public static string Austrittsnachricht(
        Darlehensaustritt art,
        string name,
        string spedition,
        long restCents) =>
        art == Darlehensaustritt.LkwAnSpedition
            ? $"Du bist nicht mehr bei {spedition}. Dein {name} ist " +
              "noch nicht abbezahlt und geht deshalb an die " +
              "Spedition zurück."
            : art == Darlehensaustritt.RatenWeiter
            ? $"Du bist nicht mehr bei {spedition}. Für deinen " +
              $"{name} sind noch {Euro(restCents)} offen. Die Rate " +
              "geht jetzt jeden Monat vom Privatkonto ab."
            : restCents > 0
            ? $"Du bist nicht mehr bei {spedition}. Für deinen " +
              $"{name} war nicht genug Geld für die ganze " +
              $"Restschuld da. Noch {Euro(restCents)} offen, die " +
              "Rate geht jeden Monat vom Privatkonto ab."
            : $"Du bist nicht mehr bei {spedition}. Die Restschuld " +
              $"für deinen {name} ist vom Privatkonto bezahlt.";
}
