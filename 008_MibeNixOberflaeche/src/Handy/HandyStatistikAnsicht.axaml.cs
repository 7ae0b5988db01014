using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyStatistikAnsicht : UserControl
{
    public HandyStatistikAnsicht()
    {
        // Loads the markup, whose bindings expect a StatistikViewModel as DataContext.
        InitializeComponent();
    }
}
