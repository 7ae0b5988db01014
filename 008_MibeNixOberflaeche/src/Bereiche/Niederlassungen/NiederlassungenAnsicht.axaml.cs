/*
 * Avalonia user control whose constructor only loads its markup.
 */
using Avalonia.Controls;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class NiederlassungenAnsicht : UserControl
{
    public NiederlassungenAnsicht()
    {
        // Builds the controls declared in the matching AXAML file.
        InitializeComponent();
    }
}
