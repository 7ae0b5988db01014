/*
 * Avalonia user control whose constructor only loads its layout from markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyJobagenturAnsicht : UserControl
{
    public HandyJobagenturAnsicht()
    {
        // Builds the child controls declared in the matching AXAML file.
        InitializeComponent();
    }
}
