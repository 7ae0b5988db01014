/*
 * An Avalonia user control whose constructor builds its layout from markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionAnsicht : UserControl
{
    public SpeditionAnsicht()
    {
        // Without this call, the control shows no content from its markup.
        InitializeComponent();
    }
}
