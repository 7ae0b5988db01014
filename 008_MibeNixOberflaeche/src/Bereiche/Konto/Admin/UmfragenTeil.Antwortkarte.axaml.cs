/*
 * Builds, in code, one card for the survey admin view: a bordered vertical stack with a headline,
 * a copyable text, an optional quoted reply, an optional ticket badge, a row of move targets and
 * two action buttons. Content and visibility come from bindings on the card's DataContext, mostly
 * through its Text member. Both commands are looked up on the DataContext of the enclosing
 * UserControl and receive Text as their parameter. Every brush, font and theme goes through
 * Ressource, so the card restyles when the resources it resolves change.
 */
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.ViewModels;
public partial class UmfragenTeil : UserControl
{
    private partial class XamlClosure_31
    {
        /// <summary>
        /// Builds one answer card. The DataContext is expected to expose Text and Ziele, and the root
        /// UserControl's DataContext must expose AntworteAufUmfragetextCommand and MacheUmfrageticketCommand.
        /// </summary>
        public static object BaueAntwortkarte(IServiceProvider serviceProvider)
        {
            // The outer margin sits only at the bottom, so stacked cards are 8 pixels apart
            // without extra space above the first one.
            var karte = new Border
            {
                CornerRadius = new CornerRadius(12, 12, 12, 12),
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 8),
                BorderThickness = new Thickness(1, 1, 1, 1),
            };
            Ressource(karte, Border.BorderBrushProperty, "PsBrushBorder");
            Ressource(karte, Border.BackgroundProperty, "PsBrushSurfaceDicht");

            // Children appear top to bottom in the order they are added below, so the order of the
            // Add calls is the visual order of the card.
            var inhalt = new StackPanel();
            karte.Child = inhalt;

