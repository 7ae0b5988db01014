/*
 * Builds one overview row as a seven-column Grid in code, each cell holding a text block or a
 * vertical stack of a main and a secondary text block. Text makes every text block, with its theme
 * from a resource key and its text bound to the row's data context. Stapel places stacks in a
 * column, while single blocks get their column set directly.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    private partial class XamlClosure_60
    {
        public static object BaueUebersichtszeile(IServiceProvider serviceProvider)
        {
            // Star columns share the width left after the 390 fixed pixels in the ratio 2:2:1.6,
            // so 560 spare pixels give 200, 200 and 160.
            var zeile = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(2, GridUnitType.Star),
                    new ColumnDefinition(2, GridUnitType.Star),
                    new ColumnDefinition(80, GridUnitType.Pixel),
                    new ColumnDefinition(1.6, GridUnitType.Star),
                    new ColumnDefinition(100, GridUnitType.Pixel),
                    new ColumnDefinition(120, GridUnitType.Pixel),
                    new ColumnDefinition(90, GridUnitType.Pixel)
                }
            };

            zeile.Children.Add(Stapel(0,
                Text("Zelle", "KernstadtAnzeige", Anzeige.Stadt),
                Text("Nebenzelle", "KernstadtId")));

            zeile.Children.Add(Stapel(1,
                Text("Zelle", "DruckerAnzeige", Anzeige.Stadt),
                Text("Nebenzelle", "DruckerBezeichnung")));

            var gemeinsamerBereich = Text("Zelle", "GemeinsamerBereichAnzeige");
            // Blocks that bypass Stapel need their column set here, or they would fall into column
            // 0.
            Grid.SetColumn(gemeinsamerBereich, 2);
            zeile.Children.Add(gemeinsamerBereich);

            zeile.Children.Add(Stapel(3,
                Text("Zelle", "AuftragAnzeige"),
                Text("Nebenzelle", "AuftragDetails")));

            var pause = Text("Zelle", "PauseAnzeige");
            pause.FontWeight = FontWeight.SemiBold;
            // Bound rather than assigned, so the brush resolves once the block is in the tree and
            // follows later resource changes.
            pause.Bind(TextBlock.ForegroundProperty, pause.GetResourceObservable("PsBrushPause"));

            var kostenpunkt = Text("Nebenzelle", "KostenpunktAnzeige");
            kostenpunkt.Bind(TextBlock.ForegroundProperty, kostenpunkt.GetResourceObservable("PsBrushAccentBright"));
            // The secondary line shows only while KostenpunktNormalstundensatzAnzeigen is true.
            kostenpunkt.Bind(Visual.IsVisibleProperty, new Binding("KostenpunktNormalstundensatzAnzeigen"));

            zeile.Children.Add(Stapel(4, pause, kostenpunkt));

            var lieferzeitbeginn = Text("Zelle", "LieferzeitbeginnDatum_Anzeige");
            Grid.SetColumn(lieferzeitbeginn, 5);
            zeile.Children.Add(lieferzeitbeginn);

            var lieferterminSpaetestens = Text("Zelle", "LieferterminSpaetestensDatum_Anzeige");
            Grid.SetColumn(lieferterminSpaetestens, 6);
            zeile.Children.Add(lieferterminSpaetestens);

            return zeile;
        }

        /// <summary>
        /// Lines stack top to bottom in the order passed, and the right margin keeps them off the
        /// next column.
        /// </summary>
        private static StackPanel Stapel(int spalte, params Control[] zeilen)
        {
            var stapel = new StackPanel
            {
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(stapel, spalte);
            stapel.Children.AddRange(zeilen);
            return stapel;
        }

        private static TextBlock Text(string thema, string pfad, IValueConverter? konverter = null)
        {
            var text = new TextBlock();
            // The theme key must resolve to a theme in scope once the block is attached, and a
            // null konverter leaves the binding's default conversion in place.
            text.Bind(StyledElement.ThemeProperty, text.GetResourceObservable(thema));
            text.Bind(TextBlock.TextProperty, new Binding(pfad) { Converter = konverter });
            return text;
        }
    }
}
