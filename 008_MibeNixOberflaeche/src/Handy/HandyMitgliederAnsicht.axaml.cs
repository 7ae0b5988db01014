/*
 * Avalonia user control whose constructor builds its layout from the paired XAML.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyMitgliederAnsicht : UserControl
{
    public HandyMitgliederAnsicht()
    {
        InitializeComponent();
    }
}
