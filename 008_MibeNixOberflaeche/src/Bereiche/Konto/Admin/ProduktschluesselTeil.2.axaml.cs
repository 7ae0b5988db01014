/*
 * Code-behind for an Avalonia user control; constructing it only loads its markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class ProduktschluesselTeil : UserControl
{
    public ProduktschluesselTeil()
    {
        // Builds the controls declared in markup, which don't exist before this call.
        InitializeComponent();
    }
}
