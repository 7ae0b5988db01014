/*
 * Immutable record bundling one week's figures, identified by Jahr and Kw.
 */
namespace MibeNix.Contracts.Statistik;

/// <summary>
/// Record equality compares all six fields, Zukunft included.
/// </summary>
public sealed record Statistikwoche(int Jahr, int Kw, double Km, decimal Erloes, long Fahrten, bool Zukunft = false);
