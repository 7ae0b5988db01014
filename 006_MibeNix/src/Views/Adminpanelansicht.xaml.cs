namespace MibeNix.Views;

/// <summary>Das Adminpanel, die Ansicht von <see cref="MibeNix.ViewModels.AdminpanelViewModel"/> im Fenster <see cref="Adminpanel"/>.</summary>
public partial class Adminpanelansicht : System.Windows.Controls.UserControl
{
    public Adminpanelansicht()
    {
        InitializeComponent();
    }
}
