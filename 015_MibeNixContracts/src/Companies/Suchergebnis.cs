/*
 * Pairs the search's result sheets with a total count stored as long.
 */
namespace MibeNix.Contracts.Companies;

public sealed record Suchergebnis(IReadOnlyList<Datenblatt> Blaetter, long Gesamt);
