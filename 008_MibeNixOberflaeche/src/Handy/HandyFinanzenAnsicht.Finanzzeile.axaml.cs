/*
 * Builds one row of the phone finance list in code: a two-column grid with place and date stacked
 * on the left and the amount on the right. Texts bind by path to Ort, Datum and Betrag, so they
 * only show once the row receives a data context with those properties.
 */
namespace MibeNix.Oberflaeche.Handy;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

public partial class HandyFinanzenAnsicht : UserControl
{
    private Control BaueFinanzZeile()
    {
        // "*,Auto" gives the amount column its natural width and the left column the rest, so a
        // long place name wraps instead of pushing the amount aside.
        var zeile = new Grid
        {
            Margin = new Thickness(0, 4, 0, 4),
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };

        var links = new StackPanel
        {
            Margin = new Thickness(0, 0, 10, 0)
        };
        zeile.Children.Add(links);

        var ort = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap
        };
        ort.Bind(TextBlock.TextProperty, new Binding("Ort") { Converter = Anzeige.Stadt });
        links.Children.Add(ort);

        var datum = new TextBlock
        {
            Theme = this.FindResource("Klein") as ControlTheme
        };
        datum.Bind(TextBlock.TextProperty, new Binding("Datum"));
        links.Children.Add(datum);

        var betrag = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = this.FindResource("PsBrushDanger") as IBrush
        };
        // Column 1 is the Auto column; without this the amount would overlap the left stack in
        // column 0.
        Grid.SetColumn(betrag, 1);
        betrag.Bind(TextBlock.TextProperty, new Binding("Betrag"));
        zeile.Children.Add(betrag);

        return zeile;
    }
}
