using System;

namespace MibeNix.Fahrt;

/// <summary>
/// Stand des Anti-AFK.
/// </summary>
public interface IAntiAfkstand
{
    /// <summary>
    /// The state is published through Geaendert after every change.
    /// </summary>
    bool Laeuft { get; }

    string Kuerzel { get; }

    string Letztes { get; }

    /// <summary>
    /// Der Stand hat sich geändert.
    /// </summary>
    event Action? Geaendert;

    /// <summary>
    /// Schaltet um.
    /// </summary>
    void SchalteUm();
}
