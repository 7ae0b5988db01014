using System;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Fahrt;

/// <summary>
/// Planquelle.
/// </summary>
public interface IDispoplanquelle
{
    /// <summary>
    /// Current plan. Geaendert announces a replacement.
    /// </summary>
    Dispoplan? Plan { get; }

    /// <summary>
    /// Der Plan hat sich geändert.
    /// </summary>
    event Action? Geaendert;
}
