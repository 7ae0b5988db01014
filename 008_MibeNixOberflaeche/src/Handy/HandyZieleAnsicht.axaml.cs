/*
 * Avalonia user control whose layout comes from its markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyZieleAnsicht : UserControl
{
    public HandyZieleAnsicht()
    {
        // Loads the paired AXAML layout.
        InitializeComponent();
    }
}
