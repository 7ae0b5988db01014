/*
 * Holds a delivery confirmation: the ticked points, a remark and a skipped flag.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record Ablieferbestaetigung(
    Ablieferpunkt Punkte,
    string Bemerkung,
    bool Uebersprungen);
