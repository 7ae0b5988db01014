namespace MibeNix.Contracts.Dispo
{
    /// <summary>
    /// Eine Niederlassung einer Frachtfirma: Spiel (0 = EDS, 1 = ATS), Stadt, Firma und
    /// ein Erkennbarkeits-Schalter.
    /// </summary>
    /// <param name="Spiel">Spiel der Firma (<c>0</c> = EDS, <c>1</c> = ATS).</param>
    /// <param name="Stadt">Stadtname.</param>
    /// <param name="Firma">Menschenlesbarer Firmenname.</param>
    /// <param name="Erkennbar">Gibt an, ob die Niederlassung als erkennbar gilt.</param>
    public sealed record Disponiederlassung(int Spiel, string Stadt, string Firma, bool Erkennbar)
    {
        /// <summary>
        /// Ort aus <see cref="Stadt"/> und <see cref="Firma"/>.
        /// </summary>
        public string Ort => Disporegeln.Ort(Stadt, Firma);
    }
}
