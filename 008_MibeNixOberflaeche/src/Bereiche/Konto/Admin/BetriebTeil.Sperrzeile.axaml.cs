/*
 * Builds one list row in code for an admin view: a bordered five-column grid holding a type badge,
 * a target with an optional note, a reason, a period and a button. Every text and visibility comes
 * from a binding to the row's data context (Art, Was, Wer, Grund, Wann, IstSteam, IstWort,
 * HatWer). Brushes, fonts and the button theme come from resource keys through SetzeRessource, so
 * they follow changes to those resources. The button takes its command from the nearest enclosing
 * UserControl and passes the row's own data context as its argument.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class BetriebTeil : UserControl
{
    private partial class XamlClosure_19
    {
        /// <summary>
        /// Returns the root Border with the whole row already assembled; the service provider
        /// argument is never read.
        /// </summary>
        public static object BaueSperrzeile(System.IServiceProvider dienste)
        {
            // Only the bottom edge is 1 pixel thick, so rows stacked in a list are split by a
            // single line instead of doubled borders.
            var zeile = new Border
            {
                Padding = new Thickness(8, 8, 8, 8),
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            SetzeRessource(zeile, Border.BorderBrushProperty, "PsBrushBorder");

            // Fixed columns take their width first, and the two star columns split what is left
            // equally. For example, an 800 px row minus 16 px of padding leaves 784; with 80, 160
            // and an 80 px button, the target and reason columns get 232 each.
            var raster = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(80, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(160, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                }
            };
            zeile.Child = raster;

            // This grid has no rows or columns, so every badge added to it lands in the same cell
            // and they overlap.
            var abzeichen = new Grid { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(abzeichen, 0);
            raster.Children.Add(abzeichen);
            // Both badges share column 0 and show the same Art text; only one should be
            // visible at a time, which holds only while IstSteam and IstWort are never both
            // true.
            abzeichen.Children.Add(ErstelleAbzeichen("PsBrushDangerRand", "PsBrushDanger", "IstSteam"));
            abzeichen.Children.Add(ErstelleAbzeichen("PsBrushBorder", "PsBrushTextQuiet", "IstWort"));

            // The 12 px right margin keeps the target text from running into the reason column;
            // the reason column uses the same margin before the period.
            var zielSpalte = new StackPanel
            {
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(zielSpalte, 1);
            raster.Children.Add(zielSpalte);

            // The Steam variant uses a monospaced font for the target, while the word variant
            // below uses the theme font; which one shows depends on IstSteam and IstWort.
            var zielFest = new TextBlock
            {
                FontFamily = new FontFamily("Consolas, Menlo"),
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap
            };
            SetzeRessource(zielFest, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            zielFest.Bind(TextBlock.TextProperty, new Binding("Was"));
            zielFest.Bind(Visual.IsVisibleProperty, new Binding("IstSteam"));
            zielSpalte.Children.Add(zielFest);

            var zielNormal = new TextBlock
            {
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap
            };
            SetzeRessource(zielNormal, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(zielNormal, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            zielNormal.Bind(TextBlock.TextProperty, new Binding("Was"));
            zielNormal.Bind(Visual.IsVisibleProperty, new Binding("IstWort"));
            zielSpalte.Children.Add(zielNormal);

            var hinweis = new TextBlock
            {
                FontSize = 12.5,
                TextWrapping = TextWrapping.Wrap
            };
            SetzeRessource(hinweis, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(hinweis, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            hinweis.Bind(TextBlock.TextProperty, new Binding("Wer"));
            // The note is hidden when HatWer is false, so an entry without a note takes no
            // vertical space.
            hinweis.Bind(Visual.IsVisibleProperty, new Binding("HatWer"));
            zielSpalte.Children.Add(hinweis);

            var grund = new TextBlock
            {
                FontSize = 13,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(grund, 2);
            SetzeRessource(grund, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(grund, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            grund.Bind(TextBlock.TextProperty, new Binding("Grund"));
            raster.Children.Add(grund);

            var zeitraum = new TextBlock
            {
                FontSize = 12.5,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(zeitraum, 3);
            SetzeRessource(zeitraum, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(zeitraum, TextBlock.ForegroundProperty, "PsBrushTextQuiet");
            zeitraum.Bind(TextBlock.TextProperty, new Binding("Wann"));
            raster.Children.Add(zeitraum);

            // The caption is a fixed string and is not looked up from resources.
            var aufheben = new Button
            {
                Padding = new Thickness(9, 3, 9, 3),
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Content = "Aufheben"
            };
            Grid.SetColumn(aufheben, 4);
            SetzeRessource(aufheben, StyledElement.ThemeProperty, "Adminknopf");
            // The row's DataContext is the entry itself, so the command is read from the
            // DataContext of the nearest UserControl ancestor.
            aufheben.Bind(Button.CommandProperty, new Binding("DataContext.HebeSperreAufCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // A Binding with no path yields the whole DataContext, so the command receives this
            // row's entry object.
            aufheben.Bind(Button.CommandParameterProperty, new Binding());
            raster.Children.Add(aufheben);

            return zeile;
        }

        /// <summary>
        /// The border is left-aligned, so the badge shrinks to its text instead of stretching
        /// across the 80 px column. The boolean at sichtbarPfad decides whether it shows, and its
        /// text always comes from Art.
        /// </summary>
        private static Border ErstelleAbzeichen(string randRessource, string textRessource, string sichtbarPfad)
        {
            var rahmen = new Border
            {
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(8, 1, 8, 1),
                BorderThickness = new Thickness(1, 1, 1, 1),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            SetzeRessource(rahmen, Border.BorderBrushProperty, randRessource);
            rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

            var text = new TextBlock { FontSize = 11 };
            SetzeRessource(text, TextBlock.FontFamilyProperty, "PsFont");
            SetzeRessource(text, TextBlock.ForegroundProperty, textRessource);
            text.Bind(TextBlock.TextProperty, new Binding("Art"));
            rahmen.Child = text;

            return rahmen;
        }

        /// <summary>
        /// This binds to an observable of the resource key rather than reading the resource once.
        /// The property therefore picks up its value when the control reaches a tree that provides
        /// the key, and it updates whenever that resource changes.
        /// </summary>
        private static void SetzeRessource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
        {
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }
    }
}
