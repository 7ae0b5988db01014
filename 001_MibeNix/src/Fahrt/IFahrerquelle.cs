using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Fahrt;

/// <summary>
/// Quelle der bekannten Fahrer.
/// </summary>
public interface IFahrerquelle
{
    /// <summary>
    /// Marks this source as taking precedence, for whoever chooses between several sources.
    /// </summary>
    bool Vorrangig { get; }

    /// <summary>Die bekannten Fahrer.</summary>
    IReadOnlyList<FahrerStand> Bekannt { get; }

    /// <summary>
    /// Die bekannten Fahrer haben sich geändert.
    /// </summary>
    event Action<IReadOnlyList<FahrerStand>> Geaendert;

    /// <summary>Startet die Quelle für den Nutzer.</summary>
    Task StarteAsync(Fahrtnutzer nutzer);

    /// <summary>Meldet den eigenen Stand.</summary>
    Task MeldeAsync(TelemetrieStand stand, Fahrtnutzer nutzer);
}
