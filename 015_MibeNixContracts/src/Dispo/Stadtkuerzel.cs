/*
 * Record of a city, its token and optional X/Z coordinates.
 */
namespace MibeNix.Contracts.Dispo;

public sealed record Stadtkuerzel(string Stadt, string Token, double X = 0, double Z = 0);
