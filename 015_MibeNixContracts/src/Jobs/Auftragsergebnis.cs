/*
 * Holds Ablieferergebnis's outcome fields without job id, freight or city names.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Auftragsergebnis(
    decimal Erloes,
    float FrachtSchadenProzent,
    float AnhaengerSchadenProzent,
    bool TempoVerletzt,
    bool ZielVerfehlt,
    bool IstKuehlfracht);
