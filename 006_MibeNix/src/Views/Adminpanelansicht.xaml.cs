using System.Windows;
using System.Windows.Input;
using MibeNix.Bausteine;
using MibeNix.Services;

namespace MibeNix.Views;

/// <summary>Das Adminpanel, die Ansicht von <see cref="MibeNix.ViewModels.AdminpanelViewModel"/> im Fenster <see cref="Adminpanel"/>.</summary>
public partial class Adminpanelansicht : System.Windows.Controls.UserControl
{
    public Adminpanelansicht()
    {
        InitializeComponent();
    }

    /// <summary>Ein Klick auf die Bildmarke einer Ticketnachricht zeigt das Bild groß.</summary>
    private void AufBildGeklickt(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: Ticketzeile zeile })
            return;
        Bildschau.Zeige(zeile.Bildpfad, Window.GetWindow(this));
        e.Handled = true;
    }
}
