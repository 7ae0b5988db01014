/*
 * Avalonia user control whose constructor just loads its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class BetriebTeil : UserControl
{
    public BetriebTeil()
    {
        InitializeComponent();
    }
}
