/*
 * Pairs a tile name with its width in grid units.
 */
namespace MibeNix.Contracts.Telemetrie;

public sealed record Kachelplatz(string Kachel, double Breite);
