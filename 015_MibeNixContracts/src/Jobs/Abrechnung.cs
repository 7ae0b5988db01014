using System;

namespace MibeNix.Contracts.Jobs
{
    /// <summary>
    /// Static helpers for the shares of a gross amount; every result is rounded to two decimals,
    /// and a share never goes below zero when a non-positive percent is passed.
    /// </summary>
    public static class Abrechnung
    {
        /// <summary>Der Steuersatz, den das Spiel aufschlägt (19 %).</summary>
        public const decimal Steuersatz = 0.19m;

        /// <summary>Die Steuer auf einen Betrag, wie sie das Spiel aufschlägt, auf zwei
        /// Nachkommastellen gerundet.</summary>
        public static decimal Steuer(decimal brutto)
            => Runde(brutto * Steuersatz);

        /// <summary>Den mitarbeitenden Fahrern ihren Anteil, <paramref name="prozent"/> Prozent des
        /// Bruttos.</summary>
        public static decimal Anteil(decimal brutto, float prozent)
            => prozent > 0f ? Runde(brutto * (decimal)(prozent / 100f)) : 0m;

        // Kaufmännisch gerundet, nicht Bankers Rounding.
        private static decimal Runde(decimal wert)
            => Math.Round(wert, 2, MidpointRounding.AwayFromZero);
    }
}
