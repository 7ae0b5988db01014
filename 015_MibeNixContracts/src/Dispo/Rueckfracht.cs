/*
 * Immutable records: a company holding loads, each a freight paired with its target names.
 */
namespace MibeNix.Contracts.Dispo;

public sealed record Rueckfrachtladung(string Fracht, string[] Ziele);

public sealed record Rueckfrachtstart(string Firma, Rueckfrachtladung[] Ladungen);
