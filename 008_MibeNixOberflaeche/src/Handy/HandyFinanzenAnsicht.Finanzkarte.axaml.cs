/*
 * Builds the collapsible card for one period of the smartphone finance view. The card is a themed
 * Border around an Expander. The Expander's header shows the title and the income and expense
 * sums, and its body lists the bookings. Every text and the list come from bindings against the
 * inherited data context, which must supply Ueberschrift, Einnahmen, Ausgaben, Zeichen and
 * Buchungen. Themes and brushes are looked up from the given control's resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Finanzen;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Finanzstand fürs Smartphone: je Zeitraum eine aufklappbare Karte mit
/// Einnahmen und Ausgaben im Kopf und den einzelnen Buchungszeilen darunter.
/// </summary>
public partial class HandyFinanzenAnsicht : UserControl
{
    private static partial class FinanzKarte
    {
        /// <summary>
        /// quelle is used only for resource lookups. When a key is missing or has another type, the
        /// as-cast gives null and that theme or brush stays unset.
        /// </summary>
        public static Control Erstellen(Control quelle)
        {
            var karte = new Border
            {
                Theme = quelle.FindResource("Handykarte") as ControlTheme,
                Padding = new Thickness(0, 0, 0, 0)
            };

            var kopf = new StackPanel
            {
                Margin = new Thickness(2, 4, 2, 4)
            };

            var titel = new TextBlock
            {
                Theme = quelle.FindResource("PsBody") as ControlTheme,
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            titel.Bind(TextBlock.TextProperty, new Binding("Ueberschrift"));
            kopf.Children.Add(titel);

            var summen = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 2, 0, 0)
            };

            var einnahmen = new TextBlock
            {
                Theme = quelle.FindResource("Klein") as ControlTheme,
                Margin = new Thickness(0, 0, 14, 0),
                Foreground = quelle.FindResource("PsBrushFahrt") as IBrush
            };
            // With Einnahmen 1234.5 and Zeichen "€", the text reads "+1,234.50 €" in an English
            // culture, because N2 uses the current culture's separators.
            einnahmen.Bind(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "+{0:N2} {1}",
                Bindings = { new Binding("Einnahmen"), new Binding("Zeichen") }
            });
            summen.Children.Add(einnahmen);

            var ausgaben = new TextBlock
            {
                Theme = quelle.FindResource("Klein") as ControlTheme,
                Foreground = quelle.FindResource("PsBrushDanger") as IBrush
            };
            // The leading minus comes from the format string, so Ausgaben is shown with the sign
            // it is given.
            ausgaben.Bind(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "-{0:N2} {1}",
                Bindings = { new Binding("Ausgaben"), new Binding("Zeichen") }
            });
            summen.Children.Add(ausgaben);

            kopf.Children.Add(summen);

            // The template ignores the item and the flag it receives. Each row is built by
            // ErstelleBuchungszeile and picks up its Buchungszeile through the row's data context.
            var liste = new ItemsControl
            {
                Margin = new Thickness(14, 0, 14, 10),
                ItemTemplate = new FuncDataTemplate<Buchungszeile>(
                    (_, _) => ErstelleBuchungszeile(quelle))
            };
            liste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Buchungen"));

            // The Expander shows the list only when opened, so a closed card displays just the
            // header.
            var aufklapper = new Expander
            {
                Theme = quelle.FindResource("PsExpander") as ControlTheme,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MinHeight = 44,
                Header = kopf,
                Content = liste
            };

            karte.Child = aufklapper;
            return karte;
        }
    }
}
