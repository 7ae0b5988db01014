/*
 * Computes the monthly living costs for rent, food and phone that are charged against a private
 * balance. The balance picks a tier. Without a Lebensumstand the tier comes from the three-row
 * Stufen table. With one it comes from the six-row NeueStufen table, and rent is further limited
 * by net pay and fixed costs. Dollar balances use the euro thresholds and amounts divided by
 * Dollarteiler. Abbuchung caps the posted sum at the balance, floored at zero.
 */
namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Wohnung, Essen, Handy. Die Stufe richtet sich nach dem Guthaben, in Dollar statt
/// Euro dasselbe Bild. Abgebucht wird nie mehr, als auf dem Konto liegt.
/// </summary>
public static class Lebenskostenregeln
{
    public static readonly DateTime Beginn = new DateTime(2026, 12, 1);

    public const long MittelAbCents = 10_000_000;

    public const long HochAbCents = 100_000_000;

    /// <summary>
    /// Each row's columns are rent, food and phone in cents, matched by index to Namen; Stufe picks
    /// the row.
    /// </summary>
    private static readonly long[][] Stufen =
    {
        new long[] { 120_000, 60_000, 40_00 },                  // unter 100.000 €
        new long[] { 400_000, 100_000, 80_00 },                  // ab 100.000 €
        new long[] { 2_500_000, 300_000, 150_00 },               // ab 1.000.000 €
    };

    /// <summary>
    /// Dollarbetrag ist ein Zehntel des Euro-Betrags.
    /// </summary>
    public const int Dollarteiler = 10;

    /// <summary>
    /// Must stay sorted by Ab ascending, because NeueStufe keeps the last row whose threshold the
    /// balance reaches.
    /// </summary>
    private static readonly (long Ab, long Wohnung, long Essen, long Handy)[] NeueStufen =
    {
        (0, 45_000, 25_000, 15_00),                             // bis 1.000 €
        (100_000, 50_000, 40_000, 25_00),                       // 1.000 € bis 3.000 €
        (300_000, 80_000, 40_000, 25_00),                       // 3.000 € bis 10.000 €
        (1_000_000, 120_000, 60_000, 40_00),                    // 10.000 € bis 100.000 €
        (10_000_000, 400_000, 100_000, 80_00),                   // 100.000 € bis 1.000.000 €
        (100_000_000, 2_500_000, 300_000, 150_00),              // ab 1.000.000 €
    };

    /// <summary>30 % vom Netto.</summary>
    public const decimal Wohnanteil = 0.30m;

    public const long DeckelBisCents = 10_000_000;

    public const long MindestWohnungCents = 450_00;

    /// <summary>
    /// Rebuilt on every access, in the same order as the Stufen columns and the tuple fields.
    /// </summary>
    private static string[] Namen => new[] { Anzeigetext.Text("Wohnung"), Anzeigetext.Text("Essen"), Anzeigetext.Text("Handy") };

    public static bool Laeuft(DateTime monat) => monat >= Beginn;

    /// <summary>Die Stufe nach dem Kontostand.</summary>
    public static int Stufe(long guthabenCents, bool ats)
    {
        var teiler = ats ? Dollarteiler : 1;
        // For dollars the thresholds shrink by the divisor: a dollar balance of 1,000,000 cents
        // misses 100,000,000 / 10 but reaches 10,000,000 / 10, so tier 1.
        return guthabenCents >= HochAbCents / teiler ? 2 : guthabenCents >= MittelAbCents / teiler ? 1 : 0;
    }

    public static int NeueStufe(long guthabenCents, bool ats)
    {
        var teiler = ats ? Dollarteiler : 1;
        // Starts at 0, so a negative balance, which reaches no threshold, still gets the lowest
        // row.
        var stufe = 0;
        for (var i = 0; i < NeueStufen.Length; i++)
        {
            if (guthabenCents >= NeueStufen[i].Ab / teiler)
            {
                stufe = i;
            }
        }
        return stufe;
    }

