/*
 * Immutable job record whose trailing FrachtSchaden parameter defaults to 0f if omitted.
 */
namespace MibeNix.Contracts.Jobs;

public sealed record LaufenderAuftrag(
    int Id,
    string Fracht,
    string VonStadt,
    string NachStadt,
    float GeplantKm,
    float FrachtKg,
    int Spiel,
    bool Pausiert,
    float FrachtSchaden = 0f);
