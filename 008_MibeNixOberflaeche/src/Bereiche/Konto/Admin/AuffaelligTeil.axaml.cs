/*
 * Code-behind for an Avalonia user control; its constructor only builds the markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using System.Numerics;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AuffaelligTeil : UserControl
{
    public AuffaelligTeil()
    {
        InitializeComponent();
    }
}
