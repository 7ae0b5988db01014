/*
 * Provides a data-template collection whose templates come from its companion XAML.
 */
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto;

public class Vorlagen : DataTemplates
{
    public Vorlagen()
    {
        // Fills this collection from that XAML.
        AvaloniaXamlLoader.Load(this);
    }
}
