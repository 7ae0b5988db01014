/*
 * Code-behind for an Avalonia user control whose layout comes from markup.
 */
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

using Avalonia.Controls;

public partial class ProtokollTeil : UserControl
{
    public ProtokollTeil()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}
