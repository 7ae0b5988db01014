/*
 * Builds the card, hint and heading control themes and a data template for entries, all in code
 * rather than markup. Every named style is looked up by key through Thema, so it resolves against
 * the resources reachable from this control at call time. Each entry becomes a title, a subtitle
 * and two equal-width buttons. The buttons take their command from this view's DataContext and
 * pass the entry itself as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyMitgliederAnsicht : UserControl
    {
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Card style for Border: inner padding, a 10 px gap below each card and rounded corners.
        /// The two brushes are read through FindResource when this method runs.
        /// </summary>
        private ControlTheme KartenThema()
        {
            return new ControlTheme(typeof(Border))
            {
                Setters =
                {
                    new Setter(Decorator.PaddingProperty, new Thickness(14, 12, 14, 12)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 10)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
                    new Setter(Border.BackgroundProperty, this.FindResource("PsBrushSidebar")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, this.FindResource("PsBrushBorder"))
                }
            };
        }

        /// <summary>
        /// Extends the "PsMessname" theme. If that key yields no ControlTheme, BasedOn is null and
        /// only these two setters apply.
        /// </summary>
        private ControlTheme HinweisThema()
        {
            return new ControlTheme(typeof(TextBlock))
            {
                BasedOn = Thema("PsMessname"),
                Setters =
                {
                    new Setter(TextBlock.FontSizeProperty, 12.5),
                    new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)
                }
            };
        }

        private ControlTheme UeberschriftThema()
        {
            return new ControlTheme(typeof(TextBlock))
            {
                BasedOn = Thema("Klein"),
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 12, 0, 5))
                }
            };
        }

        private IDataTemplate AnfragenVorlage()
        {
            // The entry and scope arguments are unused. The built controls get their values by
            // binding to the inherited DataContext, which the template host sets to the entry.
            return new FuncDataTemplate<object>((eintrag, bereich) => BaueAnfrage());
        }

        private Control BaueAnfrage()
        {
            var name = new TextBlock
            {
                Theme = Thema("PsBody"),
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            name.Bind(TextBlock.TextProperty, new Binding("Ueberschrift"));

            var hinweis = new TextBlock
            {
                Theme = Thema("Klein")
            };
            hinweis.Bind(TextBlock.TextProperty, new Binding("Untertitel"));

            var annehmen = BaueKnopf("PsPrimaryButton", "Annehmen", "NimmAnfrageAnCommand");
            var ablehnen = BaueKnopf("PsQuietButton", "Ablehnen", "LehneAnfrageAbCommand");
            // The accept button stays in the default column 0. Column 1 is a fixed 10 px gap, so
            // the two star columns split the remaining width equally.
            Grid.SetColumn(ablehnen, 2);

            var knoepfe = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(10, GridUnitType.Pixel),
                    new ColumnDefinition(1, GridUnitType.Star)
                },
                Margin = new Thickness(0, 10, 0, 0),
                Children = { annehmen, ablehnen }
            };

            return new StackPanel
            {
                Margin = new Thickness(0, 8, 0, 0),
                Children = { name, hinweis, knoepfe }
            };
        }

        private Button BaueKnopf(string thema, string text, string befehl)
        {
            var knopf = new Button
            {
                Theme = Thema(thema),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(10)
            };

            // The extension may return a binding or a plain value, and both are handled. Passing
            // null means no service provider is available to it.
            var inhalt = new TextExtension(text).ProvideValue(null);
            if (inhalt is BindingBase textBindung)
            {
                knopf.Bind(ContentControl.ContentProperty, textBindung);
            }
            else
            {
                knopf.Content = inhalt;
            }

            // Inside the template, DataContext is the entry, so the command is reached through the
            // nearest HandyMitgliederAnsicht ancestor's DataContext instead.
            knopf.Bind(Button.CommandProperty, new Binding("DataContext." + befehl)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(HandyMitgliederAnsicht)
                }
            });
            // A binding with no path targets the current DataContext, so the command receives the
            // entry object.
            knopf.Bind(Button.CommandParameterProperty, new Binding());
            return knopf;
        }

        private ControlTheme Thema(string schluessel)
        {
            // The as-cast yields null when the key resolves to nothing usable as a ControlTheme,
            // and callers then assign that null.
            return this.FindResource(schluessel) as ControlTheme;
        }
    }
}
