namespace MibeNix.Contracts.Companies;

/// <summary>
/// Brutto hin, Netto zurück – so wie der Chef es errechnet.
/// Steuerklasse I, ohne Kirchensteuer, ohne Freibetrag.
/// Die beiden Meisterentscheidungen:
/// geeignet ist der Maßstab des Chefs, alle Daten aus seinem Sim-Speicher;
/// der Brutto-Stempel von 2.400 steht – das Netto wandert mit.
/// </summary>
public static class Lohnrechner
{
    /// <summary>An so vielen Tagen wird je Auszahlung abgerechnet.</summary>
    public const int TageJeAuszahlung = 5;

    /// <summary>Das Mindestbrutto ist der vertragliche Stempel, an der Steuer vorbei; damit hält der Sitz im Rat den Kahlschlag klein.</summary>
    public static decimal Mindestbrutto(bool reform) => reform ? MindestlohnNetto : Mindestlohn;

    /// <summary>Das Netto, das wirklich unter dem Strich bleibt.</summary>
    public static decimal Netto(decimal monatsbrutto)
    {
        // A zero or negative gross yields 0, never a negative net.
        if (monatsbrutto <= 0) return 0m;
        var sozial = Runde(monatsbrutto * Sozialabgaben);
        // Yearly taxable income is the monthly gross minus social charges and both flat
        // allowances, times twelve, floored at zero. For example, 2400 gives (2400 − 508.80 −
        // 102.50 − 3.00) × 12 = 21428.40.
        var jahr = Math.Max(0m, monatsbrutto - sozial - WerbungskostenMonat - SonderausgabenMonat) * 12m;
        return Runde(monatsbrutto - sozial - LohnsteuerJeMonat(jahr));
    }

    /// <summary>Was unter dem Strich je Auszahlung bleibt.</summary>
    public static decimal NettoJeAuszahlung(decimal monatsbrutto) =>
        Runde(Netto(monatsbrutto) * TageJeAuszahlung / TageJeMonat);

    /// <summary>Das Brutto, das je Auszahlung im Stempel steht.</summary>
    public static decimal BruttoJeAuszahlung(decimal monatsbrutto) =>
        monatsbrutto <= 0 ? 0m : Runde(monatsbrutto * TageJeAuszahlung / TageJeMonat);

    /// <summary>Der Stempel, der schwerer wiegt als ein Chef-Wort.</summary>
    public static decimal Pruefe(decimal monatsbrutto) =>
        monatsbrutto < Mindestlohn ? Mindestlohn : Runde(monatsbrutto);

    /// <summary>Das Netto, das der Mindeststempel unter dem Strich bringen muss.</summary>
    public const decimal MindestNetto = 2400m;

    /// <summary>Der Stempel, der zum Mindestnetto führt.</summary>
    public static readonly decimal MindestlohnNetto = BruttoFuerNetto(MindestNetto);

    /// <summary>
    /// Der kleinste Stempel, bei dem mindestens das gewünschte Netto herauskommt: vom Netto rückwärts.
    /// </summary>
    public static decimal BruttoFuerNetto(decimal netto)
    {
        if (netto <= 0) return 0m;
        // The search assumes three times the target net is always enough gross to reach it. The
        // lower bound starts at the net itself.
        decimal lauf = netto, gelandet = netto * 3m;
        // Bisection stops once the bracket is one cent wide: a midpoint rounded to cents cannot narrow it further.
        while (gelandet - lauf > 0.01m)
        {
            var mitte = Math.Round((lauf + gelandet) / 2m, 2);
            if (Netto(mitte) >= netto) gelandet = mitte;
            else lauf = mitte;
        }
        // This rounds up to a whole unit, then steps down while one unit less still reaches the
        // target. The result is the smallest whole gross that works.
        var brutto = Math.Ceiling(gelandet);
        while (Netto(brutto - 1m) >= netto) brutto -= 1m;
        return brutto;
    }

    /// <summary>Was je Auszahlung beim Mindestlohn überwiesen wird.</summary>
    public static decimal MindestlohnJeAuszahlung => BruttoJeAuszahlung(Mindestlohn);

    /// <summary>
    /// Pruefe raises any lower gross to this floor.
    /// </summary>
    public const decimal Mindestlohn = 2400m;

