/*
 * Avalonia user control whose constructor builds its layout from the paired markup file.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SystemrollenTeil : UserControl
{
    public SystemrollenTeil()
    {
        InitializeComponent();
    }
}
