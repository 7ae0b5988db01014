/*
 * Code-behind for an Avalonia user control whose layout comes from its XAML markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyBuslinienAnsicht : UserControl
{
    public HandyBuslinienAnsicht()
    {
        // Loads the compiled XAML so the control's children exist after construction.
        this.InitializeComponent();
    }
}
