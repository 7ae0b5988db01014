namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Die Spielwährungen — nach demselben Anzeigeschlüssel wie
/// <see cref="Ueberweisungsregeln.Betragtext"/>: Euro-Trucksimulation trägt
/// den Euro, American-Trucksimulation den Dollar.
///
/// <para><b>Eine bewusst vereinfachte Umrechnung, kein echter Wechselkurs.</b></para>
/// </summary>
public static class Waehrung
{
    /// <summary>1 Euro in Dollar.</summary>
    public const decimal EuroZuDollar = 1.10m;

    /// <summary>
    /// These two keys are the only currencies; any other value, including null or an empty string,
    /// is treated as ETS2 by Normalisiere.
    /// </summary>
    public const string Ets2 = "ETS2";
    public const string Ats = "ATS";

    /// <summary>
    /// Trims and compares case-insensitively, so " ats " maps to Ats; everything that is not ATS
    /// falls back to Ets2 rather than failing.
    /// </summary>
    public static string Normalisiere(string? spiel)
        => string.Equals(spiel?.Trim(), Ats, StringComparison.OrdinalIgnoreCase) ? Ats : Ets2;

    /// <summary>Das Währungszeichen einer Spielwährung.</summary>
    public static string Zeichen(string? spiel) => Normalisiere(spiel) == Ats ? "$" : "€";

    /// <summary>Der Klarname zum Anzeigen — „€" sagt Nicht-Trucksimmern nichts.</summary>
    public static string Klarname(string? spiel)
        => Normalisiere(spiel) == Ats ? "American Truck Simulator" : "Euro Truck Simulator 2";

    /// <summary>
    /// Rechnet Cents von einer Spielwährung in die andere um, gerundet auf
    /// volle Cents. <para>Immer nach
    /// <see cref="MidpointRounding.AwayFromZero"/>.</para>
    /// </summary>
    public static long Rechne(long cents, string? von, string? nach)
    {
        // Both sides are normalised first, so an unknown or null game never throws and always
        // counts as the euro.
        var quelle = Normalisiere(von);
        var ziel = Normalisiere(nach);
        // The same currency returns the input unchanged, with no rounding, so euro-to-euro
        // transfers keep exact cents.
        if (quelle == ziel) return cents;

        // The multiplication happens in decimal, so a long times 1.10m cannot lose precision; 1000
        // cents become 1100, and 1000 dollar cents become 909.09…, which rounds to 909.
        var ergebnis = quelle == Ets2
            ? cents * EuroZuDollar                    // Euro → Dollar: mehr Cents
            : cents / EuroZuDollar;                   // Dollar → Euro: weniger

        // Rounding away from zero makes 0.5 cents go up and -0.5 go down; a round trip need not
        // return the start value (1 → 1.1 → 1 rounds back to 1, but 5 → 5.5 → 6 → 5.45 → 5).
        return (long)Math.Round(ergebnis, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// The decimal amount is first rounded to whole cents, so any fraction below a cent is dropped
    /// before conversion: 0.005 becomes one cent.
    /// </summary>
    public static decimal Rechne(decimal betrag, string? von, string? nach)
        => Rechne((long)Math.Round(betrag * 100m, MidpointRounding.AwayFromZero), von, nach) / 100m;

    /// <summary>
    /// Rechnet Cents aus einer Spielwährung in Euro um, nach derselben Regel
    /// wie <see cref="Rechne(long, string?, string?)"/>.
    /// </summary>
    public static long InEuro(long cents, string? spiel) => Rechne(cents, spiel, Ets2);

    /// <summary>Wie <see cref="InEuro(long, string?)"/>, aber nach dem reinen Flag — für
    /// Aufrufer, die einen Wahr/Falsch-Wert haben statt einer Spielwährung.</summary>
    public static long InEuro(long cents, bool ats) => InEuro(cents, ats ? Ats : Ets2);
}
