using System.Text.Json;
using System.Text.Json.Serialization;

namespace MibeNix.Services;

/// <summary>
/// Wo ein Fenster sitzt, wie groß es ist und ob es maximiert war.
/// </summary>
public sealed record Fensterplatz(double Links, double Oben, double Breite, double Hoehe, bool Maximiert)
{
    /// <summary>Die schmalste Breite, die das Fenster annehmen darf.</summary>
    public const double Mindestbreite = 900;

    /// <summary>Die Mindesthöhe des Fensters.</summary>
    public const double Mindesthoehe = 600;

    /// <summary>
    /// Taugt diese Größe?
    /// </summary>
    public bool Taugt => Breite >= Mindestbreite && Hoehe >= Mindesthoehe;

    /// <summary>
    /// Liegt dieser Platz auf einem Schirm? 80 Einheiten des Fensters müssen davon sichtbar sein.
    /// </summary>
    public bool IstSichtbar(double schirmLinks, double schirmOben,
                            double schirmRechts, double schirmUnten) =>
        Links + Breite > schirmLinks + 80
            && Links < schirmRechts - 80
            && Oben + Hoehe > schirmOben + 80
            && Oben < schirmUnten - 80;
}
