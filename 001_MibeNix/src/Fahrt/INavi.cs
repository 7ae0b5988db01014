using System;

namespace MibeNix.Fahrt;

/// <summary>
/// Das Navi.
/// </summary>
public interface INavi
{
    /// <summary>
    /// Aktuellster bekannter Stand.
    /// </summary>
    Navistand Stand { get; }

    /// <summary>
    /// Ob angesagt wird.
    /// </summary>
    bool Ansagen { get; set; }

    /// <summary>
    /// Ob das Navi an ist.
    /// </summary>
    bool An { get; set; }

    /// <summary>
    /// Der Stand hat sich geändert.
    /// </summary>
    event Action<Navistand>? Geaendert;
}
