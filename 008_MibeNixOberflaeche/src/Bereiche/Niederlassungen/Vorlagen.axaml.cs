/*
 * Provides an Avalonia data-template collection whose entries are all defined in the matching XAML
 * markup rather than in code.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using MibeNix.Niederlassungen;
using MibeNix.Profil;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public class Vorlagen : DataTemplates
{
    public Vorlagen()
    {
        // Fills this collection from that markup when it is constructed; without this call it
        // stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
