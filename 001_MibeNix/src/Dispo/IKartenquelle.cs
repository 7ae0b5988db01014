using System.Threading.Tasks;
using MibeNix.Contracts.Karte;

namespace MibeNix.Dispo;

/// <summary>
/// Quelle der gewählten Karte.
/// </summary>
public interface IKartenquelle
{
    /// <summary>
    /// Welche Karte gewählt ist.
    /// </summary>
    Kartenwahl Wahl { get; }

    /// <summary>
    /// Wählt eine andere Karte.
    /// </summary>
    void Waehle(Kartenwahl wahl);

    /// <summary>
    /// Holt, was die gewählte Karte zu einem Verzeichnis zu sagen hat.
    /// </summary>
    Task<Kartenaufbau?> HoleAufbauAsync(string ordner);
}
