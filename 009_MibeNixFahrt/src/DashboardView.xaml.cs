/*
 * Builds this user control from its XAML markup and adds no behavior beyond that.
 */
using System.Windows.Controls;

namespace MibeNix.Fahrt;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
