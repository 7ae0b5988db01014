/*
 * Read models and fixed prices for the overlay subscription and the feature stages. Funktionszeile
 * turns a feature's stable and off flags and its last switch into display labels. Overlaypakete
 * maps each package to its label, months and price in cents. Overlaystand works out access,
 * remaining time and a status label from the stored status, dates and flags; its remaining time
 * comes from Overlayaboregeln.Laufzeit, measured against the current UTC time. The request records
 * at the end carry a user's choice together with the text version they were shown.
 */
namespace MibeNix.Contracts.Companies;

public sealed class Funktionszeile
{
    public string Schluessel { get; init; } = "";
    public string Name { get; init; } = "";
    public string Beschreibung { get; init; } = "";
    public bool IstStable { get; init; }
    public bool IstAus { get; init; }
    public string? UmgeschaltetVon { get; init; }
    public DateTime? UmgeschaltetAm { get; init; }

    /// <summary>
    /// Off takes precedence, so a feature that is off reads "Aus" even when IstStable is set.
    /// </summary>
    public string Statusname => IstAus ? "Aus" : (IstStable ? "Stable" : "Beta");
    public string Abschaltlabel => IstAus ? "Einschalten" : "Abschalten";
    public string Umschaltlabel => IstStable ? "Auf Beta zurücksetzen" : "Auf Stable setzen";

    /// <summary>
    /// UmgeschaltetAm is treated as UTC and shown in local time, and the "von" part is added only
    /// when a name is present.
    /// </summary>
    public string Umschaltzeile => UmgeschaltetAm is { } wann
        ? $"zuletzt umgeschaltet am {DateTime.SpecifyKind(wann, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}"
            + (!string.IsNullOrEmpty(UmgeschaltetVon) ? $" von {UmgeschaltetVon}" : "")
        : "noch nie umgeschaltet";

    /// <summary>
    /// This describes the effect of the switch, not the current state: a stable feature would
    /// become visible only to Open Beta users.
    /// </summary>
    public string Folgetext => IstStable ? "Danach sehen nur noch Open-Beta-Nutzer diese Funktion." : "Danach sehen alle Nutzer diese Funktion.";
    public Funktionsstufe? PlanZiel { get; init; }
    public DateTime? PlanAm { get; init; }
    public string? PlanVon { get; init; }
    public Funktionsstufe Stufe => Funktionsregeln.Stufe(IstStable, IstAus);
}

public static class Overlaypakete
{
    /// <summary>Text, Monate und Cent einer Paketstufe.</summary>
    public static (string Text, int Monate, int Cent) Info(OverlayPaket paket) => paket switch
    {
        OverlayPaket.SechsMonate => (Anzeigetext.Text("6 Monate"), 6, 1149),
        OverlayPaket.ZwoelfMonate => (Anzeigetext.Text("12 Monate"), 12, 1999),
        _ => (Anzeigetext.Text("1 Monat"), 1, 199),
    };

    /// <summary>Knopftext für die Paketstufe, z.B. „6 Monate, 11.49 €".</summary>
    public static string Knopftext(OverlayPaket paket)
    {
        var (text, _, cent) = Info(paket);
        // For example, 1149 cents becomes 11.49m and then "11.49", or "11,49" under a German
        // current culture, because no format provider is given.
        var euro = (cent / 100m).ToString("F2");
        return Anzeigetext.Text("{0}, {1} €", text, euro);
    }
}

/// <summary>Der Stand des Abonnements eines Overlay-Accounts.</summary>
public sealed record Overlaystand(
    int Status,
    DateTime? ProbeBisAm,
    DateTime? GueltigBisAm,
    bool DarfProbezeitStarten,
    bool IstBefreit,
    bool RechnungsdatenVorhanden,
    bool IstStable = false,
    bool HatJahresabo = false,
    bool LivekarteGeschenkt = false)
{
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so an annual subscription counts only while Status is
    /// Aktiv, while exempt or gifted accounts always qualify.
    /// </summary>
    public bool LivekarteFrei => IstBefreit || LivekarteGeschenkt || HatJahresabo && Status == (int)OverlayAboStatus.Aktiv;
    public bool IstAktiv => Status is (int)OverlayAboStatus.Probezeit or (int)OverlayAboStatus.Aktiv || IstBefreit;
    /// <summary>
    /// Exempt accounts have no end date, so their Laufzeittext is empty and ZeigeLaufzeit is false.
    /// </summary>
    public DateTime? LaeuftBis => IstBefreit ? null : (OverlayAboStatus)Status switch
    {
        OverlayAboStatus.Probezeit => ProbeBisAm,
        OverlayAboStatus.Aktiv => GueltigBisAm,
        _ => null,
    };

    /// <summary>
    /// This is recomputed on every read using DateTime.UtcNow. For example, a trial ending in 3
    /// days gives "Läuft noch 3 Tage, …".
    /// </summary>
    public string Laufzeittext => Overlayaboregeln.Laufzeit(LaeuftBis, DateTime.UtcNow);
    public bool ZeigeLaufzeit => Laufzeittext.Length > 0;

    /// <summary>
    /// Ohne and any unknown status fall through to "Nicht freigeschaltet".
    /// </summary>
    public string Statusname => IstBefreit ? Anzeigetext.Text("Kostenlos freigeschaltet") : Status switch
    {
        (int)OverlayAboStatus.Probezeit => Anzeigetext.Text("Probezeit"),
        (int)OverlayAboStatus.WartetAufEinloesung => Anzeigetext.Text("Bezahlt, wartet auf Produktschlüssel"),
        (int)OverlayAboStatus.Aktiv => Anzeigetext.Text("Aktiv"),
        (int)OverlayAboStatus.Abgelaufen => Anzeigetext.Text("Abgelaufen"),
        _ => Anzeigetext.Text("Nicht freigeschaltet"),
    };
}

public sealed record Overlayzustimmungwunsch(
    OverlayZustimmungsart Art,
    string Textversion,
    bool ErklaerungGeoeffnet);

public sealed record Overlayprobezeitwunsch(
    string Textversion,
    bool ErklaerungGeoeffnet);

public sealed record Overlaykaufwunsch(
    OverlayPaket Paket,
    string Textversion,
    bool ErklaerungGeoeffnet);

public sealed record Overlayschluesselwunsch(
    string Schluessel,
    string Textversion);
