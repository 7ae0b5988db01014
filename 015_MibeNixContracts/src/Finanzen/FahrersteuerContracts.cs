namespace MibeNix.Contracts.Finanzen;

using MibeNix.Contracts;

/// <summary>
/// Der Steuerbescheid eines Quartals: was angegeben wurde, was davon stimmt, was
/// anerkannt wurde, die Erstattung und eine eventuelle Strafe.
/// </summary>
public sealed record Fahrersteuerbescheid(
    int Quartal,
    long AngegebenCents,
    long EchtCents,
    long AnerkanntCents,
    long BruttoCents,
    long LohnsteuerCents,
    long ErstattungCents,
    long StrafeCents,
    DateTime Am)
{
    public string Titel => Anzeigetext.Text("Steuerbescheid {0}", Fahrersteuerregeln.Quartalsname(Quartal));

    /// <summary>Was auf dem Konto landet: die Erstattung abzüglich der Strafe.</summary>
    public long AuszahlungCents => ErstattungCents - StrafeCents;

    /// <summary>
    /// A refund smaller than the fine makes AuszahlungCents negative.
    /// </summary>
    public bool HatStrafe => StrafeCents > 0;

    public string Zeile =>
        Anzeigetext.Text("Angegeben {0}, in den Buchungen {1}, anerkannt {2}. Lohnsteuer {3}, zurück {4}.",
            Fahrersteuerregeln.Euro(AngegebenCents), Fahrersteuerregeln.Euro(EchtCents),
            Fahrersteuerregeln.Euro(AnerkanntCents), Fahrersteuerregeln.Euro(LohnsteuerCents),
            Fahrersteuerregeln.Euro(ErstattungCents));

    public string Strafzeile => Anzeigetext.Text("Zu viel angegeben: {0} Strafe ({1:P0} vom Unterschied).",
        Fahrersteuerregeln.Euro(StrafeCents), Fahrersteuerregeln.Strafsatz);
}

/// <summary>
/// Alle Anzeigen der Steuererklärung an einer Stelle.
/// </summary>
public sealed record Fahrersteuerstand(
    int? OffenesQuartal,
    bool Abgegeben,
    Fahrersteuerposten Gebucht,
    IReadOnlyList<Fahrersteuerbescheid> Bescheide)
{
    /// <summary>
    /// Submitting needs an open quarter that has not yet been submitted.
    /// </summary>
    public bool KannAbgeben => OffenesQuartal is not null && !Abgegeben;

    public string Kopf => OffenesQuartal is not int q
        ? Anzeigetext.Text("Die erste Erklärung gibt es ab Januar 2027 für Oktober bis Dezember 2026.")
        : Abgegeben
            ? Anzeigetext.Text("Die Erklärung für {0} ist abgegeben.",
                Fahrersteuerregeln.Quartalsname(q))
            : Anzeigetext.Text("Erklärung für {0}: trag deine Ausgaben ein.",
                Fahrersteuerregeln.Quartalsname(q));
}

/// <summary>
/// Die Regeln der Fahrersteuer: Quartale, Abschreibung, Anerkennung, Strafe und Erstattung.
/// </summary>
public static class Fahrersteuerregeln
{
    /// <summary>1. Oktober 2026: das erste Quartal, für das eine Erklärung abgegeben wird.</summary>
    public static readonly int ErstesQuartal = Quartal(new DateOnly(2026, 10, 1));
    /// <summary>
    /// Used only in the doc comment; Abschreibung divides by Quartale.
    /// </summary>
    public const int Abschreibungsjahre = 3;
    /// <summary>
    /// Must equal Abschreibungsjahre * 4 for the depreciation to span the stated years.
    /// </summary>
    public const int Quartale = 12;
    public const decimal Strafsatz = 0.20m;
    public const decimal Toleranz = 0.05m;
    public const string Absender = "Finanzamt";

    /// <summary>Das Quartal eines Tages.</summary>
    public static int Quartal(DateOnly tag) => tag.Year * 4 + (tag.Month - 1) / 3;

    /// <summary>
    /// Reverses Quartal: quartal / 4 is the year and quartal % 4 the zero-based quarter. Example:
    /// 8106 is 2026, quarter 2, so it starts on 1 October.
    /// </summary>
    public static DateOnly Anfang(int quartal) =>
        new(quartal / 4, quartal % 4 * 3 + 1, 1);

