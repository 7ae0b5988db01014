using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Eine Zeile der Verwaltungs-Tabelle im Admin-Panel:
/// Schlüssel, Plan, Laufzeit, Abrechnung und die „Zugang genommen"-Pille.
/// </summary>
public partial class ProduktschluesselTeil : UserControl
{
}
