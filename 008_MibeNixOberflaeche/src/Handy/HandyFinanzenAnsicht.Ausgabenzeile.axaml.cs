/*
 * Builds one expense row in code for the phone finance view: a two-column grid with a wrapping
 * label and date text on the left and a red amount on the right. All text comes from bindings
 * against the row's data context, so the returned control shows values only once it is placed
 * under an item object, such as inside an ItemsControl.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Kompakte Finanzansicht für Handy.</summary>
public partial class HandyFinanzenAnsicht : UserControl
{
    /// <summary>Zeile einer Ausgabe: Bezeichnung und Detailtext links, negativer Betrag mit Währung rechts.</summary>
    private Control ErstelleAusgabenZeile()
    {
        // "*,Auto" sizes the amount column to its text, while the left column takes the rest and
        // wraps.
        var zeile = new Grid
        {
            Margin = new Thickness(0, 0, 0, 6),
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        };

        var links = new StackPanel
        {
            Margin = new Thickness(0, 0, 10, 0),
        };
        zeile.Children.Add(links);

        var bezeichnung = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap,
        };
        bezeichnung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
        links.Children.Add(bezeichnung);

        var detail = new TextBlock
        {
            Theme = this.FindResource("Klein") as ControlTheme,
        };
        detail.Bind(TextBlock.TextProperty, new Binding("DatumText"));
        links.Children.Add(detail);

        var betrag = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = this.FindResource("PsBrushDanger") as IBrush,
        };
        Grid.SetColumn(betrag, 1);
        // The currency comes from the nearest ItemsControl ancestor's DataContext, not from the
        // item; for example, Betrag 1234.5 with Waehrung "EUR" gives "-1,234.50 EUR" under an
        // en-US culture.
        betrag.Bind(TextBlock.TextProperty, new MultiBinding
        {
            StringFormat = "-{0:N2} {1}",
            Bindings =
            {
                new Binding("Betrag"),
                new Binding("DataContext.Konto.Waehrung")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ItemsControl),
                    },
                },
            },
        });
        zeile.Children.Add(betrag);

        return zeile;
    }
}