    /// <summary>
    /// The end is exclusive: the first day of the following quarter.
    /// </summary>
    public static DateOnly Ende(int quartal) => Anfang(quartal).AddMonths(3);

    /// <summary>
    /// Das Quartal, für das am Tag <paramref name="heute"/> die Erklärung offen
    /// ist: das vorige, ab dem Anfang 2027.
    /// </summary>
    public static int? Offen(DateOnly heute)
    {
        // The open quarter is always the one before today's, so on 15 January 2027 it is October
        // to December 2026.
        int letztes = Quartal(heute) - 1;
        return letztes < ErstesQuartal ? null : letztes;
    }

    /// <summary>Der Name eines Quartals auf dem Steuerbescheid.</summary>
    public static string Quartalsname(int quartal) =>
        Anzeigetext.Text("{0}. Quartal {1}", quartal % 4 + 1, quartal / 4);

    /// <summary>
    /// Die vierteljährliche Abschreibung eines Fahrzeugs in Cent: der Kaufpreis
    /// geteilt durch die Quartale der Abschreibungsjahre.
    /// </summary>
    public static long Abschreibung(long kaufpreisEuroCents) =>
        kaufpreisEuroCents <= 0 ? 0 : kaufpreisEuroCents / Quartale;

    /// <summary>
    /// Was vom Angegebenen anerkannt wird: je Posten der kleinere aus Angabe und
    /// Buchung.
    /// </summary>
    public static long Anerkannt(Fahrersteuerposten angegeben, Fahrersteuerposten echt) =>
        Math.Min(angegeben.FuehrerscheinCents, echt.FuehrerscheinCents)
        + Math.Min(angegeben.LkwCents, echt.LkwCents)
        + Math.Min(angegeben.VersicherungCents, echt.VersicherungCents)
        + Math.Min(angegeben.WerkstattCents, echt.WerkstattCents)
        + Math.Min(angegeben.SpritCents, echt.SpritCents);

    /// <summary>
    /// Die Strafe in Cent: 20 Prozent vom Unterschied, wenn mehr als fünf Prozent
    /// zu viel angegeben wurde.
    /// </summary>
    public static long Strafe(long angegebenCents, long echtCents)
    {
        // Tolerance is 5 % of the booked amount, rounded half away from zero. Example: echt 10 000
        // gives a limit of 10 500, so 10 500 stays free and 10 501 is fined.
        long toleranz = echtCents + (long)Math.Round(echtCents * Toleranz, MidpointRounding.AwayFromZero);
        if (angegebenCents <= toleranz) return 0;
        // Once over the tolerance, the fine is on the whole difference, not only the part above 5
        // %. Example: 10 600 against 10 000 fines 20 % of 600, which is 120.
        return (long)Math.Round((angegebenCents - echtCents) * Strafsatz, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Die Erstattung in Cent: der Anteil der Lohnsteuer, den die anerkannten
    /// Ausgaben am Bruttolohn haben, höchstens die Lohnsteuer selbst.
    /// </summary>
    public static long Erstattung(long lohnsteuerCents, long bruttoCents, long anerkanntCents)
    {
        // Zero or negative inputs give no refund, and a zero gross wage never reaches the
        // division.
        if (lohnsteuerCents <= 0 || bruttoCents <= 0 || anerkanntCents <= 0) return 0;
        // The product is taken in decimal so that large wage tax times large expenses cannot
        // overflow long before the division.
        long anteil = (long)Math.Round(
            (decimal)lohnsteuerCents * anerkanntCents / bruttoCents, MidpointRounding.AwayFromZero);
        // The refund is capped at the wage tax paid, for when accepted expenses exceed the gross
        // wage.
        return Math.Min(lohnsteuerCents, anteil);
    }

    /// <summary>Euro in Cent, kaufmännisch gerundet.</summary>
    public static long Cents(decimal euro) =>
        euro <= 0 ? 0 : (long)Math.Round(Math.Min(euro, 100_000_000m) * 100, MidpointRounding.AwayFromZero);

    /// <summary>Cent in Euro, mit zwei Stellen.</summary>
    public static string Euro(long cents) => $"{cents / 100m:N2} €";

    /// <summary>Der Zweck der Steuererstattung auf dem Kontoauszug.</summary>
    public static string Bezug(int quartal) => "Steuererstattung " + Quartalsname(quartal);

    /// <summary>Der Zweck der Steuerstrafe auf dem Kontoauszug.</summary>
    public static string Bezugstrafe(int quartal) => "Steuerstrafe " + Quartalsname(quartal);
}
