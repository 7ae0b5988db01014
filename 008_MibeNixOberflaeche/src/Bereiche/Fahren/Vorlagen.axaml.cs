/*
 * Loads the XAML-defined data templates into this collection on construction.
 */
using Avalonia.Markup.Xaml;
using MibeNix.Fahrt;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class Vorlagen : Avalonia.Controls.Templates.DataTemplates
{
    public Vorlagen()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
