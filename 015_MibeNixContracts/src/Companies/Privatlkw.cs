namespace MibeNix.Contracts.Companies;

using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Wartung;

/// <summary>Ob der eigene LKW eingeschaltet ist.</summary>
public sealed record Privatlkwschalter(bool Aktiv);

/// <summary>
/// Das eigene Fahrzeug im Profil. Es kostet einen monatlichen Versicherungsbeitrag,
/// die Wartung wird wie auf dem Firmen-LKW gerechnet, nur bezahlt derselbe, der fährt.
/// </summary>
public static class Privatlkwregeln
{
    /// <summary>Der Monatsbeitrag in 100einstel Euro.</summary>
    public const long MonatsbeitragEuroCents = 30_000;

    /// <summary>Was ein Monatsbeitrag im jeweiligen Spiel kostet.</summary>
    public static long Beitrag(bool ats) =>
        Waehrung.Rechne(MonatsbeitragEuroCents, "ETS2", Kuerzel(ats));

    /// <summary>Wie lange eine Versicherung läuft.</summary>
    public static readonly TimeSpan Zeitraum = TimeSpan.FromDays(30);

    /// <summary>Versicherungstage je Abbuchung.</summary>
    public const int Versicherungstage = 30;

    /// <summary>Wieviel Prozent Wert in eine Versicherung fließen.</summary>
    public const decimal AlterBeitragssatz = 0.01m;

    /// <summary>Reifenabnutzung ab der ein neuer Satz zählt.</summary>
    public const float ReifenAbProzent = 30f;

    /// <summary>Bei diesem Schaden zählt ein Service.</summary>
    public const float ServiceAbProzent = 1f;

    /// <summary>Was eine einzelne Versicherung kostet. Ein Prozent vom Wert.</summary>
    public static long AlterBeitrag(long kaufpreisCents) => (long)Math.Round(
        kaufpreisCents * AlterBeitragssatz, MidpointRounding.AwayFromZero);

    /// <summary>Die Tage, die eine einzelne Schlussversicherung hält.</summary>
    public const int AlteVersicherungstage = 7;

    /// <summary>Was im Kasseneintrag steht: der Privat-LKW und sein Fahrer.</summary>
    public static string Kassenzweck(string name, string fahrer) => $"Werkstatt · Privat-LKW {name}, {fahrer}";

    /// <summary>Was der Fahrer bezahlt, damit man weiß, wo das Geld bleibt.</summary>
    public static string Haushinweis => Anzeigetext.Text("Teile und Arbeit zahlst du, das Geld geht in die Speditionskasse");

    /// <summary>Was angezeigt wird, wenn der LKW gesperrt ist.</summary>
    public static string Sperrtext => "Dein eigener LKW ist gesperrt, weil die Versicherung nicht bezahlt ist. Zahle sie im Profil unter Mein LKW.";
    /// <summary>Der Kopf desselben Textes.</summary>
    public static string Sperrtitel => "Dein LKW ist gesperrt";

    /// <summary>Der eine Satz hinter Kopf und Knopf.</summary>
    public static string Sperrnachricht(string name, bool ats) =>
        "Für deinen " + name + " war nicht genug Geld für die Versicherung auf deinem Privatkonto. " +
        "Bis du sie im Profil unter Mein LKW bezahlst, fährst du damit keine Touren.";

    /// <summary>Die Frage vor dem Kauf.</summary>
    public static string Kauffrage(Privatkatalogwagen wagen) => Anzeigetext.Text(
        "{0} für {1} vom Privatkonto kaufen? Dazu kommt jeden Monat {2} Versicherung, der erste Monat sofort.",
        wagen.Name, Betrag(wagen.PreisCents, wagen.Ats), Betrag(Beitrag(wagen.Ats), wagen.Ats));

    /// <summary>Was ein Betrag in der Anzeige heißt, in Euro.</summary>
    public static string Betrag(long cents, bool ats) =>
        $"{(decimal)Waehrung.InEuro(cents, ats) / 100:N0} €";

