/*
 * Avalonia user control whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AuffaelligTeil : UserControl
{
    public AuffaelligTeil()
    {
        // Without this call the control shows none of its declared children.
        InitializeComponent();
    }
}
