/*
 * Builds the controls of a phone view in code: a call card and a message text, both filled by
 * bindings to properties of the current data context. The call card stacks four text lines and a
 * row of two buttons. The button row is shown only while IstOffen is true. Each button takes its
 * command from the card's data context, but its enabled state from Verbindung.IstAktiv on the
 * enclosing UserControl's data context. Styles are looked up by resource key through Thema.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyAnsicht : UserControl
    {
        private Control BaueAnrufKarte()
        {
            // Columns "*,10,*" make two equal halves with a 10-pixel gap between them, so the
            // buttons go in columns 0 and 2.
            var knoepfe = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,10,*"),
                Margin = new Thickness(0, 12, 0, 0),
                [!Visual.IsVisibleProperty] = new Binding("IstOffen"),
            };
            knoepfe.Children.Add(BaueKnopf("PsPrimaryButton", "Annehmen", "AnnehmenCommand", 0));
            knoepfe.Children.Add(BaueKnopf("PsQuietButton", "Ablehnen", "AblehnenCommand", 2));

            var inhalt = new StackPanel();
            inhalt.Children.Add(new TextBlock
            {
                Theme = Thema("PsBody"),
                FontWeight = FontWeight.SemiBold,
                [!TextBlock.TextProperty] = new Binding("Titel"),
            });
            inhalt.Children.Add(new TextBlock
            {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(0, 2, 0, 0),
                [!TextBlock.TextProperty] = new Binding("Rufnummer"),
            });
            inhalt.Children.Add(new TextBlock
            {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(0, 6, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("Beschreibung"),
            });
            inhalt.Children.Add(new TextBlock
            {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(0, 6, 0, 0),
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("Hinweis"),
            });
            inhalt.Children.Add(knoepfe);

            return new Border
            {
                Theme = Thema("Handykarte"),
                Child = inhalt,
            };
        }

        private Control BaueMeldungstext()
        {
            return new TextBlock
            {
                Theme = Thema("PsBody"),
                Margin = new Thickness(4, 10, 4, 10),
                [!TextBlock.TextProperty] = new Binding("Text"),
            };
        }

        private Button BaueKnopf(string thema, string text, string befehl, int spalte)
        {
            var knopf = new Button
            {
                Theme = Thema(thema),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(10),
                [!InputElement.IsEnabledProperty] = new Binding("DataContext.Verbindung.IstAktiv")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl),
                    },
                },
                [!Button.CommandProperty] = new Binding(befehl),
            };
            Grid.SetColumn(knopf, spalte);

            // TextExtension gets no service provider here. If it yields a binding, the label is
            // bound; otherwise the returned value is set directly as content.
            var beschriftung = new TextExtension(text).ProvideValue(null!);
            if (beschriftung is BindingBase bindung)
                knopf.Bind(ContentControl.ContentProperty, bindung);
            else
                knopf.Content = beschriftung;

            return knopf;
        }

        /// <summary>
        /// A missing key, or a resource that is not a ControlTheme, gives null through the as cast,
        /// so the control keeps its default theme.
        /// </summary>
        private ControlTheme? Thema(string schluessel) => this.FindResource(schluessel) as ControlTheme;
    }

}
