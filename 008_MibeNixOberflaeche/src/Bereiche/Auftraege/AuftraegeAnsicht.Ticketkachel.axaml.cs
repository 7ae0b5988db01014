/*
 * Builds the whole visual tree of one ticket-shaped order tile in code: a clickable button that
 * wraps a bordered grid, with the route and key figures on the left and a tear-off stub on the
 * right. Themes, fonts and brushes are bound to resource observables through Ressource rather than
 * read once. The look that depends on the order's state comes from style classes, which
 * Zustandsklasse switches on and off through bindings on Zeile.Zustand. Clicking the tile runs the
 * enclosing view's OeffneCommand and passes the tile's own item as the parameter.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class AuftraegeAnsicht : UserControl
{
    private partial class Ticketkachel
    {
        /// <summary>
        /// Builds the element tree for one order tile in code; the returned button's DataContext is
        /// the list item, which exposes VonKuerzel, NachKuerzel and a Zeile property that most
        /// bindings below read from.
        /// </summary>
        public static object Baue(IServiceProvider dienste)
        {
            // The fixed width gives every tile the same size, and the right and bottom margins
            // leave a 14-pixel gap to neighbouring tiles.
            var knopf = new Button
            {
                Width = 358,
                Margin = new Thickness(0, 0, 14, 14),
            };
            Ressource(knopf, StyledElement.ThemeProperty, "PsHuelle");
            // The tile's DataContext is the list item, so the command is found by walking up to
            // the nearest UserControl and reading OeffneCommand from that control's DataContext.
            knopf[!Button.CommandProperty] = new Binding("DataContext.OeffneCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            };
            // A Binding with no path yields the DataContext itself, so the command receives this
            // tile's list item.
            knopf[!Button.CommandParameterProperty] = new Binding();

            var rahmen = new Border();
            Ressource(rahmen, StyledElement.ThemeProperty, "Ticketrahmen");
            knopf.Content = rahmen;

            // The left column takes whatever width is left, while the stub column is fixed at 104
            // pixels.
            var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,104") };
            rahmen.Child = raster;

            // Linker Teil: Strecke und Eckdaten
            var inhalt = new StackPanel { Margin = new Thickness(18, 14, 16, 14) };
            Grid.SetColumn(inhalt, 0);
            raster.Children.Add(inhalt);

            // The two star columns share the route width equally, so the start and the destination
            // each get half of what the vehicle icon's Auto column leaves over.
            var strecke = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*") };
            inhalt.Children.Add(strecke);

            var start = new StackPanel();
            Grid.SetColumn(start, 0);
            strecke.Children.Add(start);

            var startKuerzel = new TextBlock { FontSize = 24, FontWeight = FontWeight.Bold };
            Ressource(startKuerzel, TextBlock.FontFamilyProperty, "PsFontDisplay");
            Ressource(startKuerzel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            startKuerzel[!TextBlock.TextProperty] = new Binding("VonKuerzel");
            start.Children.Add(startKuerzel);

            // Ellipsis trimming keeps a long city name inside its half of the route grid instead
            // of pushing into the icon.
            var startStadt = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            Ressource(startStadt, StyledElement.ThemeProperty, "PsMessname");
            startStadt[!TextBlock.TextProperty] = new Binding("Zeile.SourceCity") { Converter = Anzeige.Stadt };
            start.Children.Add(startStadt);

            var fahrzeug = new Path
            {
                Width = 22,
                Height = 22,
                Margin = new Thickness(8, 0, 8, 0),
                Stretch = Stretch.Uniform,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(fahrzeug, 1);
            fahrzeug.Classes.Add("fahrzeugart");
            // No geometry is set on this Path here, so its shape comes from styles that match
            // "fahrzeugart" and, while Zeile.Busfahrt is true, the added "bus" class.
            fahrzeug.BindClass("bus", new Binding("Zeile.Busfahrt"), null!);
            Ressource(fahrzeug, Shape.FillProperty, "PsBrushTextQuiet");
            strecke.Children.Add(fahrzeug);

            // Right alignment pins the destination block to the far edge, mirroring the
            // left-aligned start block.
            var ziel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetColumn(ziel, 2);
            strecke.Children.Add(ziel);

            var zielKuerzel = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                FontSize = 24,
                FontWeight = FontWeight.Bold,
            };
            Ressource(zielKuerzel, TextBlock.FontFamilyProperty, "PsFontDisplay");
            Ressource(zielKuerzel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            zielKuerzel[!TextBlock.TextProperty] = new Binding("NachKuerzel");
            ziel.Children.Add(zielKuerzel);

            var zielStadt = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            Ressource(zielStadt, StyledElement.ThemeProperty, "PsMessname");
            zielStadt[!TextBlock.TextProperty] = new Binding("Zeile.DestinationCity") { Converter = Anzeige.Stadt };
            ziel.Children.Add(zielStadt);

            // Number, distance and company share one trimmed line, separated by middle dots, so an
            // overlong company name is cut off first.
            var eckdaten = new TextBlock
            {
                Margin = new Thickness(0, 10, 0, 0),
                FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Inlines = new InlineCollection
                {
                    new Run { [!Run.TextProperty] = new Binding("Nummer") },
                    " ",
                    new Run { Text = "·" },
                    " ",
                    new Run
                    {
                        [!Run.TextProperty] = new Binding("Zeile.StreckenKm")
                        {
                            StringFormat = (string)new TextExtension("{0:N0} km").ProvideValue(dienste),
                        },
                    },
                    " ",
                    new Run { Text = "·" },
                    " ",
                    new Run { [!Run.TextProperty] = new Binding("Zeile.SourceCompany") },
                },
            };
            Ressource(eckdaten, StyledElement.ThemeProperty, "PsMessname");
            inhalt.Children.Add(eckdaten);

            // Gestrichelte Abrisskante zwischen Ticket und Stummel
            var kante = new Line
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 12, 0, 12),
                StartPoint = new Point(0.75, 0),
                StrokeThickness = 1.5,
                StrokeDashArray = new AvaloniaList<double> { 3, 3 },
                Opacity = 0.35,
            };
            // The line sits right-aligned in the content column, which puts it on the border
            // between the ticket and the stub.
            Grid.SetColumn(kante, 0);
            // The nearest ancestor Grid is raster, so the dashed line's end point follows the
            // tile's height through the Abrisskante converter and stretches as the tile grows.
            kante[!Line.EndPointProperty] = new Binding("Bounds.Height")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Grid) },
                Converter = Abrisskante,
            };
            Ressource(kante, Shape.StrokeProperty, "PsBrushTextQuiet");
            raster.Children.Add(kante);

            // Rechter Stummel: Zustand, Preis und Datum
            var stummel = new Border();
            Grid.SetColumn(stummel, 1);
            Ressource(stummel, StyledElement.ThemeProperty, "Stummel");
            // The stub carries only three state classes; a paused order leaves the stub in its
            // base theme.
            Zustandsklasse(stummel, "faehrt", "Fährt");
            Zustandsklasse(stummel, "abgerechnet", "Abgerechnet");
            Zustandsklasse(stummel, "abgebrochen", "Abgebrochen");
            raster.Children.Add(stummel);

            var stummelInhalt = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            stummel.Child = stummelInhalt;

            var zustand = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            Ressource(zustand, StyledElement.ThemeProperty, "Zustandstext");
            // The state text also gets "pausiert", so a paused order is styled on the word alone.
            Zustandsklasse(zustand, "faehrt", "Fährt");
            Zustandsklasse(zustand, "abgerechnet", "Abgerechnet");
            Zustandsklasse(zustand, "abgebrochen", "Abgebrochen");
            Zustandsklasse(zustand, "pausiert", "Pausiert");
            // The raw state value goes through Anzeige.Wort before it is shown, so the text and
            // the class checks read the same property.
            zustand[!TextBlock.TextProperty] = new Binding("Zeile.Zustand") { Converter = Anzeige.Wort };
            stummelInhalt.Children.Add(zustand);

            var preis = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
                FontSize = 15,
                FontWeight = FontWeight.SemiBold,
            };
            Ressource(preis, TextBlock.FontFamilyProperty, "PsFontDisplay");
            Ressource(preis, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            // N0 rounds to a whole number and adds group separators; for example, 1234.5 appears
            // as "1.235 €" under a German culture.
            preis[!TextBlock.TextProperty] = new Binding("Zeile.GrossIncome") { StringFormat = "{0:N0} €" };
            stummelInhalt.Children.Add(preis);

            var datum = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            Ressource(datum, StyledElement.ThemeProperty, "PsMessname");
            // Only the day and month appear; for example, 3 March is shown as "03.03." with no
            // year.
            datum[!TextBlock.TextProperty] = new Binding("Zeile.StartedAt") { StringFormat = "{0:dd.MM.}" };
            stummelInhalt.Children.Add(datum);

            return knopf;
        }

        /// <summary>
        /// Binding to the resource observable resolves the key from the control's place in the tree
        /// and updates the property when the resource changes, for example when the theme is
        /// switched.
        /// </summary>
        private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
            => ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));

        /// <summary>
        /// The class is on while Gleich.Wert, given Zeile.Zustand and the fixed state word as
        /// parameter, returns true; the null anchor leaves the binding without an explicit anchor.
        /// </summary>
        private static void Zustandsklasse(StyledElement ziel, string klasse, string zustand)
            => ziel.BindClass(klasse, new Binding("Zeile.Zustand") { Converter = Gleich.Wert, ConverterParameter = zustand }, null!);
    }
}
