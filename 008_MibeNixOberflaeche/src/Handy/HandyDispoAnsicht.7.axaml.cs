using Avalonia.Controls;
using Avalonia.Interactivity;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// KONZEPT 3: Kartenwahl. Ganzer Bildschirm = eine Karte,
/// links auf/rechts ab durchscrollen; Mittelmaus öffnet, ∨ zieht zu. Nur zwei
/// Stufen zeigen Text: die Kopfzeile (wo steht der) und die offene Karte.
/// </summary>
public partial class HandyDispoAnsicht : UserControl
{
    /// <summary>
    /// Each allowed tap flips the Zug menu between open and closed.
    /// </summary>
    private void Zug_Klick(object? sender, RoutedEventArgs e)
    {
        // A locked Zug or one without models has nothing to show, so the tap leaves the open state
        // unchanged.
        if (Zug._Gesperrt || ModelleZeile._Modelle.Count == 0)
            return;
        Zug._Offen = !Zug._Offen;
    }
}
