/*
 * A window whose content comes entirely from its XAML.
 */
namespace MibeNix.Views;

public partial class Livekartenfenster : System.Windows.Window
{
    public Livekartenfenster()
    {
        InitializeComponent();
    }
}
