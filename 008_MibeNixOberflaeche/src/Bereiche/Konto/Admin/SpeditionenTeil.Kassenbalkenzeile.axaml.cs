/*
 * Builds one clickable row for a list item: a name, a horizontal bar sized by the item's share,
 * and an amount. The row shows the item's Name, Anteil, Plus, Betrag and Gewaehlt properties
 * through bindings to the row's DataContext. Plus picks which of two overlaid bars and which of
 * two overlaid amount texts is visible, and so picks the brush. Clicking the row runs a command
 * taken from the enclosing UserControl's data context and passes the item itself. Brushes and
 * themes come from static resources resolved through the service provider given to the builder.
 */
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil : Avalonia.Controls.UserControl
{
    private partial class XamlClosure_28
    {
        /// <summary>
        /// Creates a new, separate control tree on each call and returns its root button, so every
        /// item gets its own controls.
        /// </summary>
        public static object BaueKassenbalkenknopf(global::System.IServiceProvider dienste)
        {
            // Resolves a static resource by key within the given services; callers cast the result
            // with "as", so a resource of another type yields null instead of throwing.
            object? Ressource(string schluessel) =>
                new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension(schluessel).ProvideValue(dienste);

            var knopf = new global::Avalonia.Controls.Button();
            knopf.Theme = Ressource("PsHuelle") as global::Avalonia.Styling.ControlTheme;
            knopf.Padding = new global::Avalonia.Thickness(0, 0, 0, 0);
            knopf.Margin = new global::Avalonia.Thickness(0, 0, 0, 2);
            knopf.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Stretch;
            knopf.HorizontalContentAlignment = global::Avalonia.Layout.HorizontalAlignment.Stretch;
            // The command lives on the data context of the nearest UserControl ancestor rather
            // than on the item, so the binding climbs the tree to find it.
            knopf.Bind(global::Avalonia.Controls.Button.CommandProperty, new global::Avalonia.Data.Binding("DataContext.WaehleKassenkategorieCommand")
            {
                RelativeSource = new global::Avalonia.Data.RelativeSource(global::Avalonia.Data.RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(global::Avalonia.Controls.UserControl)
                }
            });
            // An empty binding path takes the item itself as the parameter, which tells the shared
            // command which row was clicked.
            knopf.Bind(global::Avalonia.Controls.Button.CommandParameterProperty, new global::Avalonia.Data.Binding());

            var raster = new global::Avalonia.Controls.Grid();
            knopf.Content = raster;

            // The background and the content grid share the grid's single cell; it is added first,
            // so it is drawn behind the row content and shows only for the selected item.
            var hintergrund = new global::Avalonia.Controls.Border();
            raster.Children.Add(hintergrund);
            hintergrund.CornerRadius = new global::Avalonia.CornerRadius(6, 6, 6, 6);
            hintergrund.Background = Ressource("PsBrushReiterAktiv") as global::Avalonia.Media.IBrush;
            hintergrund.Bind(global::Avalonia.Visual.IsVisibleProperty, new global::Avalonia.Data.Binding("Gewaehlt"));

            var zeile = new global::Avalonia.Controls.Grid();
            raster.Children.Add(zeile);
            // The name and amount columns are fixed at 150 and 110 pixels and the bar takes what
            // is left: a row 608 wide, less the 4-pixel margins, leaves 600 − 260 = 340 for the
            // bar, or 320 after the graph's own margins.
            var spalten = new global::Avalonia.Controls.ColumnDefinitions();
            spalten.Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(150, global::Avalonia.Controls.GridUnitType.Pixel)));
            spalten.Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1, global::Avalonia.Controls.GridUnitType.Star)));
            spalten.Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(110, global::Avalonia.Controls.GridUnitType.Pixel)));
            zeile.ColumnDefinitions = spalten;
            zeile.Margin = new global::Avalonia.Thickness(4, 4, 4, 4);

            var datum = new global::Avalonia.Controls.TextBlock();
            zeile.Children.Add(datum);
            datum.Theme = Ressource("Zelle") as global::Avalonia.Styling.ControlTheme;
            datum.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("Name"));

            var graph = new global::Avalonia.Controls.Grid();
            zeile.Children.Add(graph);
            global::Avalonia.Controls.Grid.SetColumn(graph, 1);
            graph.Height = 10;
            graph.Margin = new global::Avalonia.Thickness(10, 0, 10, 0);

            // This border fills the bar area as a full-length track, and the coloured bars are
            // drawn over it.
            var spur = new global::Avalonia.Controls.Border();
            graph.Children.Add(spur);
            spur.CornerRadius = new global::Avalonia.CornerRadius(2, 2, 2, 2);
            spur.Background = Ressource("PsBrushBorder") as global::Avalonia.Media.IBrush;

            var fahrtBalken = new global::Avalonia.Controls.Border();
            graph.Children.Add(fahrtBalken);
            fahrtBalken.CornerRadius = new global::Avalonia.CornerRadius(2, 2, 2, 2);
            fahrtBalken.Background = Ressource("PsBrushFahrt") as global::Avalonia.Media.IBrush;
            // An origin at the left edge makes the scale shrink the bar toward the left, so a
            // ScaleX of 0.25 covers the left quarter of the track.
            fahrtBalken.RenderTransformOrigin = new global::Avalonia.RelativePoint(0, 0.5, global::Avalonia.RelativeUnit.Relative);
            // Plus decides the colour. This bar and the danger bar use the negated
            // value, so exactly one of them is visible, and both scale by the same factor.
            fahrtBalken.Bind(global::Avalonia.Visual.IsVisibleProperty, new global::Avalonia.Data.Binding("Plus"));
            var fahrtSkalierung = new global::Avalonia.Media.ScaleTransform();
            // A ScaleTransform has no DataContext of its own, so the binding uses the bar as its
            // source and reads Anteil through the bar's DataContext.
            fahrtSkalierung.Bind(global::Avalonia.Media.ScaleTransform.ScaleXProperty, new global::Avalonia.Data.Binding("DataContext.Anteil") { Source = fahrtBalken });
            fahrtBalken.RenderTransform = fahrtSkalierung;

            var gefahrBalken = new global::Avalonia.Controls.Border();
            graph.Children.Add(gefahrBalken);
            gefahrBalken.CornerRadius = new global::Avalonia.CornerRadius(2, 2, 2, 2);
            gefahrBalken.Background = Ressource("PsBrushDanger") as global::Avalonia.Media.IBrush;
            gefahrBalken.RenderTransformOrigin = new global::Avalonia.RelativePoint(0, 0.5, global::Avalonia.RelativeUnit.Relative);
            // The "!" prefix negates Plus, which makes this bar the counterpart of the one above.
            gefahrBalken.Bind(global::Avalonia.Visual.IsVisibleProperty, new global::Avalonia.Data.Binding("!Plus"));
            var gefahrSkalierung = new global::Avalonia.Media.ScaleTransform();
            gefahrSkalierung.Bind(global::Avalonia.Media.ScaleTransform.ScaleXProperty, new global::Avalonia.Data.Binding("DataContext.Anteil") { Source = gefahrBalken });
            gefahrBalken.RenderTransform = gefahrSkalierung;

            // Both amount texts sit in the same right-hand cell; Plus shows only one of them, so
            // the amount appears in the matching brush.
            var fahrtAnzeige = new global::Avalonia.Controls.TextBlock();
            zeile.Children.Add(fahrtAnzeige);
            global::Avalonia.Controls.Grid.SetColumn(fahrtAnzeige, 2);
            fahrtAnzeige.Theme = Ressource("Zelle") as global::Avalonia.Styling.ControlTheme;
            fahrtAnzeige.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
            fahrtAnzeige.Foreground = Ressource("PsBrushFahrt") as global::Avalonia.Media.IBrush;
            fahrtAnzeige.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("Betrag"));
            fahrtAnzeige.Bind(global::Avalonia.Visual.IsVisibleProperty, new global::Avalonia.Data.Binding("Plus"));

            var gefahrAnzeige = new global::Avalonia.Controls.TextBlock();
            zeile.Children.Add(gefahrAnzeige);
            global::Avalonia.Controls.Grid.SetColumn(gefahrAnzeige, 2);
            gefahrAnzeige.Theme = Ressource("Zelle") as global::Avalonia.Styling.ControlTheme;
            gefahrAnzeige.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
            gefahrAnzeige.Foreground = Ressource("PsBrushDanger") as global::Avalonia.Media.IBrush;
            gefahrAnzeige.Bind(global::Avalonia.Controls.TextBlock.TextProperty, new global::Avalonia.Data.Binding("Betrag"));
            gefahrAnzeige.Bind(global::Avalonia.Visual.IsVisibleProperty, new global::Avalonia.Data.Binding("!Plus"));

            // The button is the root of the whole row, with the grid and all other controls
            // beneath it.
            return knopf;
        }
    }
}
