/*
 * Immutable snapshot of the own vehicle: identity, a block reason, dates, three wear values each
 * paired with a base value, breakdown state, speed limit and registration plate. Tempogrenze
 * defaults to -1 and both plate fields to null when not given.
 */
using System;
using MibeNix.Contracts;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Contracts.Telemetrie
{
    /// <summary>
    /// Aktueller Zustand des eigenen Fahrzeugs.
    /// </summary>
    public sealed partial record Fahrzeuglage(
        int? LkwId,

        string Bezeichnung,
        string Sperrgrund,
        DateTime? HuFaelligAm,
        DateTime? FahrverbotBis,

        float Motor,
        float BasisMotor,
        float Getriebe,
        float BasisGetriebe,
        float Fahrgestell,
        float BasisFahrgestell,

        Pannenstand Panne,
        Pannengrund Grund,
        DateTime? PannendienstBis,

        int Tempogrenze = -1,

        string? Kennzeichen = null,
        string? Kennzeichenland = null
    )
    {
        /// <summary>Das gefahrene Fahrzeug ist ein Lkw der Firma.</summary>
        public bool IstFirmenwagen => LkwId is not null;

        /// <summary>
        /// Empty default: LkwId is null, so IstFirmenwagen is false; every wear and base value is
        /// zero, Panne is Frei and Grund is Keiner.
        /// </summary>
        public static Fahrzeuglage Keine { get; } = new(
            null, "", null, null, null,
            0, 0, 0, 0, 0, 0,
            Pannenstand.Frei, Pannengrund.Keiner, null
        );
    }
}
