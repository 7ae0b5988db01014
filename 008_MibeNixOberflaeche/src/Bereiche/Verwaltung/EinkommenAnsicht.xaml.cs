/*
 * A user control with no logic beyond loading the markup that defines its layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using MibeNix.Gemeinsam.Domäne;
using MibeNix.Oberflaeche.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public class EinkommenAnsicht : UserControl
{
    public EinkommenAnsicht()
    {
        // Creates the child controls declared in the paired XAML file.
        AvaloniaXamlLoader.Load(this);
    }
}
