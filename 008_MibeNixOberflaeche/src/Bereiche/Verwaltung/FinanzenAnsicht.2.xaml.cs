/*
 * A partial user control whose constructor only loads its XAML-declared content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MibeNix.Oberflaeche.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    public FinanzenAnsicht()
    {
        // Fills this instance from the markup.
        AvaloniaXamlLoader.Load(this);
    }
}
