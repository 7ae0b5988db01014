/*
 * Builds one row of the personnel grid in code: a five-column Grid whose children bind to the row
 * item's Initialen, AvatarUrl, Name, Schmuck, Untertitel, Scheine and Gehaltstext. Fonts, brushes,
 * themes and templates are looked up through the owning view's FindResource. So that view's
 * resources must be reachable when the row is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht : UserControl
{
    // Zeile im Personal-Raster: rundes Bild über den Initialen, Schmuckname mit Unterzeile, Rollenpille, Scheinchips und rechtsbündiger Hinweis.
    private static class PersonalZeile
    {
        /// <summary>
        /// None of the bindings here set a Source, so they all resolve against the DataContext the
        /// returned Grid inherits from wherever the caller places it.
        /// </summary>
        public static Control Bauen(PersonalAnsicht ansicht)
        {
            var zeile = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto")
            };

            // The ellipse clip is centred at half the 42-pixel size with a radius of 21, so the
            // image inside is cut to the same circle the corner radius draws.
            var bildRahmen = new Border
            {
                Width = 42,
                Height = 42,
                CornerRadius = new CornerRadius(21),
                VerticalAlignment = VerticalAlignment.Center,
                Background = (IBrush?)ansicht.FindResource("PsBrushInputBg"),
                Clip = new EllipseGeometry { Center = new Point(21, 21), RadiusX = 21, RadiusY = 21 }
            };
            zeile.Children.Add(bildRahmen);

            // Initials and image share one cell. The image is added second and so sits on top;
            // where it shows nothing, the initials stay visible.
            var bildFlaeche = new Grid();
            bildRahmen.Child = bildFlaeche;

            var initialen = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = (FontFamily)ansicht.FindResource("PsFont")!,
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                Foreground = (IBrush?)ansicht.FindResource("PsBrushTextQuiet")
            };
            initialen.Bind(TextBlock.TextProperty, new Binding("Initialen"));
            bildFlaeche.Children.Add(initialen);

            var bild = new Image
            {
                Stretch = Stretch.UniformToFill
            };
            // The address goes through the attached Bildquelle property rather than Image.Source,
            // so loading is handled there.
            bild.Bind(Bildquelle.AdresseProperty, new Binding("AvatarUrl"));
            Bildquelle.SetBreite(bild, 96);
            bildFlaeche.Children.Add(bild);

            var namensSpalte = new StackPanel
            {
                Margin = new Thickness(14, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // Column 1 is the only star column, so the name block takes whatever width the Auto
            // columns leave.
            Grid.SetColumn(namensSpalte, 1);
            zeile.Children.Add(namensSpalte);

            var name = new Schmuckname
            {
                FontFamily = (FontFamily)ansicht.FindResource("PsFont")!,
                Foreground = (IBrush?)ansicht.FindResource("PsBrushTextPrimary"),
                FontSize = 14
            };
            name.Bind(Schmuckname.TextProperty, new Binding("Name"));
            name.Bind(Schmuckname.SchmuckProperty, new Binding("Schmuck"));
            namensSpalte.Children.Add(name);

            var unterzeile = new TextBlock
            {
                Theme = (ControlTheme?)ansicht.FindResource("PsMessname"),
                Margin = new Thickness(0, 2, 0, 0)
            };
            unterzeile.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
            namensSpalte.Children.Add(unterzeile);

            var rolle = new ContentControl
            {
                ContentTemplate = (IDataTemplate?)ansicht.FindResource("PlRollenpille")
            };
            Grid.SetColumn(rolle, 2);
            // An empty Binding passes the whole row item as Content, so the PlRollenpille template
            // receives the item itself rather than one property.
            rolle.Bind(ContentControl.ContentProperty, new Binding());
            zeile.Children.Add(rolle);

            var scheine = new ItemsControl
            {
                Margin = new Thickness(14, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                ItemsPanel = (ITemplate<Panel?>)ansicht.FindResource("PlWaagerecht")!,
                ItemTemplate = (IDataTemplate?)ansicht.FindResource("PlScheinchip")
            };
            Grid.SetColumn(scheine, 3);
            // Each entry in Scheine becomes one chip from PlScheinchip, laid out by the
            // PlWaagerecht panel template.
            scheine.Bind(ItemsControl.ItemsSourceProperty, new Binding("Scheine"));
            zeile.Children.Add(scheine);

            // Each row is its own Grid, so Auto columns are sized per row. MinWidth 78 keeps the
            // right-aligned hint at least that wide in every row.
            var hinweis = new TextBlock
            {
                Margin = new Thickness(10, 0, 0, 0),
                MinWidth = 78,
                TextAlignment = TextAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
                Theme = (ControlTheme?)ansicht.FindResource("PsMessname"),
                FontSize = 12
            };
            Grid.SetColumn(hinweis, 4);
            hinweis.Bind(TextBlock.TextProperty, new Binding("Gehaltstext"));
            zeile.Children.Add(hinweis);

            return zeile;
        }
    }
}
