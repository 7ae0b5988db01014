/*
 * Immutable record of a Monat string, a Fahrten count and a Pflicht flag that defaults to false.
 */
namespace MibeNix.Contracts.Companies
{
    public sealed record Uebertragungsmonat(string Monat, int Fahrten, bool Pflicht = false);
}
