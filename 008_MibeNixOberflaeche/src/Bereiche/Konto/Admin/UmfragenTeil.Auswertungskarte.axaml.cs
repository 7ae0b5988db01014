/*
 * Builds a survey-result card entirely in code: a rounded, bordered surface holding a wrapping
 * title, a row with the large average value, a star line and a rating badge, and a hint text
 * underneath. BaueUmfrageKarte assembles the tree and BaueAbzeichen builds each of the three
 * badges. All colours and fonts come from application resources looked up by key through
 * Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

#nullable disable
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class UmfragenTeil : UserControl
    {
        private static partial class Vorlagen
        {
            /// <summary>
            /// Builds the card tree in code with bindings to Text, Schnittzahl, Sternzeile, Bewertungstext,
            /// Einstufungstext and the three status flags, so every binding resolves against the card's
            /// DataContext, which the caller sets.
            /// </summary>
            public static Control BaueUmfrageKarte()
            {
                // The margin sits only on the right and bottom, so neighbouring cards get a
                // 10-unit gap while the card's own top-left edge stays where it is placed.
                var karte = new Border
                {
                    Width = 250.0,
                    Margin = new Thickness(0.0, 0.0, 10.0, 10.0),
                    Padding = new Thickness(14.0, 12.0, 14.0, 12.0),
                    CornerRadius = new CornerRadius(14.0),
                    BorderThickness = new Thickness(1.0),
                    BorderBrush = Ressource("PsBrushBorder") as IBrush,
                    Background = Ressource("PsBrushSurface") as IBrush
                };

                // Children stack vertically in the order they are added: title, then the value
                // row, then the hint.
                var inhalt = new StackPanel();
                karte.Child = inhalt;

                // MinHeight keeps short titles from shrinking the card, so the value rows of cards
                // with one-line and two-line titles start at the same height.
                var titel = new TextBlock
                {
                    FontFamily = Ressource("PsFont") as FontFamily,
                    FontSize = 12.5,
                    Foreground = Ressource("PsBrushTextQuiet") as IBrush,
                    TextWrapping = TextWrapping.Wrap,
                    MinHeight = 34.0
                };
                titel.Bind(TextBlock.TextProperty, new Binding("Text"));
                inhalt.Children.Add(titel);

                // This row sits 6 units below the title and lays out the value, the star line and
                // the badge side by side.
                var zeile = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0.0, 6.0, 0.0, 0.0)
                };
                inhalt.Children.Add(zeile);

                var wert = new TextBlock
                {
                    FontFamily = Ressource("PsFontDisplay") as FontFamily,
                    FontSize = 26.0,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Ressource("PsBrushTextPrimary") as IBrush,
                    VerticalAlignment = VerticalAlignment.Bottom
                };
                wert.Bind(TextBlock.TextProperty, new Binding("Schnittzahl"));
                zeile.Children.Add(wert);

                // Both this text and the badge Grid are bottom-aligned with a 5-unit bottom
                // margin, which lifts the smaller 14- and 11-size text toward the baseline of the
                // 26-size value beside them.
                var zusatz = new TextBlock
                {
                    FontFamily = Ressource("PsFont") as FontFamily,
                    FontSize = 14.0,
                    Foreground = Ressource("PsBrushPause") as IBrush,
                    Margin = new Thickness(8.0, 0.0, 0.0, 5.0),
                    VerticalAlignment = VerticalAlignment.Bottom
                };
                zusatz.Bind(TextBlock.TextProperty, new Binding("Sternzeile"));
                zeile.Children.Add(zusatz);

                // A Grid is used so that the badges added below can overlap in one cell rather
                // than sit next to each other.
                var abzeichen = new Grid
                {
                    Margin = new Thickness(8.0, 0.0, 0.0, 5.0),
                    VerticalAlignment = VerticalAlignment.Bottom
                };
                zeile.Children.Add(abzeichen);

                // All three badges share one Grid cell, so they stack on top of each other; each
                // is shown only when its own flag is true, and all three show the same Einstufungstext
                // in different colours.
                abzeichen.Children.Add(BaueAbzeichen("PsBrushFahrtRand", "PsBrushFahrt", "IstGut"));
                abzeichen.Children.Add(BaueAbzeichen("PsBrushPauseRand", "PsBrushPause", "IstGehtSo"));
                abzeichen.Children.Add(BaueAbzeichen("PsBrushDangerRand", "PsBrushDanger", "IstSchwach"));

                var hinweis = new TextBlock
                {
                    FontFamily = Ressource("PsFont") as FontFamily,
                    FontSize = 12.0,
                    Foreground = Ressource("PsBrushTextQuiet") as IBrush,
                    Margin = new Thickness(0.0, 4.0, 0.0, 0.0)
                };
                hinweis.Bind(TextBlock.TextProperty, new Binding("Bewertungstext"));
                inhalt.Children.Add(hinweis);

                return karte;
            }

            /// <summary>
            /// Takes a resource key for the border colour, a resource key for the text colour, and
            /// the binding path of the flag that decides whether this badge is shown.
            /// </summary>
            private static Border BaueAbzeichen(string randSchluessel, string textSchluessel, string sichtbarPfad)
            {
                var rahmen = new Border
                {
                    CornerRadius = new CornerRadius(4.0),
                    Padding = new Thickness(8.0, 1.0, 8.0, 1.0),
                    BorderThickness = new Thickness(1.0),
                    BorderBrush = Ressource(randSchluessel) as IBrush
                };
                // If more than one flag is true at once, the badges overlap, and the one added
                // later is drawn on top.
                rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

                var text = new TextBlock
                {
                    FontFamily = Ressource("PsFont") as FontFamily,
                    FontSize = 11.0,
                    Foreground = Ressource(textSchluessel) as IBrush
                };
                text.Bind(TextBlock.TextProperty, new Binding("Einstufungstext"));
                rahmen.Child = text;

                return rahmen;
            }

            /// <summary>
            /// Returns null when there is no current Application. The callers' "as" casts also give
            /// null when a key yields something of the wrong type, so that property is simply left
            /// empty rather than throwing.
            /// </summary>
            private static object Ressource(string schluessel)
            {
                return Application.Current?.FindResource(schluessel);
            }
        }
    }
}
