/*
 * Immutable record of a Titel, an amount held in the long Cents, and a Spiel string.
 */
namespace MibeNix.Contracts.Companies
{
    public sealed record Uebertragungsschuld(string Titel, long Cents, string Spiel);
}