            // The headline stays on one line, and any overflow is cut with an ellipsis at
            // character level instead of wrapping.
            var ziel = new TextBlock
            {
                FontSize = 11.5,
                TextTrimming = TextTrimming.CharacterEllipsis,
                [!TextBlock.TextProperty] = new Binding("Text.Kopf"),
            };
            Ressource(ziel, TextBlock.FontFamilyProperty, "PsFont");
            Ressource(ziel, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            inhalt.Children.Add(ziel);

            // The selectable block lets the text be marked and copied. The binding is explicitly
            // one-way, so nothing flows back into Text.Text. Its look comes from the resource
            // theme, so no font or foreground is set here.
            var infoLink = new SelectableTextBlock
            {
                Margin = new Thickness(0, 4, 0, 0),
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("Text.Text") { Mode = BindingMode.OneWay },
            };
            Ressource(infoLink, StyledElement.ThemeProperty, "PsKopierbarLaut");
            inhalt.Children.Add(infoLink);

            // With wrapping on, MaxHeight 52 caps the reply at a few lines. Text beyond that
            // height ends in an ellipsis instead of making the card taller.
            var begruendungText = new TextBlock
            {
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                MaxHeight = 52,
                TextTrimming = TextTrimming.CharacterEllipsis,
                [!TextBlock.TextProperty] = new Binding("Text.Antwortzeile"),
            };
            Ressource(begruendungText, TextBlock.FontFamilyProperty, "PsFont");
            Ressource(begruendungText, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            // The 2-pixel left border only, in the accent brush, draws a quote bar beside the
            // reason. It is hidden when Text.HatAntwort is false.
            var begruendung = new Border
            {
                Margin = new Thickness(0, 6, 0, 0),
                Padding = new Thickness(8, 4, 8, 4),
                BorderThickness = new Thickness(2, 0, 0, 0),
                [!Visual.IsVisibleProperty] = new Binding("Text.HatAntwort"),
                Child = begruendungText,
            };
            Ressource(begruendung, Border.BorderBrushProperty, "PsBrushAccent");
            inhalt.Children.Add(begruendung);

            var kuratorNotizText = new TextBlock
            {
                FontSize = 11,
                [!TextBlock.TextProperty] = new Binding("Text.Tickettext"),
            };
            Ressource(kuratorNotizText, TextBlock.FontFamilyProperty, "PsFont");
            Ressource(kuratorNotizText, TextBlock.ForegroundProperty, "PsBrushAccentBright");
            // Left alignment keeps the badge only as wide as its text instead of stretching across
            // the card. The IsNotNull converter shows it only while Text.TicketId is non-null.
            var kuratorNotiz = new Border
            {
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(8, 1, 8, 1),
                Margin = new Thickness(0, 6, 0, 0),
                BorderThickness = new Thickness(1, 1, 1, 1),
                [!Visual.IsVisibleProperty] = new Binding("Text.TicketId") { Converter = Avalonia.Data.Converters.ObjectConverters.IsNotNull },
                Child = kuratorNotizText,
            };
            Ressource(kuratorNotiz, Border.BorderBrushProperty, "PsBrushAccent");
            inhalt.Children.Add(kuratorNotiz);

            // The caption is fixed text, not bound, so it still shows when Ziele is empty.
            var verschiebenTitel = new TextBlock
            {
                FontSize = 11,
                Margin = new Thickness(0, 8, 0, 4),
                Text = "Verschieben nach",
            };
            Ressource(verschiebenTitel, TextBlock.FontFamilyProperty, "PsFont");
            Ressource(verschiebenTitel, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            inhalt.Children.Add(verschiebenTitel);

            // The target list comes from Ziele, resolved against the card's DataContext
            // rather than the UserControl's. Its panel and item template are built by the
            // closure's other builders.
            var ziele = new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Ziele"),
                ItemsPanel = new FuncTemplate<Panel>(() => (Panel)BaueZielleiste(serviceProvider)),
                ItemTemplate = new FuncDataTemplate<Umfrageziel>((_, _) => (Control)BaueZielknopf(serviceProvider)),
            };
            inhalt.Children.Add(ziele);

            // The WrapPanel lets the two buttons move onto a new line when the card is narrow.
            var knoepfe = new WrapPanel
            {
                Margin = new Thickness(0, 4, 0, 0),
            };

            // The command is found on the DataContext of the nearest UserControl ancestor, because
            // inside the card the DataContext is the item. The parameter is the card's Text
            // object. If there is no UserControl ancestor, the binding gives no command.
            var statusKnopf = new Button
            {
                Padding = new Thickness(10, 4, 10, 4),
                Margin = new Thickness(0, 0, 6, 0),
                [!ContentControl.ContentProperty] = new Binding("Text.Antwortknopf"),
                [!Button.CommandProperty] = new Binding("DataContext.AntworteAufUmfragetextCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                },
                [!Button.CommandParameterProperty] = new Binding("Text"),
                [!Visual.IsVisibleProperty] = new Binding("Text.KannAntworten"),
            };
            Ressource(statusKnopf, StyledElement.ThemeProperty, "Adminknopf");
            knoepfe.Children.Add(statusKnopf);

            // This button is wired like the status button, but its label is fixed and its
            // visibility follows Text.KannTicket. When both flags are false the row is empty but
            // keeps its top margin.
            var ticketKnopf = new Button
            {
                Padding = new Thickness(10, 4, 10, 4),
                Content = "Ticket draus",
                [!Button.CommandProperty] = new Binding("DataContext.MacheUmfrageticketCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                },
                [!Button.CommandParameterProperty] = new Binding("Text"),
                [!Visual.IsVisibleProperty] = new Binding("Text.KannTicket"),
            };
            Ressource(ticketKnopf, StyledElement.ThemeProperty, "Adminknopf");
            knoepfe.Children.Add(ticketKnopf);

            inhalt.Children.Add(knoepfe);

            return karte;
        }

        /// <summary>
        /// The property is bound to the resource observable for the key instead of being read once.
        /// Its value then follows later resource changes, such as a theme switch, and a lookup made
        /// before the control joins the tree still resolves once it is attached.
        /// </summary>
        private static void Ressource(Control control, AvaloniaProperty property, string key)
            => control.Bind(property, control.GetResourceObservable(key));
    }
}
