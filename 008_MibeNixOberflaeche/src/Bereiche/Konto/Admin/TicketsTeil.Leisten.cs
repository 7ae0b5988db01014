/*
 * Builds the ticket area's panels and item template in code: a wrapping panel of filter buttons
 * and a one-row, four-column grid for the cards. Each filter button takes its theme and brushes
 * from resources. It sends its item's Filter to the WaehleTicketfilterCommand of the nearest
 * UserControl's data context and shows the item's Text. Each template call creates new controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Die Leisten des Ticket-Bereichs: die Filterchips und die vier Ticketspalten in einer Reihe.
/// </summary>
public partial class TicketsTeil : UserControl
{
    internal static FuncTemplate<Panel?> FilterLeiste { get; } = new(() => new WrapPanel());

    /// <summary>
    /// Both arguments are ignored; the new button reads its item only through bindings against its
    /// inherited DataContext.
    /// </summary>
    internal static FuncDataTemplate<object> FilterVorlage { get; } = new((_, _) => ErzeugeFilterKnopf());

    internal static FuncTemplate<Panel?> KartenLeiste { get; } = new(ErzeugeKartenRaster);

    private static Panel? ErzeugeKartenRaster()
    {
        var raster = new UniformGrid();
        // Row and column counts are set at template priority rather than as local values, so a
        // local value on the panel can still override them.
        raster.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        raster.SetValue(UniformGrid.ColumnsProperty, 4, BindingPriority.Template);
        return raster;
    }

    private static Control ErzeugeFilterKnopf()
    {
        var knopf = new Button
        {
            Padding = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(0, 0, 6, 6),
        };
        knopf.Bind(StyledElement.ThemeProperty, knopf.GetResourceObservable("PsHuelle"));
        // The button's own DataContext is the filter item, so the command is looked up on the
        // enclosing UserControl's DataContext instead.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.WaehleTicketfilterCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // The clicked item's Filter value is what the command receives.
        knopf.Bind(Button.CommandParameterProperty, new Binding("Filter"));

        // Both looks are stacked in one cell; Ungewaehlt and Gewaehlt decide which frame shows, so
        // the button keeps the same size when its state switches.
        var raster = new Grid();
        raster.Children.Add(ErzeugeFilterRahmen("PsBrushBorder", null, "PsBrushTextQuiet", "Ungewaehlt"));
        raster.Children.Add(ErzeugeFilterRahmen("PsBrushAccent", "PsBrushReiterAktiv", "PsBrushAccentBright", "Gewaehlt"));
        knopf.Content = raster;
        return knopf;
    }

    private static Border ErzeugeFilterRahmen(string randPinsel, string? hintergrundPinsel, string textPinsel, string sichtbarPfad)
    {
        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(12, 5, 12, 5),
            BorderThickness = new Thickness(1, 1, 1, 1),
        };
        rahmen.Bind(Border.BorderBrushProperty, rahmen.GetResourceObservable(randPinsel));
        // The unselected frame gets no background and shows only its border.
        if (hintergrundPinsel != null)
        {
            rahmen.Bind(Border.BackgroundProperty, rahmen.GetResourceObservable(hintergrundPinsel));
        }
        // The path is resolved on the filter item, which decides whether this frame is visible.
        rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var text = new TextBlock { FontSize = 12 };
        text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("PsFont"));
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable(textPinsel));
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        rahmen.Child = text;

        return rahmen;
    }
}