    /// <summary>Das Kürzel des Spiels.</summary>
    public static string Kuerzel(bool ats) => ats ? "ATS" : "ETS2";

    /// <summary>
    /// Der Ersatzteilbedarf in der Konzernwährung, gerechnet zum Preis einer fremden Werkstatt.
    /// Reifen zählen erst ab <see cref="ReifenAbProzent"/>.
    /// </summary>
    public static long Reparatur(float motor, float getriebe, float kabine, float fahrgestell, float reifen) => Summe(motor, getriebe, kabine, fahrgestell, true,
        reifen >= ReifenAbProzent ? Werkstattauftragsregeln.Preis(Werkstattpostenart.Reifenwechsel, Werkstattauftragsregeln.Anteil(reifen), null, true) : 0);

    /// <summary>
    /// Was der Fahrer auf dem eigenen Werkstatthof ausgibt. Liegt ein Reifensatz schon da,
    /// kostet er nichts, sonst wird er mitbestellt.
    /// </summary>
    public static long Hausreparatur(float motor, float getriebe, float kabine, float fahrgestell, float reifen, bool reifenDa) => Summe(motor, getriebe, kabine, fahrgestell, false,
        reifen >= ReifenAbProzent && !reifenDa ? Werkstattauftragsregeln.Mitbestellpreis(Ersatzteil.Reifenset) : 0);

    /// <summary>
    /// The four services and the tyre price are added up as decimal amounts first, and then
    /// multiplied by 100 and rounded once into cents. Rounding happens only on the total, so
    /// fractions of separate items can add up: 12.344 + 3.003 = 15.347, which becomes 1535 cents,
    /// with midpoints rounded away from zero. The fremdwerkstatt flag goes to every service item.
    /// Reparatur passes true and Hausreparatur passes false. The tyre price is already worked out
    /// by the caller and is added as it is.
    /// </summary>
    private static long Summe(float motor, float getriebe, float kabine, float fahrgestell, bool fremdwerkstatt, decimal reifenpreis) => (long)Math.Round(
        (Service(Werkstattpostenart.Motorservice, motor, fremdwerkstatt) + Service(Werkstattpostenart.Getriebeservice, getriebe, fremdwerkstatt) +
        Service(Werkstattpostenart.Kabinenservice, kabine, fremdwerkstatt) + Service(Werkstattpostenart.Fahrwerkservice, fahrgestell, fremdwerkstatt) + reifenpreis)
        * 100, MidpointRounding.AwayFromZero);

    /// <summary>
    /// A service item counts only from ServiceAbProzent on, and the bound is inclusive: 1.0 is
    /// priced, 0.99 gives 0. Below the bound the item adds nothing at all, not even a base fee. The
    /// percentage reaches the price only through Anteil.
    /// </summary>
    private static decimal Service(Werkstattpostenart art, float prozent, bool fremdwerkstatt) => prozent >= ServiceAbProzent
        ? Werkstattauftragsregeln.Preis(art, Werkstattauftragsregeln.Anteil(prozent), null, fremdwerkstatt) : 0;

    /// <summary>Werkstatt-→-Privat-LKW.</summary>
    public static string Bezugwerkstatt(string name) => "Werkstatt " + name;

    /// <summary>Die Werkstatt mit der Stadt davor.</summary>
    public static string Bezughaus(string name, string stadt) => "Werkstatt " + stadt + ", " + name;

    /// <summary>Ein Kauf mit seinem LKW.</summary>
    public static string Bezugkauf(string name) => "Kauf " + name;

    /// <summary>Ein Verkauf an die Spedition.</summary>
    public static string Bezugverkauf(string name) => "Verkauf " + name;

    /// <summary>Ein Monat Versicherung.</summary>
    public static string Bezugversicherung(string name) => "Versicherung " + name + ", ein Monat";

    /// <summary>Eine Woche Versicherung.</summary>
    public static string AlterBezugversicherung(string name) => "Versicherung " + name + ", eine Woche";
}
