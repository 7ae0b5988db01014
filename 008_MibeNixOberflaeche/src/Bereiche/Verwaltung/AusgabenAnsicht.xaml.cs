/*
 * A code-behind user control that only loads its content from XAML.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using MibeNix.Oberflaeche.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public class AusgabenAnsicht : UserControl
{
    public AusgabenAnsicht()
    {
        // Without this call the control shows no content.
        AvaloniaXamlLoader.Load(this);
    }
}
