namespace MibeNix.Contracts.Finanzen
{
    /// <summary>Was ein Fahrer zu seinem Steuerquartal meldet — das Quartal und fünf Posten.</summary>
    public sealed record Fahrersteuerangabe(
        int Quartal,
        decimal Fuehrerschein,
        decimal Lkw,
        decimal Versicherung,
        decimal Werkstatt,
        decimal Sprit);

    /// <summary>Dieselben Posten in ganzen Cent, samt ihrer Summe.</summary>
    public sealed record Fahrersteuerposten(
        long FuehrerscheinCents,
        long LkwCents,
        long VersicherungCents,
        long WerkstattCents,
        long SpritCents)
    {
        /// <summary>
        /// Each item is converted on its own, so the sum is the sum of the rounded cents, not the
        /// rounded total.
        /// </summary>
        public static Fahrersteuerposten Aus(Fahrersteuerangabe angabe) => new(
            Fahrersteuerregeln.Cents(angabe.Fuehrerschein),
            Fahrersteuerregeln.Cents(angabe.Lkw),
            Fahrersteuerregeln.Cents(angabe.Versicherung),
            Fahrersteuerregeln.Cents(angabe.Werkstatt),
            Fahrersteuerregeln.Cents(angabe.Sprit));

        /// <summary>
        /// Summed as long, so five large item values do not overflow where int would.
        /// </summary>
        public long SummeCents => FuehrerscheinCents + LkwCents + VersicherungCents + WerkstattCents + SpritCents;
    }
}
