/*
 * Immutable record carrying a job's id, freight, cities, revenue, damage percentages and three
 * flags.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Ablieferergebnis(
    int JobId,
    string Fracht,
    string VonStadt,
    string NachStadt,
    decimal Erloes,
    float FrachtSchadenProzent,
    float AnhaengerSchadenProzent,
    bool TempoVerletzt,
    bool ZielVerfehlt,
    bool IstKuehlfracht);
