/*
 * Holds the fuel-fraction constants, plus two contracts: one says which games are installed and
 * starts them, and one exposes the current telemetry snapshot with an event that carries a new
 * one.
 */
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Fahrt;

public interface ISpielstart
{
    bool Ets2Installiert { get; }
    bool AtsInstalliert { get; }
    bool TruckersMpInstalliert { get; }
    void StarteEts2();
    void StarteAts();
    void StarteTruckersMp();
}

public interface ITelemetriequelle
{
    TelemetrieStand Stand { get; }
    event Action<TelemetrieStand> Geaendert;
}

public static class Tankregeln
{
    /// <summary>Darunter ist es Reserve (1⁄8 des Tanks).</summary>
    public const double Reserveanteil = 0.125;
    /// <summary>
    /// A second fraction, larger than Reserveanteil: for a 400-litre tank it comes to 140 litres,
    /// against 50 for the reserve.
    /// </summary>
    public const double Knappanteil = 0.35;
}
