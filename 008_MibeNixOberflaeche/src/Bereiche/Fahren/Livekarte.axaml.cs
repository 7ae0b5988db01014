/*
 * User control that only loads its markup-defined map content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class Livekarte : UserControl
{
    public Livekarte()
    {
        InitializeComponent();
    }
}
