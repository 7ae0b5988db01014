/*
 * Prices fuel per litre in euros or dollars and clamps reported trip distance and revenue to
 * plausible bounds. GedeckelterErloes first passes the revenue through GesunderErloes, then caps
 * it at ten percent above the revenue known at start. All money results are rounded to two
 * decimals.
 */
using System;

namespace MibeNix.Contracts.Jobs
{
    /// <summary>
    /// Settlement limits and fuel prices.
    /// </summary>
    public static class Auftragskosten
    {
        /// <summary>
        /// A driven distance above this multiple of the planned one is treated as implausible and
        /// replaced by the plan.
        /// </summary>
        private const float HoechstesVielfachesDerPlanung = 2.5f;

        private const float HoechsteEinzelstrecke = 8000f;

        public const decimal LiterPreisEuro = 1.90m;

        public const decimal LiterPreisDollar = 1.25m;

        public const decimal Hoechsterloes = 3000000m;

        private const decimal ZuschlagUeberStart = 1.10m;

        public static decimal Spritkosten(float liter, bool ats)
        {
            if (liter <= 0f)
            {
                return decimal.Zero;
            }
            // Example: 10 litres with ats gives 10 × 1.25 = 12.50; without ats it gives 19.00.
            return decimal.Round((decimal)liter * (ats ? LiterPreisDollar : LiterPreisEuro), 2);
        }

        public static float GesundeStrecke(float gefahren, float geplant, bool streckeUnauffaellig = false)
        {
            if (gefahren <= 0f)
            {
                if (!(geplant > 0f))
                {
                    return 0f;
                }
                return geplant;
            }
            // Example: planned 100, driven 300 exceeds 250, so 100 is returned;
            // streckeUnauffaellig skips only this check, not the 8000 limit below.
            if (!streckeUnauffaellig && geplant > 0f && gefahren > geplant * HoechstesVielfachesDerPlanung)
            {
                return geplant;
            }
            // Over 8000 the plan wins when there is one, otherwise the result is clamped to 8000.
            if (gefahren > HoechsteEinzelstrecke)
            {
                if (!(geplant > 0f))
                {
                    return HoechsteEinzelstrecke;
                }
                return geplant;
            }
            return gefahren;
        }

        public static decimal GesunderErloes(decimal gemeldet)
        {
            if (gemeldet <= decimal.Zero)
            {
                return decimal.Zero;
            }
            return decimal.Round(Math.Min(gemeldet, Hoechsterloes), 2);
        }

        public static decimal GedeckelterErloes(decimal gemeldet, decimal beimStart)
        {
            if (gemeldet <= decimal.Zero)
            {
                return decimal.Zero;
            }
            decimal gesund = GesunderErloes(gemeldet);
            if (beimStart <= decimal.Zero)
            {
                return gesund;
            }
            // Example: beimStart 1000 gives a cap of 1100.00, so a reported 1500 settles at
            // 1100.00, while a reported 900 stays 900.
            decimal deckel = decimal.Round(beimStart * ZuschlagUeberStart, 2);
            return decimal.Round(Math.Min(gesund, deckel), 2);
        }
    }

}
