/*
 * Immutable value record naming a single SchadenId; Extern defaults to false when omitted.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Reparaturwunsch(
    int SchadenId,
    bool Extern = false);
