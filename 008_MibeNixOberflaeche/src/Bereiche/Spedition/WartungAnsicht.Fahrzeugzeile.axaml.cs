/*
 * Builds one clickable vehicle row in code: a button holding a three-column grid with a picture
 * area, the text lines, and a status column on the right. Most bindings read the row's own data
 * item. The select command and the company badge's visibility bind to the DataContext of the
 * enclosing WartungAnsicht. Themes, brushes, geometry, converter and templates are looked up by
 * resource key while the row is built, and each `as` cast leaves the property null if a key is
 * missing or has another type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    /// <summary>
    /// Anzeige der Wartung eines Fahrzeugs.
    /// </summary>
    public partial class WartungAnsicht : UserControl
    {
        private Button BaueFahrzeugZeile()
        {
            var zeile = new Button
            {
                Theme = this.FindResource("WaZeile") as ControlTheme
            };
            // The Aktiv style class is switched on and off by the item's IstAktiv value.
            zeile.BindClass("Aktiv", new Binding("IstAktiv"), null);
            // The command sits on the view's DataContext, not on the item, so the binding walks up
            // to the nearest WartungAnsicht and reads it there.
            zeile.Bind(Button.CommandProperty, new Binding("DataContext.FahrzeugWaehlenCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(WartungAnsicht) }
            });
            // A path-less Binding passes the row's whole data item, so the command receives the
            // vehicle that was clicked.
            zeile.Bind(Button.CommandParameterProperty, new Binding());

            var raster = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };
            zeile.Content = raster;

            // Fahrzeugbild mit Platzhaltersymbol
            var bildFlaeche = new Grid
            {
                Width = 64,
                Height = 46,
                VerticalAlignment = VerticalAlignment.Center
            };
            raster.Children.Add(bildFlaeche);

            // Children of one Grid cell are drawn in the order they are added: background, then
            // placeholder icon, then the image frame. A loaded picture therefore covers the icon.
            bildFlaeche.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(10),
                Background = this.FindResource("PsBrushSurfaceDicht") as IBrush
            });

            bildFlaeche.Children.Add(new Avalonia.Controls.Shapes.Path
            {
                Data = this.FindResource("WaBildLkw") as Geometry,
                Width = 22,
                Height = 22,
                Stretch = Stretch.Uniform,
                Stroke = this.FindResource("PsBrushTextQuiet") as IBrush,
                StrokeThickness = 1.5,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });

            // The same 10-unit corner radius plus clipping trims the UniformToFill image, which is
            // scaled to fill and cropped, to the rounded 64x46 box.
            var bildRahmen = new Border
            {
                CornerRadius = new CornerRadius(10),
                ClipToBounds = true
            };
            bildFlaeche.Children.Add(bildRahmen);

            var bild = new Image
            {
                Stretch = Stretch.UniformToFill
            };
            bildRahmen.Child = bild;
            bild.Bind(Image.SourceProperty, new Binding("Bild")
            {
                Converter = this.FindResource("WaFahrzeugbild") as IValueConverter
            });

            // Beschriftung
            var texte = new StackPanel
            {
                Margin = new Thickness(12, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // Column 1 is the star column and takes the width left over by the two Auto columns,
            // so long texts here are cut with an ellipsis.
            Grid.SetColumn(texte, 1);
            raster.Children.Add(texte);

            var titel = new TextBlock();
            texte.Children.Add(titel);
            titel.Bind(TextBlock.TextProperty, new Binding("Kennzeichen"));
            titel.Theme = this.FindResource("PsBody") as ControlTheme;
            titel.FontSize = 13.5;
            titel.FontWeight = FontWeight.SemiBold;
            titel.TextTrimming = TextTrimming.CharacterEllipsis;

            var unterzeile = new TextBlock
            {
                Theme = this.FindResource("PsMessname") as ControlTheme,
                Margin = new Thickness(0, 2, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            texte.Children.Add(unterzeile);
            unterzeile.Bind(TextBlock.TextProperty, new Binding("Unterzeile"));

            var werkbalken = new ContentControl();
            texte.Children.Add(werkbalken);
            // The bar shows only when HatWerkbalken is true; its content is the whole item, drawn
            // by the WaWerkbalken template.
            werkbalken.Bind(IsVisibleProperty, new Binding("HatWerkbalken"));
            werkbalken.Bind(ContentControl.ContentProperty, new Binding());
            werkbalken.ContentTemplate = this.FindResource("WaWerkbalken") as IDataTemplate;

            // Zustand und Firmenschild
            var rechts = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(rechts, 2);
            raster.Children.Add(rechts);

            var zustand = new ContentControl();
            rechts.Children.Add(zustand);
            // The chip gets the whole item and leaves its look to the WaChipzustand template.
            zustand.Bind(ContentControl.ContentProperty, new Binding());
            zustand.ContentTemplate = this.FindResource("WaChipzustand") as IDataTemplate;

            var firmenschild = new Border
            {
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                Theme = this.FindResource("PsFirmenschild") as ControlTheme
            };
            rechts.Children.Add(firmenschild);
            // The bus class follows IstBus on both the badge and its text, so each of them can be
            // styled for buses.
            firmenschild.BindClass("bus", new Binding("IstBus"), null);
            // Visibility is one setting for the whole view, read from the view's DataContext
            // rather than from the item.
            firmenschild.Bind(IsVisibleProperty, new Binding("DataContext.FirmenschildSichtbar")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(WartungAnsicht) }
            });

            var firmenname = new TextBlock
            {
                Theme = this.FindResource("PsFirmenschildText") as ControlTheme
            };
            firmenschild.Child = firmenname;
            firmenname.BindClass("bus", new Binding("IstBus"), null);
            firmenname.Bind(TextBlock.TextProperty, new Binding("Firmenname"));

            // The button has no DataContext of its own, so its item bindings resolve against the
            // context it inherits where it is placed.
            return zeile;
        }
    }
}
