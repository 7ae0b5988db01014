/*
 * Immutable record pairing a truck id with a breakdown reason.
 */
using MibeNix.Contracts;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Telemetrie
{
    public sealed record Pannenmeldung(
        int LkwId,

        Pannengrund Grund
    );
}
