/*
 * Builds in code the visual tree for one row of a branch list: a themed bordered row with an icon,
 * a name with a selection checkbox, a hint text, a wrapping set of action buttons and an inline
 * sale confirmation. Almost every text, flag and command is bound to the row's data context. Paths
 * starting with "Daten." read from a nested object, and the others read from the context itself.
 * Themes, brushes and the icon geometry are attached through Ressource, so they follow resource
 * changes. The method sets no DataContext, so the caller must supply one that carries these
 * properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen
{
    public partial class ProfilAnsicht : UserControl
    {
        /// <summary>
        /// Each call builds a new, independent tree and returns its root border; nothing is cached
        /// or shared between rows.
        /// </summary>
        internal static Control ErstelleNiederlassungsZeile()
        {
            var zeile = new Border();
            // The row's style classes track the two flags, so theme styles can restyle expired or
            // active rows without code here.
            Ressource(zeile, StyledElement.ThemeProperty, "PfZeile");
            zeile.BindClass("abgelaufen", new Binding("Daten.IstAbgelaufen"), null);
            zeile.BindClass("aktiv", new Binding("Daten.IstAktiv"), null);

            // The Auto column sizes to the 64-pixel icon frame, and the star column gives the
            // content all remaining width.
            var raster = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                }
            };
            zeile.Child = raster;

            var symbolRahmen = new Border
            {
                Width = 64,
                Height = 64,
                CornerRadius = new CornerRadius(12),
                VerticalAlignment = VerticalAlignment.Top
            };
            Ressource(symbolRahmen, Border.BackgroundProperty, "PsBrushInputBg");
            // Stretch.Uniform scales whatever geometry the resource supplies into the 30×30 box
            // while keeping its aspect ratio.
            var symbol = new Path
            {
                Width = 30,
                Height = 30,
                Stretch = Stretch.Uniform
            };
            Ressource(symbol, Shape.FillProperty, "PsBrushAccent");
            Ressource(symbol, Path.DataProperty, "PsIconLkw");
            symbolRahmen.Child = symbol;
            raster.Children.Add(symbolRahmen);

            // Sits in column 1; its left margin of 14 separates the text block from the icon
            // frame.
            var inhalt = new StackPanel { Margin = new Thickness(14, 0, 0, 0) };
            Grid.SetColumn(inhalt, 1);
            raster.Children.Add(inhalt);

            // The grid has no column definitions, so the name and the checkbox share one cell,
            // with the name on the left and the checkbox aligned right.
            var kopf = new Grid();
            inhalt.Children.Add(kopf);

            var name = new TextBlock
            {
                FontSize = 14,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Ressource(name, StyledElement.ThemeProperty, "PsBody");
            name.Bind(TextBlock.TextProperty, new Binding("Daten.Name"));
            kopf.Children.Add(name);

            var auswahl = new CheckBox
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Ressource(auswahl, StyledElement.ThemeProperty, "PsCheckBox");
            auswahl.Bind(ContentControl.ContentProperty, new Binding("Daten.AuswahlText"));
            // TwoWay makes ticking the box write IstAusgewaehlt back to the context, not just
            // display it.
            auswahl.Bind(ToggleButton.IsCheckedProperty, new Binding("IstAusgewaehlt") { Mode = BindingMode.TwoWay });
            kopf.Children.Add(auswahl);

            var hinweis = new TextBlock
            {
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            Ressource(hinweis, StyledElement.ThemeProperty, "PsMessname");
            // The same expiry flag that marks the row adds the "gefahr" class to the hint, so the
            // hint can be styled as a warning.
            hinweis.BindClass("gefahr", new Binding("Daten.IstAbgelaufen"), null);
            hinweis.Bind(TextBlock.TextProperty, new Binding("Daten.Hinweis"));
            inhalt.Children.Add(hinweis);

            // Each button carries an 8-pixel right and bottom margin, so items keep their gaps
            // when the panel wraps them onto a new line.
            var aktionen = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            inhalt.Children.Add(aktionen);

            var verlaengern = new Button
            {
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(12, 5)
            };
            Ressource(verlaengern, StyledElement.ThemeProperty, "PsPrimaryButton");
            verlaengern.Bind(ContentControl.ContentProperty, new Binding("Daten.VerlaengernText"));
            verlaengern.Bind(Button.CommandProperty, new Binding("VerlaengernCommand"));
            // The renew button is shown only while the expiry flag is true; the bool binds
            // directly to IsVisible.
            verlaengern.Bind(Visual.IsVisibleProperty, new Binding("Daten.IstAbgelaufen"));
            aktionen.Children.Add(verlaengern);

            var aktivieren = new Button
            {
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(12, 5)
            };
            Ressource(aktivieren, StyledElement.ThemeProperty, "PsQuietButton");
            aktivieren.Bind(ContentControl.ContentProperty, new Binding("Daten.AktivierenText"));
            aktivieren.Bind(Button.CommandProperty, new Binding("AktivierenCommand"));
            aktivieren.Bind(Visual.IsVisibleProperty, new Binding("Daten.KannAktivieren"));
            aktionen.Children.Add(aktivieren);

            // The city picker and its button are grouped here so the tooltip and the KannVerlegen
            // visibility apply to both together.
            var verlegen = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 8, 8)
            };
            verlegen.Bind(ToolTip.TipProperty, new Binding("VerlegenHinweis"));
            verlegen.Bind(Visual.IsVisibleProperty, new Binding("KannVerlegen"));
            aktionen.Children.Add(verlegen);

            var stadtAuswahl = new ComboBox { MinWidth = 150 };
            Ressource(stadtAuswahl, StyledElement.ThemeProperty, "PsComboBox");
            stadtAuswahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Staedte"));
            // TwoWay lets the picked city flow back into GewaehlteStadt, which VerlegenCommand can
            // then read.
            stadtAuswahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehlteStadt") { Mode = BindingMode.TwoWay });
            // Each item's shown text is its Kennung passed through the Anzeige.Stadt converter,
            // not the item's own ToString.
            stadtAuswahl.DisplayMemberBinding = new Binding("Kennung") { Converter = Anzeige.Stadt };
            verlegen.Children.Add(stadtAuswahl);

            var verlegenKnopf = new Button
            {
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(12, 5)
            };
            Ressource(verlegenKnopf, StyledElement.ThemeProperty, "PsQuietButton");
            verlegenKnopf.Bind(ContentControl.ContentProperty, new Binding("VerlegenText"));
            verlegenKnopf.Bind(Button.CommandProperty, new Binding("VerlegenCommand"));
            verlegen.Children.Add(verlegenKnopf);

            // This button only requests the sale through VerkaufAnfragenCommand; the actual sale
            // uses VerkaufenCommand in the confirmation panel below, which is visible only while
            // VerkaufBestaetigen is true.
            var verkaufen = new Button
            {
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(12, 5)
            };
            Ressource(verkaufen, StyledElement.ThemeProperty, "PsQuietButton");
            // The danger brush is bound after the quiet theme, so it colors only this button's
            // text.
            Ressource(verkaufen, TemplatedControl.ForegroundProperty, "PsBrushDanger");
            verkaufen.Bind(ContentControl.ContentProperty, new Binding("Daten.VerkaufenText"));
            verkaufen.Bind(Button.CommandProperty, new Binding("VerkaufAnfragenCommand"));
            verkaufen.Bind(Visual.IsVisibleProperty, new Binding("KannVerkaufen"));
            aktionen.Children.Add(verkaufen);

            var bestaetigung = new StackPanel { Margin = new Thickness(0, 2, 0, 0) };
            bestaetigung.Bind(Visual.IsVisibleProperty, new Binding("VerkaufBestaetigen"));
            inhalt.Children.Add(bestaetigung);

            var bestaetigungsText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            Ressource(bestaetigungsText, StyledElement.ThemeProperty, "PsMessname");
            bestaetigungsText.Bind(TextBlock.TextProperty, new Binding("Daten.VerkaufHinweis"));
            bestaetigung.Children.Add(bestaetigungsText);

            var bestaetigungsKnoepfe = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 8, 0, 0)
            };
            bestaetigung.Children.Add(bestaetigungsKnoepfe);

            var abbrechen = new Button
            {
                Padding = new Thickness(14, 5),
                Margin = new Thickness(0, 0, 10, 0)
            };
            Ressource(abbrechen, StyledElement.ThemeProperty, "PsQuietButton");
            // The text extension is evaluated here with no service provider, and Setze decides
            // whether its result is bound or assigned once.
            Setze(abbrechen, ContentControl.ContentProperty, new TextExtension("Abbrechen").ProvideValue(null!));
            abbrechen.Bind(Button.CommandProperty, new Binding("VerkaufAbbrechenCommand"));
            bestaetigungsKnoepfe.Children.Add(abbrechen);

            var endgueltigVerkaufen = new Button { Padding = new Thickness(14, 5) };
            Ressource(endgueltigVerkaufen, StyledElement.ThemeProperty, "PsGefahrButton");
            Setze(endgueltigVerkaufen, ContentControl.ContentProperty, new TextExtension("Verkaufen").ProvideValue(null!));
            endgueltigVerkaufen.Bind(Button.CommandProperty, new Binding("VerkaufenCommand"));
            bestaetigungsKnoepfe.Children.Add(endgueltigVerkaufen);

            return zeile;
        }

        /// <summary>
        /// GetResourceObservable looks the key up from the control and its ancestors and pushes a
        /// new value whenever the resolution changes, for example once the control joins the tree
        /// or the theme switches.
        /// </summary>
        private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }

        private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            // A binding result is attached as a live binding; any other value, null included, is
            // stored directly with SetValue.
            if (wert is BindingBase bindung)
                ziel.Bind(eigenschaft, bindung);
            else
                ziel.SetValue(eigenschaft, wert);
        }
    }
}
