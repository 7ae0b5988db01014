/*
 * Immutable record with an Id; Gesperrt defaults to null, while Zusatz and Spiel default to empty
 * strings.
 */
namespace MibeNix.Contracts.Companies
{
    public sealed record Uebertragungsposten(int Id, string Titel, string Zusatz = "", string Gesperrt = null, int Bezug = 0, bool Anhaenger = false, string Spiel = "");
}
