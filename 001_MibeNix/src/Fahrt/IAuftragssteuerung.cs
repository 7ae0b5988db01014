using System;
using System.Threading.Tasks;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Fahrt;

/// <summary>
/// Steuert den laufenden Auftrag.
/// </summary>
public interface IAuftragssteuerung
{
    /// <summary>
    /// Laeuft and Pausiert are two separate states. Gewechselt announces a change of job.
    /// </summary>
    bool Laeuft { get; }

    /// <summary>
    /// Der geführte Auftrag, <c>null</c> wenn keiner läuft.
    /// </summary>
    LaufenderAuftrag? Gefuehrt { get; }

    /// <summary>
    /// Der Auftrag hat gewechselt.
    /// </summary>
    event Action? Gewechselt;

    /// <summary>Pausiert den Auftrag.</summary>
    Task PausiereAsync();

    /// <summary>Setzt den Auftrag fort.</summary>
    Task SetzeFortAsync();

    bool Pausiert { get; }

    /// <summary>
    /// Shows whether the job is being controlled by hand.
    /// </summary>
    bool VonHand { get; }

    /// <summary>
    /// Cancels the running job.
    /// </summary>
    Task BrichAbAsync();
}
