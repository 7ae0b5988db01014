/*
 * Immutable record that carries only the id of a truck.
 */
namespace MibeNix.Contracts.Telemetrie
{
    public sealed record Pannenwunsch(
        int LkwId
    );
}
