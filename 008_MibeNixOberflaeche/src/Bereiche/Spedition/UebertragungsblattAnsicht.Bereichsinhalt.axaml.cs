/*
 * Builds in code the view for one collapsible selection section and returns its root panel.
 * Build_12 creates each control, sets layout values directly and binds content, visibility and
 * commands to named properties of the data context. Themes and templates are assigned through
 * SetzeRessource, which ties a property to a named resource instead of a fixed object. The header
 * and list show while Liste is true, and a separate single entry below shows while Einzeln is
 * true.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht : UserControl
{
    private partial class XamlClosure_56
    {
        /// <summary>
        /// The root holds two parts that show and hide on their own: the section with header and
        /// list, and the single-entry border. The bottom margin leaves 8 units below the whole
        /// block.
        /// </summary>
        public static object Build_12(IServiceProvider? serviceProvider)
        {
            var wurzel = new StackPanel();
            wurzel.Margin = new Thickness(0, 0, 0, 8);

            var bereich = new StackPanel();
            wurzel.Children.Add(bereich);
            // Hiding this panel hides the header and list together, while the single-entry border,
            // a sibling under the root, follows only Einzeln.
            bereich.Bind(Visual.IsVisibleProperty, new Binding("Liste"));

            var kopfRaster = new Grid();
            bereich.Children.Add(kopfRaster);
            // The star column gives the toggle button all the width left after the two Auto-sized
            // buttons in columns 1 and 2.
            kopfRaster.ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto");

            // Kopfzeile zum Auf- und Zuklappen
            var klappKnopf = new Button();
            kopfRaster.Children.Add(klappKnopf);
            Grid.SetColumn(klappKnopf, 0);
            SetzeRessource(klappKnopf, StyledElement.ThemeProperty, "PsKlappzeile");
            klappKnopf.Padding = new Thickness(10, 7, 10, 7);
            klappKnopf.Bind(Button.CommandProperty, new Binding("KlappCommand"));

            var klappRaster = new Grid();
            klappKnopf.Content = klappRaster;
            klappRaster.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");

            var pfeil = new Path();
            klappRaster.Children.Add(pfeil);
            Grid.SetColumn(pfeil, 0);
            SetzeRessource(pfeil, StyledElement.ThemeProperty, "PsKlapppfeil");
            // The "offen" class is present only while Aufgeklappt is true, so the arrow's theme
            // can style the open and closed states differently.
            pfeil.BindClass("offen", new Binding("Aufgeklappt"), null!);
            pfeil.Margin = new Thickness(0, 0, 10, 0);

            var titel = new TextBlock();
            klappRaster.Children.Add(titel);
            Grid.SetColumn(titel, 1);
            titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
            SetzeRessource(titel, StyledElement.ThemeProperty, "PsBody");
            titel.FontSize = 12.5;
            titel.FontWeight = FontWeight.SemiBold;
            titel.VerticalAlignment = VerticalAlignment.Center;

            var zaehlerChip = new Border();
            klappRaster.Children.Add(zaehlerChip);
            Grid.SetColumn(zaehlerChip, 2);
            SetzeRessource(zaehlerChip, StyledElement.ThemeProperty, "PsZaehlerchip");

            var zaehlerText = new TextBlock();
            zaehlerChip.Child = zaehlerText;
            SetzeRessource(zaehlerText, StyledElement.ThemeProperty, "PsZaehlertext");
            zaehlerText.Bind(TextBlock.TextProperty, new Binding("Zaehler"));

            // Alle auswählen
            var alleKnopf = new Button();
            kopfRaster.Children.Add(alleKnopf);
            Grid.SetColumn(alleKnopf, 1);
            SetzeRessource(alleKnopf, StyledElement.ThemeProperty, "PsQuietButton");
            alleKnopf.Padding = new Thickness(12, 0, 12, 0);
            alleKnopf.Margin = new Thickness(8, 0, 0, 0);
            // TextExtension may yield a binding or a plain value, and SetzeInhalt handles both.
            SetzeInhalt(alleKnopf, new TextExtension("Alle").ProvideValue(serviceProvider!));
            alleKnopf.Bind(Button.CommandProperty, new Binding("AlleCommand"));

            // Keine auswählen
            var keineKnopf = new Button();
            kopfRaster.Children.Add(keineKnopf);
            Grid.SetColumn(keineKnopf, 2);
            SetzeRessource(keineKnopf, StyledElement.ThemeProperty, "PsQuietButton");
            keineKnopf.Padding = new Thickness(12, 0, 12, 0);
            keineKnopf.Margin = new Thickness(6, 0, 0, 0);
            SetzeInhalt(keineKnopf, new TextExtension("Keine").ProvideValue(serviceProvider!));
            keineKnopf.Bind(Button.CommandProperty, new Binding("KeineCommand"));

            var liste = new ListBox();
            bereich.Children.Add(liste);
            liste.Margin = new Thickness(0, 6, 0, 0);
            // Long lists scroll vertically within 300 units, and because horizontal scrolling is
            // disabled, rows are held to the list's width.
            liste.MaxHeight = 300;
            liste.Background = Brushes.Transparent;
            liste.BorderThickness = new Thickness(0, 0, 0, 0);
            liste.Padding = new Thickness(0, 0, 0, 0);
            ScrollViewer.SetHorizontalScrollBarVisibility(liste, ScrollBarVisibility.Disabled);
            SetzeRessource(liste, ItemsControl.ItemContainerThemeProperty, "UeZeile");
            SetzeRessource(liste, ItemsControl.ItemTemplateProperty, "UeWahlzeile");
            liste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Posten"));
            // Collapsing hides only the list, and the header with title, count and the Alle and
            // Keine buttons stays visible.
            liste.Bind(Visual.IsVisibleProperty, new Binding("Aufgeklappt"));

            // Einzelanzeige unterhalb des Bereichs
            var einzelRahmen = new Border();
            wurzel.Children.Add(einzelRahmen);
            einzelRahmen.Padding = new Thickness(0, 6, 0, 2);
            einzelRahmen.Bind(Visual.IsVisibleProperty, new Binding("Einzeln"));

            var einzelInhalt = new ContentControl();
            einzelRahmen.Child = einzelInhalt;
            einzelInhalt.Bind(ContentControl.ContentProperty, new Binding("Schalter"));
            // Uses the same UeWahlzeile template as the list rows, so the single Schalter entry is
            // drawn like a row.
            SetzeRessource(einzelInhalt, ContentControl.ContentTemplateProperty, "UeWahlzeile");

            return wurzel;
        }

        private static void SetzeRessource(StyledElement ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            // Binding to the resource observable lets the property resolve once the element can
            // reach the resource through its parents, and update if that resource changes.
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }

        private static void SetzeInhalt(ContentControl ziel, object? wert)
        {
            // A binding is attached so the content follows its source. Any other value, null
            // included, is set once.
            if (wert is BindingBase bindung)
            {
                ziel.Bind(ContentControl.ContentProperty, bindung);
            }
            else
            {
                ziel.Content = wert;
            }
        }
    }
}
