/*
 * Holds the board's headline totals as init-only values and turns the cent sums into display text
 * when read.
 */
namespace MibeNix.Contracts.Companies;

/// <summary>Die Kopfzahlen des Verwaltungsbretts, unabhängig vom Filter der Liste gerechnet.</summary>
public sealed class Speditionskennzahlen
{
    public int AnzahlSpeditionen { get; init; }
    public double DurchschnittlicheGroesse { get; init; }
    public long GesamtkasseCents { get; init; }
    public decimal GesamtkasseEuro => GesamtkasseCents / 100m;
    public int GesperrteSpeditionen { get; init; }

    public long GesamtkasseEts2Cents { get; init; }
    public long GesamtkasseAtsCents { get; init; }

    /// <summary>
    /// N0 rounds to whole units with the current culture's separators, so 123456789 cents shows as
    /// 1,234,568 € under an English culture.
    /// </summary>
    public string GesamtEts2Text => $"{GesamtkasseEts2Cents / 100m:N0} €";
    public string GesamtAtsText => $"{GesamtkasseAtsCents / 100m:N0} $";
}
