/*
 * Code-behind for a user control whose only logic is loading its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

// Dispobuero-Spielfeld.
public partial class DispoAnsicht : UserControl
{
    /// <summary>
    /// Fills this instance with the controls declared in its matching .axaml file.
    /// </summary>
    public DispoAnsicht() => AvaloniaXamlLoader.Load(this);
}
