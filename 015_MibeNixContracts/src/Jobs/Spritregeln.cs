namespace MibeNix.Contracts.Jobs
{
    /// <summary>
    /// Die Grenzen, mit denen ein gemeldeter Spritbetrag überhaupt ernstgenommen wird.
    /// </summary>
    public static class Spritregeln
    {
        /// <summary>Darunter gilt der Betrag je Liter als unplausibel.</summary>
        public const decimal KleinsterJeLiter = 0.50m;

        /// <summary>Darüber gilt der Betrag je Liter als unplausibel.</summary>
        public const decimal GroessterJeLiter = 2.50m;

        /// <summary>
        /// Der gemeldete Betrag, auf Cent gerundet, wenn er zu den getankten Litern passt — also
        /// der Preis je Liter zwischen <see cref="KleinsterJeLiter"/> und
        /// <see cref="GroessterJeLiter"/> liegt. Sonst null.
        /// </summary>
        public static decimal? Gemessen(decimal? betrag, float liter)
        {
            // A missing, zero or negative amount, or zero litres, gives null. Checking litres
            // first also avoids a division by zero.
            if (betrag is not { } geld || geld <= 0 || liter <= 0) return null;

            // Example: 130.00 for 100 litres is 1.30 per litre, which is inside 0.50–2.50; 300.00
            // for 100 litres is 3.00 and is rejected.
            var jeLiter = geld / (decimal)liter;
            if (jeLiter < KleinsterJeLiter || jeLiter > GroessterJeLiter) return null;

            // Only the amount is rounded, not the price per litre, so the bounds are checked on
            // the unrounded value.
            return decimal.Round(geld, 2);
        }
    }
}
