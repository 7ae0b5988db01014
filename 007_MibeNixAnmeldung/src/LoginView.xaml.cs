/*
 * Code-behind that only loads the control's XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace MibeNix.Anmeldung;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }
}
