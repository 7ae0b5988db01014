/*
 * Builds one list row in code: a check box for selecting the row sits beside a stack of wrapping
 * texts for its label, an optional hint, an error, and an optional partial-amount entry with its
 * currency and its own error. Each control binds by name to properties of the row's data context,
 * so the item must provide IstWaehlbar, IstAusgewaehlt, Bezeichnung, Hinweis, Fehler, Waehrung,
 * TeilbetragEingabe and the matching visibility flags. Themes are looked up as static resources
 * through the given service provider by Thema, and the caption's text goes through SetzeWert.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using System;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    public partial class UebertragungsblattAnsicht : UserControl
    {
        private partial class XamlClosure_56
        {
            /// <summary>
            /// Returns the finished Grid. The services must be able to resolve the named static
            /// resources and the TextExtension text.
            /// </summary>
            public static object Build_10(IServiceProvider services)
            {
                // The Auto column fits the check box, and the star column takes the remaining
                // width so the texts wrap inside it.
                var zeile = new Grid
                {
                    Margin = new Thickness(11, 0, 0, 8),
                    ColumnDefinitions = new ColumnDefinitions("Auto,*")
                };

                var auswahl = new CheckBox
                {
                    Theme = Thema(services, "PsCheckBox"),
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 2, 12, 0)
                };
                // When IstWaehlbar is false the box is disabled but still shows the current
                // IstAusgewaehlt value.
                auswahl.Bind(InputElement.IsEnabledProperty, new Binding("IstWaehlbar"));
                // TwoWay, so a click writes the new state back to IstAusgewaehlt on the item.
                auswahl.Bind(ToggleButton.IsCheckedProperty, new Binding("IstAusgewaehlt") { Mode = BindingMode.TwoWay });
                zeile.Children.Add(auswahl);

                var inhalt = new StackPanel();
                // Column 1 is the star column, so the texts sit to the right of the check box.
                Grid.SetColumn(inhalt, 1);
                zeile.Children.Add(inhalt);

                var bezeichnung = new TextBlock
                {
                    Theme = Thema(services, "PsBody"),
                    FontSize = 12.5,
                    TextWrapping = TextWrapping.Wrap
                };
                bezeichnung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
                inhalt.Children.Add(bezeichnung);

                var hinweis = new TextBlock
                {
                    Theme = Thema(services, "PsMessname"),
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap
                };
                hinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
                // The hint only takes space while HatHinweis is true.
                hinweis.Bind(Visual.IsVisibleProperty, new Binding("HatHinweis"));
                inhalt.Children.Add(hinweis);

                var fehler = new TextBlock
                {
                    Theme = Thema(services, "PsError"),
                    FontSize = 12,
                    TextWrapping = TextWrapping.Wrap
                };
                fehler.Bind(TextBlock.TextProperty, new Binding("Fehler"));
                fehler.Bind(Visual.IsVisibleProperty, new Binding("HatFehler"));
                inhalt.Children.Add(fehler);

                var teilbetrag = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 6, 0, 0)
                };
                // Hides caption, input and currency together when TeilbetragMoeglich is false.
                teilbetrag.Bind(Visual.IsVisibleProperty, new Binding("TeilbetragMoeglich"));
                inhalt.Children.Add(teilbetrag);

                var teilbetragBeschriftung = new TextBlock
                {
                    Theme = Thema(services, "PsMessname"),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 8, 0)
                };
                // TextExtension may hand back either a binding or a plain value, so SetzeWert is
                // used instead of a direct assignment.
                SetzeWert(teilbetragBeschriftung, TextBlock.TextProperty, new TextExtension("Teilbetrag").ProvideValue(services));
                teilbetrag.Children.Add(teilbetragBeschriftung);

                var teilbetragEingabe = new TextBox
                {
                    Theme = Thema(services, "PsTextBox"),
                    Width = 150
                };
                // TwoWay, so the typed text is written back to TeilbetragEingabe.
                teilbetragEingabe.Bind(TextBox.TextProperty, new Binding("TeilbetragEingabe") { Mode = BindingMode.TwoWay });
                teilbetrag.Children.Add(teilbetragEingabe);

                var einheit = new TextBlock
                {
                    Theme = Thema(services, "PsMessname"),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 0, 0)
                };
                einheit.Bind(TextBlock.TextProperty, new Binding("Waehrung"));
                teilbetrag.Children.Add(einheit);

                var teilbetragFehler = new TextBlock
                {
                    Theme = Thema(services, "PsError"),
                    FontSize = 12,
                    Margin = new Thickness(0, 4, 0, 0),
                    TextWrapping = TextWrapping.Wrap
                };
                teilbetragFehler.Bind(TextBlock.TextProperty, new Binding("TeilbetragFehler"));
                teilbetragFehler.Bind(Visual.IsVisibleProperty, new Binding("HatTeilbetragFehler"));
                // Added to inhalt rather than the teilbetrag panel, so its visibility depends only
                // on HatTeilbetragFehler.
                inhalt.Children.Add(teilbetragFehler);

                return zeile;
            }

            private static ControlTheme Thema(IServiceProvider services, string schluessel)
            {
                // The as cast yields null when the resource is not a ControlTheme, so the control
                // is then left without an explicit theme.
                return new StaticResourceExtension(schluessel).ProvideValue(services) as ControlTheme;
            }

            private static void SetzeWert(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object wert)
            {
                // A binding must be attached with Bind; passing it to SetValue would store the
                // binding object itself as the property value.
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
}
