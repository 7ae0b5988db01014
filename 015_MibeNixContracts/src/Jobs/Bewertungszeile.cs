/*
 * A named display row whose optional share, via Farbstufe, becomes a colour level.
 */
namespace MibeNix.Contracts.Jobs
{
    public sealed record Bewertungszeile(string Name, string Wert, double? Anteil = null)
    {
        /// <summary>
        /// -1 without a share; otherwise 3 from 0.8, 2 from 0.55, 1 from 0.3, else 0, so 0.6 gives
        /// 2 and NaN, failing every comparison, gives 0.
        /// </summary>
        public int Farbstufe
        {
            get
            {
                double? anteil = Anteil;
                if (!anteil.HasValue)
                {
                    return -1;
                }
                double valueOrDefault = anteil.GetValueOrDefault();
                if (!(valueOrDefault >= 0.8))
                {
                    if (!(valueOrDefault >= 0.55))
                    {
                        if (!(valueOrDefault >= 0.3))
                        {
                            return 0;
                        }
                        return 1;
                    }
                    return 2;
                }
                return 3;
            }
        }
    }
}
