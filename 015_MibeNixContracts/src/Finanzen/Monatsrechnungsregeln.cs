namespace MibeNix.Contracts.Finanzen;

using System.Globalization;

/// <summary>
/// Am Monatsanfang zu Lasten des Speditionskontos eingebucht: Fahrzeugsteuer nach Leistung und
/// Aufliegerzahl, Betriebskosten nach den Kilometern der Flotte, Kontoführung
/// nach dem Stand des Speditionskontos. Reicht der Stand nicht, wird der Rest auf
/// drei Monatsraten mit 5 % Aufschlag gestreckt; solange die nicht bezahlt sind,
/// stehen Käufe und Ausbau still.
/// </summary>
public static class Monatsrechnungsregeln
{
    public static readonly DateTime Stichtag = new DateTime(2026, 11, 13, 0, 0, 0, DateTimeKind.Utc);

    private static readonly (long Ab, long Cents)[] Kontostufen =
    {
        (100_000_000, 0),
        (1_000_000_000, 500_000),
        (2_500_000_000, 2_500_000),
        (long.MaxValue, 10_000_000),
    };

    public const string Art = "Monatsrechnung";

    public const string ArtRate = "Monatsrechnungsrate";

    /// <summary>Vorgabe, wenn keine PS hinterlegt sind.</summary>
    public const int StandardPs = 600;

    /// <summary>10 € je PS.</summary>
    public const long CentsJePs = 1000;

    /// <summary>2.000 € je Auflieger.</summary>
    public const long CentsJeAuflieger = 200_000;

    /// <summary>10 € je Kilometer.</summary>
    public const long CentsJeKm = 1000;

    public const long Kontoschwelle = 10_000_000;

    public const string Sperrtext = "Solange Raten offen sind, kann die Spedition keine Fahrzeuge oder Niederlassungen kaufen und nichts ausbauen.";

    public static bool IstAts(string? spiel) => Waehrung.Normalisiere(spiel) == "ATS";

    private static long Teiler(string? spiel) => IstAts(spiel) ? 10 : 1;

    public static decimal Anteil(DateTime monat)
    {
        var anfang = Steuerregeln.Monatsanfang(monat);
        var ende = anfang.AddMonths(1);
        // Months ending on or before the cutoff cost nothing; a month containing it is charged for
        // the remaining days.
        if (ende <= Stichtag)
        {
            return decimal.Zero;
        }
        if (anfang >= Stichtag)
        {
            return decimal.One;
        }
        // Example: November with the cutoff at the 13th gives 18 / 30 = 0.6.
        return Math.Round((decimal)(ende - Stichtag).TotalDays / (decimal)(ende - anfang).TotalDays, 4);
    }

    /// <summary>Von hier zählen die Kilometer, frühestens ab dem Stichtag.</summary>
    public static DateTime KilometerAb(DateTime monat)
    {
        var anfang = Steuerregeln.Monatsanfang(monat);
        // Kilometers before the cutoff never count, even within the cutoff month.
        return anfang < Stichtag ? Stichtag : anfang;
    }

    public static long KontofuehrungCents(long standCents, string? spiel)
    {
        var teiler = Teiler(spiel);
        foreach (var (ab, cents) in Kontostufen)
        {
            // The long.MaxValue row is never divided, so it keeps catching every balance above the
            // last threshold.
            if (standCents <= (ab == long.MaxValue ? ab : ab / teiler))
            {
                // Example: 500,000,000 cents in euros costs 5,000 €; in ATS the threshold and fee
                // both shrink by ten.
                return cents / teiler;
            }
        }
        // Reached only if no row matches; the last row matches every value.
        return 0;
    }

    /// <summary>Fahrzeugsteuer nach PS-Summe und Aufliegerzahl.</summary>
    public static long FahrzeugsteuerCents(int psSumme, int auflieger, string? spiel) => (Math.Max(0, psSumme) * CentsJePs + Math.Max(0, auflieger) * CentsJeAuflieger) / Teiler(spiel);

    /// <summary>
    /// Betriebskosten nach den Kilometern.
    /// </summary>
    public static long BetriebskostenCents(double km, string? spiel) => (long)Math.Round(Math.Max(0, km) * CentsJeKm / Teiler(spiel), MidpointRounding.AwayFromZero);

    public static string Zahltext(long zahl)
    {
        var text = Steuerregeln.Betragstext(zahl * 100, false);
        // Strips the two trailing characters of the money text, leaving the whole number for PS
        // and km.
        return text[..(text.Length - 2)];
    }

    /// <summary>
    /// Missing, zero or negative PS fall back to 600.
    /// </summary>
    public static int Ps(int? hinterlegt) => hinterlegt is > 0 ? hinterlegt.Value : StandardPs;

    public static Monatsrechnungsbetrag Rechne(DateTime monat, int psSumme, int auflieger, double km, long standCents, string? spiel)
    {
        var anteil = Anteil(monat);
        // Vehicle tax and account fee are prorated; operating costs are not, because kilometers
        // are already counted only from the cutoff.
        long Teil(long cents) => (long)Math.Round(cents * anteil, MidpointRounding.AwayFromZero);
        return new Monatsrechnungsbetrag(
            Anteil: anteil,
            FahrzeugsteuerCents: Teil(FahrzeugsteuerCents(psSumme, auflieger, spiel)),
            // Vorm Stichtag keine Kilometer.
            BetriebskostenCents: anteil > decimal.Zero ? BetriebskostenCents(km, spiel) : 0,
            KontofuehrungCents: Teil(KontofuehrungCents(standCents, spiel)));
    }

    /// <summary>
    /// Die Summe geht vom Speditionskonto runter, der Rest wird gestreckt.
    /// </summary>
    public static string Rechnungstext(string? spiel, int lkw, int psSumme, int auflieger, double km, Monatsrechnungsbetrag betrag, long ausKasseCents, long inRatenCents)
    {
        var ats = IstAts(spiel);
        var geld = (long cents) => Steuerregeln.Betragstext(cents, ats);
        var vertrag = $"""
            Fahrzeugsteuer für {lkw} Lkw mit zusammen {Zahltext(psSumme)} PS und {auflieger} Auflieger: {geld(betrag.FahrzeugsteuerCents)}.
            Betriebskosten für {Zahltext((long)Math.Round(km))} km: {geld(betrag.BetriebskostenCents)}.
            Kontoführung: {geld(betrag.KontofuehrungCents)}.

            """;
        // The proration line appears only for the partial cutoff month.
        if (betrag.Anteil is > decimal.Zero and < decimal.One)
        {
            vertrag += "Fahrzeugsteuer und Kontoführung zählen anteilig ab dem " + Stichtag.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) + ".\n";
        }
        vertrag += $"Zusammen: {geld(betrag.GesamtCents)}, vom Speditionskonto abgebucht: {geld(ausKasseCents)}.";
        if (inRatenCents > 0)
        {
            // inRatenCents is shown as passed in; the 5 % surcharge is not computed here.
            vertrag += $"\nDer Rest kommt in 3 Monatsraten mit 5 % Aufschlag: {geld(inRatenCents)}. {Sperrtext}";
        }
        return vertrag;
    }
}
