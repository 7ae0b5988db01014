/*
 * Builds the controls of a staff card in code rather than in markup. The card shows a name, a line
 * label and a delete button in one header row, with the card's rights listed below it. The avatar
 * layers initials under an image inside a clipped circle. Every binding is a path string resolved
 * against the DataContext at runtime, and every brush, font and theme comes from a resource lookup
 * by key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>Personal im neuen Stil — Name links, Löschen rechts angedockt; Rechte direkt darunter.</summary>
public partial class PersonalAnsicht : UserControl
{
    /// <summary>
    /// Returns null when the key is not found or the resource is not of type T, so a missing
    /// resource leaves that property unset rather than throwing.
    /// </summary>
    private T? Ressource<T>(string schluessel) where T : class
        => this.FindResource(schluessel) as T;

    private Control BaueAvatar()
    {
        // The corner radius of 12 is half of the 24 side, which makes the border a circle. The
        // negative right margin of 6 makes a following avatar overlap this one.
        var avatar = new Border
        {
            Width = 24.0,
            Height = 24.0,
            CornerRadius = new CornerRadius(12.0),
            Margin = new Thickness(0.0, 0.0, -6.0, 0.0),
            Background = Ressource<IBrush>("PsBrushInputBg"),
            BorderThickness = new Thickness(2.0),
            BorderBrush = Ressource<IBrush>("PsBrushSurface"),
            Clip = new EllipseGeometry
            {
                Center = new Point(12.0, 12.0),
                RadiusX = 12.0,
                RadiusY = 12.0
            }
        };
        avatar.Bind(ToolTip.TipProperty, new Binding("Tip"));

        // Both children share the single grid cell. The image is added after the initials, so it
        // is drawn on top and the initials show wherever it leaves space.
        var raster = new Grid();
        avatar.Child = raster;

        var initialen = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = Ressource<FontFamily>("PsFont"),
            FontSize = 9.0,
            FontWeight = FontWeight.Bold,
            Foreground = Ressource<IBrush>("PsBrushTextQuiet")
        };
        initialen.Bind(TextBlock.TextProperty, new Binding("Initiales"));
        raster.Children.Add(initialen);

        var bild = new Image
        {
            Stretch = Stretch.UniformToFill
        };
        // The image is fed through Bildquelle's attached Adresse property bound to AvatarAdresse,
        // with 64 passed to SetBreite, rather than through Image.Source.
        bild.Bind(Bildquelle.AdresseProperty, new Binding("AvatarAdresse"));
        Bildquelle.SetBreite(bild, 64);
        raster.Children.Add(bild);

        return avatar;
    }

    private Control BaueRechteRaster()
    {
        var raster = new UniformGrid();
        // Template priority means a local value set on Columns later takes precedence over this 2.
        raster.SetValue(UniformGrid.ColumnsProperty, 2, BindingPriority.Template);
        return raster;
    }

    private Control BauePersonKarte()
    {
        var karte = new Border
        {
            Margin = new Thickness(0.0, 0.0, 10.0, 10.0),
            Padding = new Thickness(12.0),
            CornerRadius = new CornerRadius(14.0),
            Background = Ressource<IBrush>("PsBrushInputBg"),
            BorderThickness = new Thickness(1.0),
            BorderBrush = Ressource<IBrush>("PsBrushBorder")
        };

        var stapel = new StackPanel();
        karte.Child = stapel;

        var kopf = new Grid
        {
            Margin = new Thickness(0.0, 0.0, 0.0, 6.0),
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto")
        };
        stapel.Children.Add(kopf);

        var name = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = Ressource<FontFamily>("PsFont"),
            FontSize = 13.0,
            FontWeight = FontWeight.SemiBold,
            Foreground = Ressource<IBrush>("PsBrushTextPrimary")
        };
        name.Bind(TextBlock.TextProperty, new Binding("Entscheiderkuerzel"));
        name.Bind(ToolTip.TipProperty, new Binding("EntscheiderkuerzelQuelle"));
        kopf.Children.Add(name);

        var linie = new TextBlock
        {
            Margin = new Thickness(8.0, 0.0, 8.0, 0.0),
            VerticalAlignment = VerticalAlignment.Center,
            Theme = Ressource<ControlTheme>("PsMessname")
        };
        Grid.SetColumn(linie, 1);
        linie.Bind(TextBlock.TextProperty, new Binding("Linie1"));
        kopf.Children.Add(linie);

        var loeschen = new Button
        {
            Theme = Ressource<ControlTheme>("PlKnopf"),
            Height = 28.0,
            Padding = new Thickness(10.0, 0.0, 10.0, 0.0)
        };
        Grid.SetColumn(loeschen, 2);
        loeschen.Bind(ContentControl.ContentProperty, new Binding("LoeschenText"));
        loeschen.Bind(Button.CommandProperty, new Binding("LoeschenBeginnCommand"));
        // The leading "!" negates the bound value, so the button is hidden while LoeschenSperren
        // is true.
        loeschen.Bind(Visual.IsVisibleProperty, new Binding("!LoeschenSperren"));
        kopf.Children.Add(loeschen);

        var rechte = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<RechtHaken>((_, _) => BaueRechtHaken())
        };
        rechte.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rechte"));
        stapel.Children.Add(rechte);

        return karte;
    }
}
