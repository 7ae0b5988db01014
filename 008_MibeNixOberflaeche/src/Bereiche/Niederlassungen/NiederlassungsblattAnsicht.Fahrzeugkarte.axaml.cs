/*
 * Builds in code the card that shows one vehicle on the branch sheet: a fixed-width stack with a
 * picture area on top and a text area below. Almost every binding reads from the card's
 * DataContext, so the caller must give the card a vehicle item as its data. Brushes, themes,
 * geometry and converters all come from Ressource, so those keys must be reachable from this view
 * when ErstelleFahrzeugkarte runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using MibeNix.Niederlassungen;
using MibeNix.Oberflaeche.Bausteine;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen
{
    public partial class NiederlassungsblattAnsicht : UserControl
    {
        /// <summary>
        /// The null-forgiving operator only silences the compiler; it does not check that the key
        /// exists.
        /// </summary>
        private object Ressource(string schluessel) => this.FindResource(schluessel)!;

        private Control ErstelleFahrzeugkarte()
        {
            var karte = new StackPanel { Width = 186 };

            // A Panel stacks its children on top of each other in the order they are added:
            // placeholder frame, clipped image, company badge, then MOD badge, each drawn above
            // the one before.
            var bildflaeche = new Panel { Height = 140 };
            karte.Children.Add(bildflaeche);

            // Only the top corners are rounded, so the picture area matches the top edge of the
            // card while its bottom meets the text area.
            var platzhalterRahmen = new Border
            {
                CornerRadius = new CornerRadius(13, 13, 0, 0),
                Background = (IBrush)Ressource("PsBrushSurface")
            };
            bildflaeche.Children.Add(platzhalterRahmen);

            var platzhalter = new Path
            {
                Width = 70,
                Height = 36,
                Stretch = Stretch.Uniform,
                Opacity = 0.35,
                StrokeThickness = 1.4,
                Stroke = (IBrush)Ressource("PsBrushTextQuiet"),
                Data = (Geometry)Ressource("NlBildLkw")
            };
            // This binding has no path, so the whole vehicle item goes to the converter, and the
            // converter's result decides whether the truck outline shows.
            platzhalter.Bind(Visual.IsVisibleProperty, new Binding
            {
                Converter = (IValueConverter)Ressource("NlPlatzhalter")
            });
            platzhalterRahmen.Child = platzhalter;

            // ClipToBounds keeps the image inside this frame, since UniformToFill may scale it
            // past the 140-pixel area.
            var bildRahmen = new Border
            {
                CornerRadius = new CornerRadius(13, 13, 0, 0),
                ClipToBounds = true
            };
            bildflaeche.Children.Add(bildRahmen);

            var bild = new Image { Stretch = Stretch.UniformToFill };
            // The whole item is converted to an image source here as well; the image lies above
            // the placeholder and covers it wherever it draws.
            bild.Bind(Image.SourceProperty, new Binding
            {
                Converter = (IValueConverter)Ressource("NlFahrzeugbild")
            });
            bildRahmen.Child = bild;

            var firmenschild = new Border
            {
                Margin = new Thickness(8),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Theme = (ControlTheme)Ressource("PsFirmenschild")
            };
            // Sets or clears the "bus" style class from IstBus, so the badge theme can style buses
            // differently.
            firmenschild.BindClass("bus", new Binding("IstBus"), null!);
            // This binding searches up for the enclosing view and reads its own DataContext, not
            // the vehicle's, so one setting shows or hides the badge on every card; outside that
            // view it finds no source.
            firmenschild.Bind(Visual.IsVisibleProperty, new Binding("DataContext.FirmenschilderAnzeigen")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(NiederlassungsblattAnsicht)
                }
            });
            bildflaeche.Children.Add(firmenschild);

            var firmenschildText = new TextBlock
            {
                Theme = (ControlTheme)Ressource("PsFirmenschildText")
            };
            // The text gets the same "bus" class so its theme can change together with the badge.
            firmenschildText.BindClass("bus", new Binding("IstBus"), null!);
            firmenschildText.Bind(TextBlock.TextProperty, new Binding("Firmenschild"));
            firmenschild.Child = firmenschildText;

            // The MOD badge sits at the top left, across from the company badge at the top right,
            // so the two do not overlap.
            var modAbzeichen = new Border
            {
                Margin = new Thickness(8),
                Padding = new Thickness(7, 2, 7, 2),
                CornerRadius = new CornerRadius(5),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Background = (IBrush)Ressource("PsBrushSurfaceDicht"),
                BorderThickness = new Thickness(1),
                BorderBrush = (IBrush)Ressource("PsBrushAccent")
            };
            modAbzeichen.Bind(Visual.IsVisibleProperty, new Binding("IstModifiziert"));
            bildflaeche.Children.Add(modAbzeichen);

            modAbzeichen.Child = new TextBlock
            {
                Text = "MOD",
                FontFamily = (FontFamily)Ressource("PsFont"),
                FontSize = 10,
                FontWeight = FontWeight.Bold,
                Foreground = (IBrush)Ressource("PsBrushAccentBright")
            };

            var angaben = new StackPanel { Margin = new Thickness(12, 10, 12, 12) };
            karte.Children.Add(angaben);

            var etikett = new TextBlock();
            etikett.Bind(TextBlock.TextProperty, new Binding("Etikett"));
            etikett.Theme = (ControlTheme)Ressource("NlEtikett");
            angaben.Children.Add(etikett);

            var name = new TextBlock();
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            name.Margin = new Thickness(0, 1, 0, 0);
            name.FontFamily = (FontFamily)Ressource("PsFont");
            name.FontSize = 14;
            name.FontWeight = FontWeight.SemiBold;
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            name.Foreground = (IBrush)Ressource("PsBrushTextPrimary");
            angaben.Children.Add(name);

            var wert = new TextBlock();
            wert.Bind(TextBlock.TextProperty, new Binding("WertText"));
            wert.Margin = new Thickness(0, 4, 0, 0);
            wert.FontFamily = (FontFamily)Ressource("PsFont");
            wert.FontSize = 13;
            wert.FontWeight = FontWeight.SemiBold;
            wert.Foreground = (IBrush)Ressource("PsBrushAccent");
            angaben.Children.Add(wert);

            var messung = new TextBlock();
            messung.Bind(TextBlock.TextProperty, new Binding("Messung"));
            messung.Theme = (ControlTheme)Ressource("PsMessname");
            angaben.Children.Add(messung);

            var voraussetzung = new TextBlock();
            // The format text is resolved once, when the card is built; a Voraussetzung of "X" is
            // shown as "braucht X", or as the localized form of that text.
            voraussetzung.Bind(TextBlock.TextProperty, new Binding("Voraussetzung")
            {
                StringFormat = (string)new TextExtension("braucht {0}").ProvideValue(null!)
            });
            voraussetzung.Theme = (ControlTheme)Ressource("PsMessname");
            // The line is shown only when HatVoraussetzung is true, so an empty requirement leaves
            // no stray "braucht" line.
            voraussetzung.Bind(Visual.IsVisibleProperty, new Binding("HatVoraussetzung"));
            angaben.Children.Add(voraussetzung);

            // The card is returned with no DataContext, so every binding above stays empty until
            // the caller sets it.
            return karte;
        }
    }
}
