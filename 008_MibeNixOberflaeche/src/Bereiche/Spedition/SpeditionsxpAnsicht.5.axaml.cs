/*
 * Code-behind for an Avalonia user control whose layout lives in paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class SpeditionsxpAnsicht : UserControl
{
    public SpeditionsxpAnsicht()
    {
        // Loads the XAML-defined content; code touching that content belongs after this call.
        InitializeComponent();
    }
}
