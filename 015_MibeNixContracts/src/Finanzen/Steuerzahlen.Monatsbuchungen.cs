/*
 * Carries one month's booked revenue and expenses and renders each as a hint sentence with two
 * decimals.
 */
using System;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Umsatz und Ausgaben eines Monats, wie sie in den Buchungen stehen.
/// </summary>
public sealed record Steuerzahlen
{
    public Steuerzahlen(DateTime Monat, bool Ats, decimal Umsatz, decimal Ausgaben)
        => (this.Monat, this.Ats, this.Umsatz, this.Ausgaben)
        = (Monat, Ats, Umsatz, Ausgaben);

    public DateTime Monat { get; init; }
    public bool Ats { get; init; }
    public decimal Umsatz { get; init; }
    public decimal Ausgaben { get; init; }

    /// <summary>
    /// N2 keeps the cents, unlike the N0 amounts elsewhere. The symbol follows the same Ats rule as
    /// Zeichen in Steuerbescheidzeile but is chosen inline.
    /// </summary>
    public string UmsatzHinweis => Anzeigetext.Text("In euren Buchungen steht: {0:N2} {1}", Umsatz, Ats ? "$" : "€");
    public string AusgabenHinweis => Anzeigetext.Text("In euren Buchungen steht: {0:N2} {1}", Ausgaben, Ats ? "$" : "€");

    /// <summary>
    /// Out parameters follow the constructor's order, so positional deconstruction mirrors
    /// construction.
    /// </summary>
    public void Deconstruct(out DateTime Monat, out bool Ats, out decimal Umsatz, out decimal Ausgaben)
        => (Monat, Ats, Umsatz, Ausgaben)
        = (this.Monat, this.Ats, this.Umsatz, this.Ausgaben);
}