    /// <summary>Der ganze Zettel für einen Monatsbrutto.</summary>
    public static Lohnzettel Rechne(decimal monatsbrutto)
    {
        // A non-positive gross gives an empty slip with all amounts zero.
        if (monatsbrutto <= 0) return new Lohnzettel(0m, Array.Empty<Abzug>(), 0m, 0m, 0m);
        var sozial = Runde(monatsbrutto * Sozialabgaben);
        var steuer = LohnsteuerJeMonat(Math.Max(0m, monatsbrutto - sozial - WerbungskostenMonat - SonderausgabenMonat) * 12m);
        var rente = Runde(monatsbrutto * SatzRente);
        var kranken = Runde(monatsbrutto * SatzKranken);
        var pflege = Runde(monatsbrutto * SatzPflege);
        // Unemployment insurance takes whatever is left of the rounded social total. This keeps
        // the four items summing exactly to it. At 2400: 508.80 − 223.20 − 205.20 − 49.20 = 31.20.
        var arbeitslos = Runde(sozial - rente - kranken - pflege);
        var zettel = new List<Abzug>(5)
        {
            new(Anzeigetext.Text("Lohnsteuer"), 0m, steuer, Anzeigetext.Text("Einkommensteuer nach dem Grundtarif")),
            new(Anzeigetext.Text("Rentenversicherung"), SatzRente, rente, Anzeigetext.Text("Deine spätere Rente")),
            new(Anzeigetext.Text("Krankenversicherung"), SatzKranken, kranken, Anzeigetext.Text("Arzt, Klinik und Medikamente")),
            new(Anzeigetext.Text("Pflegeversicherung"), SatzPflege, pflege, Anzeigetext.Text("Pflege im Alter oder nach Unfall")),
            new(Anzeigetext.Text("Arbeitslosenversicherung"), SatzArbeitslos, arbeitslos, Anzeigetext.Text("Absicherung ohne Anstellung")),
        };
        // The net is computed the same way as in Netto, so both agree to the cent.
        return new Lohnzettel(Runde(monatsbrutto), zettel, Runde(monatsbrutto - sozial - steuer),
            BruttoJeAuszahlung(monatsbrutto), NettoJeAuszahlung(monatsbrutto));
    }

    /// <summary>
    /// Schlüsselt die Differenz von Brutto und Netto in ihre Abzüge auf,
    /// anteilig nach dem Zettel, auf den Pfennig genau;
    /// der letzte Posten nimmt den Rest.
    /// </summary>
    public static IReadOnlyList<Abzug> Aufschluesseln(decimal brutto, decimal netto)
    {
        var abzug = Runde(brutto - netto);
        if (brutto <= 0m || abzug <= 0m) return Array.Empty<Abzug>();
        // The given gross is per payout, so it is scaled back to a monthly gross. That monthly
        // slip supplies the proportions.
        var vorlage = Rechne(AusAuszahlung(brutto)).Abzuege;
        var summe = vorlage.Sum(a => a.Betrag);
        // With no deductions on the template, there are no proportions to split by.
        if (summe <= 0m) return Array.Empty<Abzug>();
        var zettel = new List<Abzug>(vorlage.Count);
        decimal bisher = 0m;
        for (var i = 0; i < vorlage.Count; i++)
        {
            // Every item but the last is rounded on its own share. The last item takes the
            // remainder, so the items always add up exactly to the rounded difference.
            var betrag = i == vorlage.Count - 1 ? Runde(abzug - bisher) : Runde(abzug * vorlage[i].Betrag / summe);
            bisher += betrag;
            zettel.Add(vorlage[i] with { Betrag = betrag });
        }
        return zettel;
    }

    /// <summary>Wie viel im Stempel stehen muss, damit der Chef gerade diese Auszahlung sieht.</summary>
    public static decimal AusAuszahlung(decimal bruttoJeAuszahlung) =>
        bruttoJeAuszahlung <= 0 ? Mindestlohn : Runde(bruttoJeAuszahlung * TageJeMonat / TageJeAuszahlung);

    // Die Maßstäbe des Chef-Speichers: Satz, Werbungskosten,
    // Kürzung, Grundfreibetrag und die Stufen der Grundtarif-Formel.
    const decimal Sozialabgaben = 0.2120m;
    const decimal WerbungskostenMonat = 102.50m;
    const decimal SonderausgabenMonat = 3.00m;
    const decimal Grundfreibetrag = 12096m;
    const decimal TageJeMonat = 30m;

    public const decimal TageJeMonatGanz = 30m;

    /// <summary>Die Sozialabgaben einzeln – den Rest des Sozialtopfs nimmt die Arbeitslosenversicherung.</summary>
    public const decimal SatzRente = 0.0930m;
    public const decimal SatzKranken = 0.0855m;
    public const decimal SatzPflege = 0.0205m;
    public const decimal SatzArbeitslos = 0.0130m;

    static decimal LohnsteuerJeMonat(decimal jahreseinkommen)
    {
        decimal jahr;
        if (jahreseinkommen <= Grundfreibetrag) jahr = 0m;
        else if (jahreseinkommen <= 17430m)
        {
            var y = (jahreseinkommen - Grundfreibetrag) / 10000m;
            jahr = Math.Round((979.18m * y + 1400m) * y, 0);
        }
        else if (jahreseinkommen <= 68430m)
        {
            var z = (jahreseinkommen - 17430m) / 10000m;
            jahr = Math.Round((228.74m * z + 2397m) * z + 1025.38m, 0);
        }
        else if (jahreseinkommen <= 277826m) jahr = Math.Round(jahreseinkommen * 0.42m - 10602.13m, 0);
        else jahr = Math.Round(jahreseinkommen * 0.45m - 18936.88m, 0);
        // Yearly tax is rounded to whole units inside each bracket, then divided into monthly
        // cents.
        return Runde(jahr / 12m);
    }

    /// <summary>
    /// Midpoints round away from zero, so 0.125 becomes 0.13 rather than the banker's 0.12.
    /// </summary>
    static decimal Runde(decimal wert) => Math.Round(wert, 2, MidpointRounding.AwayFromZero);
}
