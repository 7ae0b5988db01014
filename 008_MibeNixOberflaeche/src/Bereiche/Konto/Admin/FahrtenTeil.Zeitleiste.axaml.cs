/*
 * Builds one entry of a vertical timeline in code, as a two-column grid. The narrow left column
 * holds a thin vertical line with a round marker drawn over it. The wide right column stacks a
 * small muted timestamp above wrapping body text. Both texts bind to Zeitpunkt and Text on
 * whatever data context the grid inherits. Colours and font come from named resources through a
 * helper that binds each property to its resource.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class FahrtenTeil : UserControl
{
    private partial class XamlClosure_23
    {
        public static object BaueZeitleisteneintrag(IServiceProvider serviceProvider)
        {
            // The first column is fixed at 20 pixels for the line and the marker, and the second
            // column takes all the remaining width.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(20.0, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                },
            };

            var linie = new Border
            {
                Width = 2.0,
                Margin = new Thickness(6.0, 0.0, 0.0, 0.0),
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            Grid.SetColumn(linie, 0);
            BindeRessource(linie, Border.BackgroundProperty, "PsBrushBorder");
            grid.Children.Add(linie);

            // The marker is added after the line, so it is drawn over it in the same column.
            var punkt = new Ellipse
            {
                Width = 10.0,
                Height = 10.0,
                Margin = new Thickness(2.0, 10.0, 0.0, 0.0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                StrokeThickness = 2.0,
            };
            Grid.SetColumn(punkt, 0);
            BindeRessource(punkt, Shape.StrokeProperty, "PsBrushWindowBg");
            BindeRessource(punkt, Shape.FillProperty, "PsBrushAccentDeep");
            grid.Children.Add(punkt);

            var inhalt = new StackPanel
            {
                Margin = new Thickness(0.0, 5.0, 0.0, 8.0),
            };
            Grid.SetColumn(inhalt, 1);
            grid.Children.Add(inhalt);

            var kopfzeile = new TextBlock
            {
                FontSize = 11.5,
            };
            BindeRessource(kopfzeile, TextBlock.FontFamilyProperty, "PsFont");
            BindeRessource(kopfzeile, TextBlock.ForegroundProperty, "PsBrushTextMuted");
            // This binding names no source, so it resolves against the grid's inherited
            // DataContext.
            kopfzeile.Bind(TextBlock.TextProperty, new Binding("Zeitpunkt"));
            inhalt.Children.Add(kopfzeile);

            var text = new TextBlock
            {
                FontSize = 13.0,
                TextWrapping = TextWrapping.Wrap,
            };
            BindeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
            BindeRessource(text, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            text.Bind(TextBlock.TextProperty, new Binding("Text"));
            inhalt.Children.Add(text);

            return grid;
        }

        /// <summary>
        /// The property is bound to the resource rather than looked up once, so it picks up the
        /// value when the control joins a tree that defines the key, and again whenever that
        /// resource changes.
        /// </summary>
        private static void BindeRessource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }
    }
}
