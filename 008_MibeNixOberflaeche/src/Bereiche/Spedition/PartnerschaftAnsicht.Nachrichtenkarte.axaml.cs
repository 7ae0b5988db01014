/*
 * Builds message-card controls in code. Build_27 returns a rounded Border holding a StackPanel
 * with a header line and a wrapping body text, each bound by path to the card's DataContext.
 * Build_28 wraps Build_29 in a data template for PartneranfragekarteViewModel. Brushes and themes
 * are looked up by resource key and follow later resource changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    private partial class XamlClosure_50
    {
        public static object Build_27(IServiceProvider serviceProvider)
        {
            var rahmen = new Border
            {
                Margin = new Thickness(0, 0, 0, 6),
                Padding = new Thickness(10, 8, 10, 8),
                CornerRadius = new CornerRadius(12),
            };
            // Bound as an observable rather than read once, so the background follows resource
            // changes after the card joins the visual tree.
            rahmen.Bind(Border.BackgroundProperty, rahmen.GetResourceObservable("PsBrushInputBg"));

            var stapel = new StackPanel();
            rahmen.Child = stapel;

            var kopfzeile = new TextBlock();
            stapel.Children.Add(kopfzeile);
            kopfzeile.Bind(StyledElement.ThemeProperty, kopfzeile.GetResourceObservable("PsMessname"));

            // Each call yields a new Run with its own one-way binding, and the path resolves
            // against the card's DataContext.
            Run GebundenerLauf(string pfad)
            {
                var lauf = new Run();
                lauf.Bind(Run.TextProperty, new Binding(pfad) { Mode = BindingMode.OneWay });
                return lauf;
            }

            // The header reads as Absender, Zeitpunkt and Kanal joined by " · " separators, for
            // example "Absender · Zeitpunkt · Kanal".
            var zeile = kopfzeile.Inlines!;
            zeile.Add(GebundenerLauf("Absender"));
            zeile.Add(" ");
            zeile.Add(new Run { Text = "·" });
            zeile.Add(" ");
            zeile.Add(GebundenerLauf("Zeitpunkt"));
            zeile.Add(" ");
            zeile.Add(new Run { Text = "·" });
            zeile.Add(" ");
            zeile.Add(GebundenerLauf("Kanal"));

            var inhalt = new TextBlock
            {
                FontSize = 13,
                Margin = new Thickness(0, 3, 0, 0),
                TextWrapping = TextWrapping.Wrap,
            };
            stapel.Children.Add(inhalt);
            inhalt.Bind(StyledElement.ThemeProperty, inhalt.GetResourceObservable("PsBody"));
            inhalt.Bind(TextBlock.TextProperty, new Binding("Nachricht"));

            return rahmen;
        }

        public static object Build_28(IServiceProvider serviceProvider)
        {
            // Both template arguments are ignored, so every item gets a new control from Build_29.
            return new FuncDataTemplate<PartneranfragekarteViewModel>(
                (_, _) => (Control)Build_29(serviceProvider));
        }
    }
}
