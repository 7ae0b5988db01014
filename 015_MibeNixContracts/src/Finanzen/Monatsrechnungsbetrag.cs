namespace MibeNix.Contracts.Finanzen;

/// <param name="Anteil">
/// 1 eine ganze Rechnung, 0 vor dem Stichtag, dazwischen der Anteil des Monats.
/// </param>
public sealed record Monatsrechnungsbetrag(
    decimal Anteil,
    long FahrzeugsteuerCents,
    long BetriebskostenCents,
    long KontofuehrungCents)
{
    /// <summary>
    /// The three parts are already prorated and rounded, so the total is their plain sum.
    /// </summary>
    public long GesamtCents => FahrzeugsteuerCents + BetriebskostenCents + KontofuehrungCents;
}
