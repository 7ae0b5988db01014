using MibeNix.Contracts.Jobs;

namespace MibeNix.Fahrt;

/// <summary>Merkt sich die Lage des Fahrtfensters und des Navis.</summary>
public interface IFahrtfensterlage
{
    /// <summary>
    /// Letzter gemerkter Stand.
    /// </summary>
    Fensterlage? Lies();

    /// <summary>
    /// Merkt sich die Lage.
    /// </summary>
    void Merke(Fensterlage lage);

    /// <summary>
    /// Die gemerkte Lage des Navis.
    /// </summary>
    string Navilage();

    /// <summary>
    /// Merkt sich die Lage des Navis.
    /// </summary>
    void MerkeNavilage(string lage);
}
