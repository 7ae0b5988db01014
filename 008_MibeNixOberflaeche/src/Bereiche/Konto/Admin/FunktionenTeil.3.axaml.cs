/*
 * Creates a panel that lays its children out in a single row of three equal-width cells.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Oberflaeche;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.Gemeinsam;
using MibeNix.Gemeinsam.Statusmeldung;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class FunktionenTeil : UserControl
{
    private static Panel ErstelleFunktionenPanel()
    {
        var panel = new UniformGrid();
        // Template priority ranks below local values, so a Rows or Columns value set directly on
        // the returned panel still overrides these defaults.
        panel.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        panel.SetValue(UniformGrid.ColumnsProperty, 3, BindingPriority.Template);
        return panel;
    }
}
