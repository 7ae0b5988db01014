using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// FS-Verwaltung als eigener Mobil-Screen.
///
/// Gegenueberstellung: links deine Erklaerung (Betrag und Hinweis, farbig
/// je nach Zustand), rechts der Betrag des Finanzamts.
/// </summary>
public partial class HandyFinanzenAnsicht : UserControl
{
}
