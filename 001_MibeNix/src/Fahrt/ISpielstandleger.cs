using System.Collections.Generic;
using System.Threading.Tasks;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Fahrt;

/// <summary>Legt Aufträge in einen Spielstand.</summary>
public interface ISpielstandleger
{
    /// <summary>Die Spielstände des gewählten Spiels.</summary>
    Task<IReadOnlyList<Spielstandwahl>> SpielstaendeAsync(bool ats);

    /// <summary>
    /// Returns an optional message text. Null when there is nothing to report.
    /// </summary>
    Task<string?> LegeAsync(Spielstandwahl stand);

    Task<string?> LegeEigenAsync(Spielstandwahl stand, int etappeId);

    /// <summary>
    /// Places a leg straight away. eigenerAnhaenger chooses the own trailer.
    /// </summary>
    Task<string?> LegeSofortAsync(int etappeId, bool eigenerAnhaenger);
}
