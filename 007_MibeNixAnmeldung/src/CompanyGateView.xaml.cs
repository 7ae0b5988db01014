/*
 * Code-behind that only loads the control's XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace MibeNix.Anmeldung;

public partial class CompanyGateView : UserControl
{
    public CompanyGateView()
    {
        InitializeComponent();
    }
}
