/*
 * Code-behind for an Avalonia user control; InitializeComponent loads its XAML-defined content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class LageTeil : UserControl
{
    public LageTeil()
    {
        InitializeComponent();
    }
}
