using System;
using System.Collections.Generic;

namespace MibeNix.Contracts.Jobs
{
    /// <summary>
    /// Der Spritpreis je Liter nach Land, mit dem eine Betankung gerechnet wird.
    /// </summary>
    public static class Spritpreise
    {
        // ETS2 rechnet in Euro, ATS in Dollar — beide hier je Liter, grobe Mittelwerte.
        private static readonly Dictionary<string, decimal> Europa =
            new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase)
            {
                ["austria"] = 1.30m,
                ["belgium"] = 1.44m,
                ["bulgaria"] = 1.13m,
                ["croatia"] = 1.31m,
                ["czech"] = 1.24m,
                ["denmark"] = 1.42m,
                ["estonia"] = 1.24m,
                ["finland"] = 1.45m,
                ["france"] = 1.42m,
                ["germany"] = 1.36m,
                ["greece"] = 1.32m,
                ["hungary"] = 1.24m,
                ["iceland"] = 1.55m,
                ["ireland"] = 1.36m,
                ["italy"] = 1.53m,
                ["latvia"] = 1.25m,
                ["lithuania"] = 1.22m,
                ["luxembourg"] = 1.06m,
                ["netherlands"] = 1.50m,
                ["norway"] = 1.60m,
                ["poland"] = 1.22m,
                ["portugal"] = 1.36m,
                ["romania"] = 1.20m,
                ["russia"] = 0.75m,
                ["serbia"] = 1.28m,
                ["slovakia"] = 1.28m,
                ["slovenia"] = 1.28m,
                ["spain"] = 1.28m,
                ["sweden"] = 1.48m,
                ["switzerland"] = 1.55m,
                ["turkey"] = 1.10m,
                ["uk"] = 1.55m,
                ["ukraine"] = 1.05m,
            };

        /// <summary>USA.</summary>
        public const decimal Vereinigtestaaten = 0.95m;

        /// <summary>Kanada.</summary>
        public const decimal Kanada = 1.15m;

        /// <summary>Europa, wenn das Land nicht bekannt ist.</summary>
        public const decimal MittelEuropa = 1.32m;

        /// <summary>
        /// A European country name wins even when ats is true; only after that does the game decide
        /// between the European average and the North American prices.
        /// </summary>
        public static decimal JeLiter(string land, bool ats)
        {
            var l = (land ?? "").Trim();
            // Lookup ignores case, so "Germany" and "germany" give the same price. An empty name
            // skips the lookup.
            if (l.Length > 0 && Europa.TryGetValue(l, out var euro)) return euro;
            if (!ats) return MittelEuropa;
            // In ATS any name other than "canada" (ignoring case), including an empty one, is
            // priced at the USA value of 0.95.
            return string.Equals(l, "canada", StringComparison.OrdinalIgnoreCase)
                ? Kanada : Vereinigtestaaten;
        }

        /// <summary>Die Kosten der getankten Liter zum Preis des Landes, auf Cent gerundet; ohne
        /// Liter kostet es nichts.</summary>
        public static decimal Kosten(float liter, string land, bool ats)
            => liter > 0 ? decimal.Round((decimal)liter * JeLiter(land, ats), 2) : 0m;
    }
}
