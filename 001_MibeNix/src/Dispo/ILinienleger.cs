using System;
using System.Threading.Tasks;
using MibeNix.Contracts.Dispo;

namespace MibeNix.Dispo;

/// <summary>
/// Legt Buslinien ins Spiel.
/// </summary>
public interface ILinienleger
{
    /// <summary>
    /// Der Stand hat sich geändert.
    /// </summary>
    event Action? Geaendert;

    /// <summary>
    /// Legt die Linie.
    /// </summary>
    Task<string> LegeAsync(Buslinienplan linie);

    /// <summary>
    /// Die nächste Tour, <c>null</c> wenn keine ansteht.
    /// </summary>
    Task<Buslinienplan?> NaechsteTourAsync();
}
