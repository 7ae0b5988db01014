/*
 * A destination company with its city, display name and matching token.
 */
namespace MibeNix.Contracts.Dispo;

public sealed record Ortsfirma(string Stadt, string Name, string Token);
