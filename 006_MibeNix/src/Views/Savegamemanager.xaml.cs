/*
 * A user control that only loads its XAML content.
 */
namespace MibeNix.Views;

public partial class Savegamemanager : System.Windows.Controls.UserControl
{
    public Savegamemanager()
    {
        InitializeComponent();
    }
}
