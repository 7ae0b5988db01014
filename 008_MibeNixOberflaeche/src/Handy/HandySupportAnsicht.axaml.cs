/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
namespace MibeNix.Oberflaeche.Handy;

using Avalonia.Controls;

public partial class HandySupportAnsicht : UserControl
{
    public HandySupportAnsicht()
    {
        InitializeComponent();
    }
}
