/*
 * Avalonia user control whose layout comes from its paired markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil : UserControl
{
    public SpeditionenTeil()
    {
        // Without this call the markup is never loaded.
        InitializeComponent();
    }
}
