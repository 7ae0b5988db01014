/*
 * Builds in code the card that shows one maintenance task, plus the panel that holds such cards.
 * Aufgabe puts a four-column grid in a rounded Border: a part image, the title above the path, the
 * message, and a check mark. Every value comes from bindings on the data context: Aufgabe,
 * HatTeilebild, Titel, Erledigt, Pfad and Meldung. Brushes, themes, the converter and the geometry
 * are found through the view that is passed in. Aufgabenleiste supplies a WrapPanel in which such
 * cards wrap.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Wartung: jede Aufgabe eine Karte mit 12 Pixel Eckradius, Teilebild links,
/// dann Titel und Pfad, rechts die Meldung und ganz rechts der 14-Pixel-Haken
/// wenn die Aufgabe erledigt ist.
/// </summary>
public partial class WartungAnsicht : UserControl
{
    /// <summary>
    /// Holds no state, so each call builds a new, independent control tree.
    /// </summary>
    private static class Vorlagen
    {
        /// <summary>Karte fuer eine einzelne Wartungsaufgabe.</summary>
        public static Control Aufgabe(WartungAnsicht ansicht)
        {
            var karte = new Border
            {
                Margin = new Thickness(0, 0, 0, 6),
                Padding = new Thickness(10, 8, 10, 8),
                CornerRadius = new CornerRadius(12),
                Background = (IBrush?)ansicht.FindResource("PsBrushInputBg"),
            };

            // Auto fits the image, star gives the texts the remaining width, Auto fits the
            // message, and a fixed 22 pixels holds the 14-pixel check mark.
            var raster = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,22"),
            };
            karte.Child = raster;

            var bild = new Image
            {
                Width = 40,
                Height = 40,
                Margin = new Thickness(0, 0, 12, 0),
                Stretch = Stretch.Uniform,
                VerticalAlignment = VerticalAlignment.Center,
            };
            raster.Children.Add(bild);
            // The whole task object goes to the WaTeilebild converter, which turns it into the
            // image source.
            bild.Bind(Image.SourceProperty, new Binding("Aufgabe")
            {
                Converter = (IValueConverter?)ansicht.FindResource("WaTeilebild"),
            });
            // A hidden image takes no layout space, so the Auto column shrinks to zero and the
            // texts move to the left edge.
            bild.Bind(Visual.IsVisibleProperty, new Binding("HatTeilebild"));

            var texte = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            raster.Children.Add(texte);
            // The star column limits the width, which lets the title's CharacterEllipsis cut off
            // long titles.
            Grid.SetColumn(texte, 1);

            var titel = new TextBlock();
            texte.Children.Add(titel);
            titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
            // The FontSize and FontWeight set below are local values, so they win over the theme's
            // setters.
            titel.Theme = (ControlTheme?)ansicht.FindResource("PsBody");
            // Adds the class WaErledigt while Erledigt is true and removes it when Erledigt is
            // false.
            titel.BindClass("WaErledigt", new Binding("Erledigt"), null!);
            titel.FontSize = 13;
            titel.FontWeight = FontWeight.SemiBold;
            titel.TextTrimming = TextTrimming.CharacterEllipsis;

            var pfad = new TextBlock
            {
                Theme = (ControlTheme?)ansicht.FindResource("PsMessname"),
                Margin = new Thickness(0, 2, 0, 0),
            };
            texte.Children.Add(pfad);
            pfad.Bind(TextBlock.TextProperty, new Binding("Pfad"));

            var meldung = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0),
                Theme = (ControlTheme?)ansicht.FindResource("PsBody"),
                FontSize = 13,
            };
            raster.Children.Add(meldung);
            Grid.SetColumn(meldung, 2);
            meldung.Bind(TextBlock.TextProperty, new Binding("Meldung"));

            // The check mark is only stroked, not filled, and its geometry is scaled uniformly
            // into 14 by 14 pixels.
            var haken = new Path
            {
                Data = (Geometry?)ansicht.FindResource("WaBildHaken"),
                Width = 14,
                Height = 14,
                Stretch = Stretch.Uniform,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Stroke = (IBrush?)ansicht.FindResource("PsBrushFahrt"),
                StrokeThickness = 2.4,
                StrokeLineCap = PenLineCap.Round,
                StrokeJoin = PenLineJoin.Round,
            };
            raster.Children.Add(haken);
            Grid.SetColumn(haken, 3);
            // The 22-pixel column keeps its width even when the mark is hidden, so the message
            // sits at the same place on done and open cards.
            haken.Bind(Visual.IsVisibleProperty, new Binding("Erledigt"));

            return karte;
        }

        /// <summary>Leiste, in der die Karten umbrechen.</summary>
        public static Panel Aufgabenleiste() => new WrapPanel();
    }
}
