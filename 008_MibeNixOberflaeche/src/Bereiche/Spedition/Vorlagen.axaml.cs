/*
 * Defines a collection of data templates whose entries come from the paired XAML markup when an
 * instance is created.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class Vorlagen : DataTemplates
{
    public Vorlagen()
    {
        // Fills the collection from that markup; without this call the collection stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
