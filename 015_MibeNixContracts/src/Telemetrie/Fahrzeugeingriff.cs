/*
 * Immutable record bundling three float control values with three on/off flags, passed around as
 * one value.
 */
using MibeNix.Contracts;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Telemetrie
{
    public sealed record Fahrzeugeingriff(
        float Lenkung,
        float Kupplung,
        float Bremse,
        bool ZuendungAus,
        bool Leerlauf,
        bool Warnblinker)
    {
        /// <summary>
        /// Shared instance with every float at zero and every flag false.
        /// </summary>
        public static Fahrzeugeingriff Keiner { get; } = new(0f, 0f, 0f, false, false, false);
    }
}
