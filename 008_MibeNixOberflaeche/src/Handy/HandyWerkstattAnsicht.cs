/*
 * Builds in code the visual tree for one order card on the phone workshop page, serving as the
 * template for a single list item. BaueKarte nests a themed Border, a vertical StackPanel and a
 * three-column header grid. It then binds each element by name to properties of the card's
 * DataContext, which is the list item. Some bindings instead reach outside the item: the company
 * plate's visibility reads the HandyWerkstattAnsicht ancestor's DataContext, and the cancel
 * button's enabled state and command read the nearest ItemsControl's DataContext. Setze applies a
 * value that may be either a binding or a plain value.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using MibeNix.Contracts;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;
using System;
using Anzeige = MibeNix.Oberflaeche.Bausteine.Anzeige;

namespace MibeNix.Oberflaeche.Handy
{
    /// <summary>
    /// Handyseite „Meine Werkstatt“ — kompakte Listenkarten.
    /// </summary>
    public partial class HandyWerkstattAnsicht : UserControl
    {
        /// <summary>
        /// Returns a new card on every call. Its bindings have no source until the card receives a
        /// DataContext exposing the bound names (Bild, Vertrag.Name, Niederlassung, Zeitpunkt,
        /// Kostentext and so on). Each FindResource lookup that misses yields null through the "as"
        /// cast, which leaves that property at its default.
        /// </summary>
        private Control BaueKarte()
        {
            var karte = new Border
            {
                Theme = this.FindResource("Handykarte") as ControlTheme
            };

            var inhalt = new StackPanel();
            karte.Child = inhalt;

            // Auto,*,Auto puts the image in column 0 and the price in column 2, both sized to
            // content. The middle text column takes the remaining width, which lets the title wrap
            // instead of pushing the price off the card.
            var kopf = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };
            inhalt.Children.Add(kopf);

            var bild = new Image
            {
                Width = 44,
                Height = 44,
                Stretch = Stretch.Uniform,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 12, 0)
            };
            // The raw Bild value passes through the HwTeilebild converter from resources before
            // becoming the image source. If that key is missing, the converter is null and the
            // value is bound unconverted.
            bild.Bind(Image.SourceProperty, new Binding("Bild")
            {
                Converter = this.FindResource("HwTeilebild") as IValueConverter
            });
            kopf.Children.Add(bild);

            var mitte = new StackPanel();
            Grid.SetColumn(mitte, 1);
            kopf.Children.Add(mitte);

            var schild = new Border
            {
                Margin = new Thickness(0, 0, 0, 4),
                HorizontalAlignment = HorizontalAlignment.Left,
                Theme = this.FindResource("PsFirmenschild") as ControlTheme
            };
            // BindClass adds the "bus" style class while Busherkunft is true, so the theme can
            // restyle the plate. The text at 83 gets the same class so both stay in step.
            schild.BindClass("bus", new Binding("Busherkunft"), null);
            // Visibility comes from the page's DataContext rather than the item. One switch
            // therefore shows or hides the plate on every card at once.
            schild.Bind(Visual.IsVisibleProperty, new Binding("DataContext.ZeigeFirmenschild")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(HandyWerkstattAnsicht)
                }
            });

            var schildText = new TextBlock
            {
                Theme = this.FindResource("PsFirmenschildText") as ControlTheme
            };
            schildText.BindClass("bus", new Binding("Busherkunft"), null);
            schildText.Bind(TextBlock.TextProperty, new Binding("Firmenschild"));
            schild.Child = schildText;
            mitte.Children.Add(schild);

            var titel = new TextBlock
            {
                Theme = this.FindResource("PsBody") as ControlTheme,
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            // The title is built from three Runs (name, connector word, city) so that each part
            // can bind separately while still wrapping as one text.
            var bezeichnung = new Run();
            bezeichnung.Bind(Run.TextProperty, new Binding("Vertrag.Name") { Mode = BindingMode.OneWay });
            titel.Inlines!.Add(bezeichnung);
            var nach = new Run();
            // ProvideValue may return either a binding or a finished value, and Setze picks Bind
            // or SetValue to match. The connector text therefore works either way.
            Setze(nach, Run.TextProperty, new TextExtension(" nach ").ProvideValue(null!));
            titel.Inlines!.Add(nach);
            var zielort = new Run();
            // Niederlassung is shown only after conversion by Anzeige.Stadt.
            zielort.Bind(Run.TextProperty, new Binding("Niederlassung")
            {
                Mode = BindingMode.OneWay,
                Converter = Anzeige.Stadt
            });
            titel.Inlines!.Add(zielort);
            mitte.Children.Add(titel);

            var zeile = new TextBlock
            {
                Theme = this.FindResource("Klein") as ControlTheme,
                Margin = new Thickness(0, 2, 0, 0)
            };
            var zeitpunkt = new Run();
            zeitpunkt.Bind(Run.TextProperty, new Binding("Zeitpunkt") { Mode = BindingMode.OneWay });
            zeile.Inlines!.Add(zeitpunkt);
            // The separator between time and quantity is a fixed literal set directly, not passed
            // through TextExtension.
            zeile.Inlines!.Add(new Run { Text = " · " });
            var menge = new Run();
            menge.Bind(Run.TextProperty, new Binding("Vertrag.Menge") { Mode = BindingMode.OneWay });
            zeile.Inlines!.Add(menge);
            mitte.Children.Add(zeile);

            var preis = new TextBlock
            {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Theme = this.FindResource("PsBody") as ControlTheme,
                FontWeight = FontWeight.SemiBold
            };
            Grid.SetColumn(preis, 2);
            preis.Bind(TextBlock.TextProperty, new Binding("Kostentext"));
            kopf.Children.Add(preis);

            var hinweis = new TextBlock
            {
                Theme = this.FindResource("PsBody") as ControlTheme,
                Margin = new Thickness(0, 8, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                Foreground = this.FindResource("PsBrushAccent") as IBrush
            };
            hinweis.Bind(TextBlock.TextProperty, new Binding("Fahrauftrag"));
            // Both notice lines bind visibility to ZeigeFahrauftrag, so they appear and disappear
            // together.
            hinweis.Bind(Visual.IsVisibleProperty, new Binding("ZeigeFahrauftrag"));
            inhalt.Children.Add(hinweis);

            var hinweisDetail = new TextBlock
            {
                Theme = this.FindResource("Klein") as ControlTheme,
                Margin = new Thickness(0, 2, 0, 0)
            };
            hinweisDetail.Bind(TextBlock.TextProperty, new Binding("Frachttext"));
            hinweisDetail.Bind(Visual.IsVisibleProperty, new Binding("ZeigeFahrauftrag"));
            inhalt.Children.Add(hinweisDetail);

            var fortschritt = new StackPanel
            {
                Margin = new Thickness(0, 8, 0, 0)
            };
            fortschritt.Bind(Visual.IsVisibleProperty, new Binding("MitBalken"));
            inhalt.Children.Add(fortschritt);

            // The range 0 to 100 treats Fortschritt as a percentage; a value of 40 fills 40% of
            // the bar. 0x1AFFFFFF is an ARGB colour: white at alpha 0x1A, which is 26 of 255,
            // roughly 10% opacity.
            var balken = new ProgressBar
            {
                Height = 6,
                CornerRadius = new CornerRadius(2),
                Minimum = 0,
                Maximum = 100,
                BorderThickness = new Thickness(0),
                Background = new ImmutableSolidColorBrush(0x1AFFFFFF),
                Foreground = this.FindResource("PsBrushAccent") as IBrush
            };
            balken.Bind(RangeBase.ValueProperty, new Binding("Fortschritt") { Mode = BindingMode.OneWay });
            fortschritt.Children.Add(balken);

            var fortschrittText = new TextBlock
            {
                Theme = this.FindResource("Klein") as ControlTheme,
                Margin = new Thickness(0, 4, 0, 0)
            };
            fortschrittText.Bind(TextBlock.TextProperty, new Binding("Balkentext"));
            fortschritt.Children.Add(fortschrittText);

            var abbrechen = new Button
            {
                Theme = this.FindResource("PsQuietButton") as ControlTheme,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(12, 10, 12, 10)
            };
            Setze(abbrechen, ContentControl.ContentProperty, new TextExtension("Bestellung abbrechen").ProvideValue(null!));
            abbrechen.Bind(Visual.IsVisibleProperty, new Binding("ZeigeAbbrechen"));
            // The button is disabled while Laedt on the ItemsControl's DataContext is true, with
            // BoolConverters.Not inverting it. This depends on the card sitting inside an
            // ItemsControl; without one, the ancestor lookup finds nothing.
            abbrechen.Bind(InputElement.IsEnabledProperty, new Binding("DataContext.Laedt")
            {
                Converter = BoolConverters.Not,
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // The command is taken from the list's DataContext, so one command serves every card.
            abbrechen.Bind(Button.CommandProperty, new Binding("DataContext.BrichAbCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // An empty Binding passes the card's own DataContext, the item itself, as the
            // parameter. This tells the shared command which order to cancel.
            abbrechen.Bind(Button.CommandParameterProperty, new Binding());
            inhalt.Children.Add(abbrechen);

            return karte;
        }

        /// <summary>
        /// A BindingBase is attached with Bind. Anything else, including null, is written directly
        /// with SetValue.
        /// </summary>
        private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            if (wert is BindingBase bindung)
            {
                ziel.Bind(eigenschaft, bindung);
            }
            else
            {
                ziel.SetValue(eigenschaft, wert);
            }
        }
    }
}
