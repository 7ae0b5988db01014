/*
 * Avalonia user control whose constructor only loads its paired markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class FunktionenTeil : UserControl
{
    public FunktionenTeil()
    {
        // Builds the controls declared in the AXAML; without it the control stays empty.
        InitializeComponent();
    }
}