    public static long Wohnung(long guthabenEuroCents, Lebensumstand umstand)
    {
        // Always uses euro thresholds; dollar callers pass their balance scaled up by Dollarteiler
        // first.
        var stufe = NeueStufen[NeueStufe(guthabenEuroCents, false)];
        // From DeckelBisCents on, or without positive net pay, only the tier rent counts, raised
        // to the minimum if needed.
        if (guthabenEuroCents >= DeckelBisCents || umstand.NettoCents <= 0)
        {
            return Math.Max(MindestWohnungCents, stufe.Wohnung);
        }
        var anteil = (long)Math.Round(umstand.NettoCents * Wohnanteil, MidpointRounding.AwayFromZero);
        // Negative fixed costs count as zero, so they cannot raise what is left; rest can go
        // negative, which the minimum below then overrides.
        var rest = umstand.NettoCents - stufe.Essen - stufe.Handy - Math.Max(0, umstand.FixkostenCents);
        // Example: net 200,000, balance 50,000 (row 0: rent 45,000, food 25,000, phone 1,500),
        // fixed 150,000 gives anteil 60,000 and rest 23,500; the smallest is 23,500, and the floor
        // lifts it to 45,000.
        return Math.Max(MindestWohnungCents, Math.Min(stufe.Wohnung, Math.Min(anteil, rest)));
    }

    public static IReadOnlyList<Lebenskostenposten> Posten(long guthabenCents, bool ats, Lebensumstand? umstand)
    {
        if (umstand is null)
        {
            return Posten(guthabenCents, ats);
        }
        var teiler = ats ? Dollarteiler : 1;
        var stufe = NeueStufen[NeueStufe(guthabenCents, ats)];
        // The dollar balance is scaled to euro for Wohnung, and the result is divided back with
        // integer division, which truncates.
        var wohnung = (ats ? Wohnung(guthabenCents * teiler, umstand) : Wohnung(guthabenCents, umstand)) / teiler;
        return new[]
        {
            new Lebenskostenposten(ats ? $"{Namen[0]} ATS" : Namen[0], wohnung, ats),
            new Lebenskostenposten(ats ? $"{Namen[1]} ATS" : Namen[1], stufe.Essen / teiler, ats),
            new Lebenskostenposten(ats ? $"{Namen[2]} ATS" : Namen[2], stufe.Handy / teiler, ats),
        };
    }

    public static long Summe(long guthabenCents, bool ats, Lebensumstand? umstand) => Posten(guthabenCents, ats, umstand).Sum(posten => posten.Cents);

    /// <summary>
    /// Nie mehr, als drauf liegt, nie eine negative Buchung gegen das Guthaben.
    /// </summary>
    public static long Abbuchung(long guthabenCents, bool ats, Lebensumstand? umstand) => Math.Min(Summe(guthabenCents, ats, umstand), Math.Max(0, guthabenCents));

    /// <summary>
    /// Fallback without a Lebensumstand, reached through the overload above when umstand is null;
    /// it uses the older three-row table.
    /// </summary>
    public static IReadOnlyList<Lebenskostenposten> Posten(long guthabenCents, bool ats)
    {
        var teiler = ats ? Dollarteiler : 1;
        var stufe = Stufen[Stufe(guthabenCents, ats)];
        var posten = new List<Lebenskostenposten>();
        posten.AddRange(Namen.Select((name, i) => new Lebenskostenposten(ats ? $"{name} ATS" : name, stufe[i] / teiler, ats)));
        return posten;
    }

    public static long Summe(long guthabenCents, bool ats) => Posten(guthabenCents, ats).Sum(posten => posten.Cents);

    /// <summary>
    /// Nie mehr, als drauf liegt, nie eine negative Buchung gegen das Guthaben.
    /// </summary>
    public static long Abbuchung(long guthabenCents, bool ats) => Math.Min(Summe(guthabenCents, ats), Math.Max(0, guthabenCents));

    public static string Bezug(DateTime monat) => "Lebenskosten · " + Steuerregeln.Monatsname(monat) + ": Wohnung, Essen, Handy";
}
