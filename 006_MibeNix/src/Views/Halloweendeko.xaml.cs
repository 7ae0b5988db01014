/*
 * A user control that only loads its XAML content.
 */
namespace MibeNix.Views;

public partial class Halloweendeko : System.Windows.Controls.UserControl
{
    public Halloweendeko()
    {
        InitializeComponent();
    }
}
