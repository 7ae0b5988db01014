using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Eine einzelne Kachel im Partnerschaft-Netz: Anfrage-Knoten oder ein Partner mit Status
/// und Rolle. Die Kachel ist ein Knopf, der das Profil des Knotens oeffnet. Farbe, Logo und
/// Auswahl kommen aus Modell und Schablone und liegen in der XAML.
/// </summary>
public partial class PartnerschaftAnsicht : UserControl
{
}
