/*
 * Builds a grid of four dashboard tiles in code: trips, kilometres and revenue, each with a
 * translated title, a coloured value and a comparison line, then a salary tile. The grid's column
 * count comes from a converter resource fed by two bindings. All other bindings read paths from
 * the data context the grid inherits. Themes, brushes and the converter are looked up as static
 * resources through the service provider passed in.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class DashboardAnsicht : UserControl
{
    private partial class XamlClosure_7
    {
        /// <summary>
        /// The UniformGrid fills its cells row by row in the order children are added, so the order
        /// of the four Add calls sets where each tile appears.
        /// </summary>
        public static object BaueFirmenkacheln(IServiceProvider serviceProvider)
        {
            var raster = new UniformGrid { Margin = new Thickness(0, 0, -14, 4) };

            // Besides the two bound values, the converter receives the string "spalten" as its
            // parameter.
            var spalten = new MultiBinding
            {
                Converter = Ressource(serviceProvider, "FahrtMass") as IMultiValueConverter,
                ConverterParameter = "spalten"
            };
            // Bindings are added in this order because the "FahrtMass" converter receives their
            // values by position: first the Tag of the nearest Grid ancestor, then Kachelspalten
            // from the data context.
            spalten.Bindings.Add(new Binding("Tag")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Grid) }
            });
            spalten.Bindings.Add(new Binding("Kachelspalten"));
            // The column count is recomputed whenever either the ancestor Grid's Tag or
            // Kachelspalten changes.
            raster.Bind(UniformGrid.ColumnsProperty, spalten);

            raster.Children.Add(Kachel(serviceProvider, "Fahrten heute", "PsBrushAccentBright",
                "FahrtenHeute", "FahrtenVergleich"));
            raster.Children.Add(Kachel(serviceProvider, "Kilometer heute", "PsBrushFahrt",
                "KmHeuteText", "KmVergleich"));
            raster.Children.Add(Kachel(serviceProvider, "Erlös heute", "PsBrushPause",
                "ErloesHeuteText", "ErloesVergleich"));

            // This is the only tile whose visibility is bound; it is hidden unless
            // ZeigeGehalt is true.
            var gehaltKachel = new Border { Theme = Ressource(serviceProvider, "Kachel") as ControlTheme };
            gehaltKachel.Bind(Visual.IsVisibleProperty, new Binding("ZeigeGehalt"));
            var gehaltStapel = new StackPanel();
            gehaltKachel.Child = gehaltStapel;

            var gehaltKopf = Textzeile(serviceProvider, "PsMessname");
            // The path goes through Gehalt. While that is null, the binding yields no
            // value and the line stays empty.
            gehaltKopf.Bind(TextBlock.TextProperty,
                new Binding("Gehalt.Kopf") { Mode = BindingMode.OneWay });
            gehaltStapel.Children.Add(gehaltKopf);

            // Unlike the value lines of the other tiles, this amount wraps, so long text breaks
            // onto further lines instead of staying on one.
            var gehaltBetrag = Textzeile(serviceProvider, "Kachelwert");
            gehaltBetrag.Foreground = Ressource(serviceProvider, "PsBrushAccent") as IBrush;
            gehaltBetrag.TextWrapping = TextWrapping.Wrap;
            gehaltBetrag.Bind(TextBlock.TextProperty,
                new Binding("Gehalt.Betragtext") { Mode = BindingMode.OneWay });
            gehaltStapel.Children.Add(gehaltBetrag);

            var gehaltZeile = Textzeile(serviceProvider, "PsMessname");
            gehaltZeile.Margin = new Thickness(0, 4, 0, 0);
            gehaltZeile.TextWrapping = TextWrapping.Wrap;
            gehaltZeile.Bind(TextBlock.TextProperty,
                new Binding("Gehalt.Zeile") { Mode = BindingMode.OneWay });
            gehaltStapel.Children.Add(gehaltZeile);

            raster.Children.Add(gehaltKachel);

            return raster;
        }

        /// <summary>
        /// Returns a themed Border with three stacked lines: title, value and comparison. titel
        /// goes through a TextExtension, wertPinsel is a brush resource key, and both path
        /// arguments are bindings on the data context that only read from it.
        /// </summary>
        private static Border Kachel(IServiceProvider serviceProvider, string titel, string wertPinsel,
            string wertPfad, string fortschrittPfad)
        {
            var kachel = new Border { Theme = Ressource(serviceProvider, "Kachel") as ControlTheme };
            var stapel = new StackPanel();
            kachel.Child = stapel;

            var kopf = Textzeile(serviceProvider, "PsMessname");
            // SetzeText is used because ProvideValue's result may be a binding or a plain value.
            SetzeText(kopf, new TextExtension(titel).ProvideValue(serviceProvider));
            stapel.Children.Add(kopf);

            var wert = Textzeile(serviceProvider, "Kachelwert");
            // If the resource is not an IBrush, the cast yields null and the Foreground is set to
            // null.
            wert.Foreground = Ressource(serviceProvider, wertPinsel) as IBrush;
            wert.Bind(TextBlock.TextProperty, new Binding(wertPfad) { Mode = BindingMode.OneWay });
            stapel.Children.Add(wert);

            var fortschritt = Textzeile(serviceProvider, "PsMessname");
            fortschritt.Margin = new Thickness(0, 2, 0, 0);
            fortschritt.Bind(TextBlock.TextProperty, new Binding(fortschrittPfad) { Mode = BindingMode.OneWay });
            stapel.Children.Add(fortschritt);

            return kachel;
        }

        /// <summary>
        /// A resource under the key that is not a ControlTheme gives a TextBlock with a null theme.
        /// </summary>
        private static TextBlock Textzeile(IServiceProvider serviceProvider, string thema)
        {
            return new TextBlock { Theme = Ressource(serviceProvider, thema) as ControlTheme };
        }

        /// <summary>
        /// A binding is attached so that the text follows it. Any other value is assigned directly,
        /// and a value that is not a string becomes null through the cast.
        /// </summary>
        private static void SetzeText(TextBlock block, object wert)
        {
            if (wert is BindingBase bindung)
                block.Bind(TextBlock.TextProperty, bindung);
            else
                block.Text = wert as string;
        }

        /// <summary>
        /// Each call resolves the key once at build time, as StaticResource does, so a resource
        /// replaced later is not picked up by the controls built here.
        /// </summary>
        private static object Ressource(IServiceProvider serviceProvider, string schluessel)
        {
            return new StaticResourceExtension(schluessel).ProvideValue(serviceProvider);
        }
    }
}
