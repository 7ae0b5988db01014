using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Zeigt Übersichtstitel und Kacheln aus dem AdminpanelViewModel. Der Kopfknopf
/// „Zahlen auffrischen" löst den gebundenen Befehl aus.
/// </summary>
public partial class DashboardTeil : UserControl
{
    /// <summary>
    /// Needs a public parameterless constructor so the Avalonia XAML loader and designer can create
    /// the control.
    /// </summary>
    public DashboardTeil()
    {
        this.InitializeComponent(true);
    }
}
