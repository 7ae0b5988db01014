/*
 * Immutable record of an integer Id with Name and Tag strings, compared by value.
 */
namespace MibeNix.Contracts.Companies
{
    public sealed record Uebertragungsziel(int Id, string Name, string Tag);
}
