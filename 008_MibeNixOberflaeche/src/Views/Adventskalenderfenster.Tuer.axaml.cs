/*
 * Builds one calendar door in code as a vertical stack: a square button on top and a post below.
 * All text, visibility, size and style-class state comes from bindings to property names on the
 * inherited DataContext. Brushes, the lock geometry and the inset shadow are resolved once, when
 * the door is built. Inside the button, a panel layers a recessed inner area holding the symbol, a
 * front carrying number, label and lock, and a corner dot.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Views;

/// <summary>
/// Fenster des Adventskalenders. Jede Tür zeigt das Adventssymbol, die Nummer,
/// ein optionales Etikett und für verpasste Tage ein Schloss; daneben steht ein Pfosten.
/// </summary>
public partial class Adventskalenderfenster : Window
{
    /// <summary>
    /// Loads the window's XAML, which must run before FindResource can resolve keys declared there.
    /// </summary>
    public Adventskalenderfenster() => AvaloniaXamlLoader.Load(this);

    /// <summary>
    /// Bindings use relative paths such as Groesse, Art, Zahl and Pfosten, so the returned control
    /// shows data only once its DataContext carries those properties.
    /// </summary>
    private Control BaueTuer()
    {
        var aussen = new StackPanel();

        var tuer = new Button();
        tuer.Classes.Add("tuer");
        // Width and height both follow Groesse, so the door always stays square.
        tuer.Bind(Layoutable.WidthProperty, new Binding("Groesse"));
        tuer.Bind(Layoutable.HeightProperty, new Binding("Groesse"));
        // Registered for direct and bubbling routes, so AufTuer runs for clicks raised on the
        // button itself.
        tuer.AddHandler(Button.ClickEvent, AufTuer, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        tuer.Bind(AutomationProperties.NameProperty, new Binding("Name"));
        aussen.Children.Add(tuer);

        // Panel draws its children on top of each other in add order: inner area first, front over
        // it, dot last.
        var flaeche = new Panel();
        tuer.Content = flaeche;

        // Each resource is cast with as, so a key that does not resolve to a brush leaves the
        // property null.
        var innen = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12),
            Background = this.FindResource("PsBrushAdventInnen") as IBrush,
            BorderThickness = new Thickness(1),
            BorderBrush = this.FindResource("PsBrushBorder") as IBrush,
            BoxShadow = BoxShadows.Parse("inset 0 2 10 0 #CC000000")
        };
        var symbol = new Adventssymbol();
        symbol.Bind(Adventssymbol.ArtProperty, new Binding("Art"));
        innen.Child = symbol;
        flaeche.Children.Add(innen);

        var front = new Border();
        front.Classes.Add("front");
        // Each boolean toggles one class on the front; the matching style selectors, not this
        // code, decide how each state looks.
        front.BindClass("gross", new Binding("IstGross"), null);
        front.BindClass("zu", new Binding("IstZu"), null);
        front.BindClass("heute", new Binding("IstHeute"), null);
        front.BindClass("verpasst", new Binding("IstVerpasst"), null);
        front.BindClass("offen", new Binding("IstOffen"), null);
        flaeche.Children.Add(front);

        var inhalt = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 2
        };
        front.Child = inhalt;

        var zahl = new TextBlock();
        zahl.Classes.Add("zahl");
        zahl.Bind(TextBlock.TextProperty, new Binding("Zahl"));
        inhalt.Children.Add(zahl);

        var etikett = new Border();
        etikett.Classes.Add("etikett");
        etikett.Bind(Visual.IsVisibleProperty, new Binding("ZeigeEtikett"));
        var etikettText = new TextBlock();
        etikettText.Bind(TextBlock.TextProperty, new Binding("Etikett"));
        etikett.Child = etikettText;
        inhalt.Children.Add(etikett);

        // The lock icon is scaled uniformly into 22 by 22 and shown only while IstVerpasst is
        // true.
        var schloss = new Avalonia.Controls.Shapes.Path
        {
            Data = this.FindResource("PsIconSchloss") as Geometry,
            Width = 22,
            Height = 22,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            Fill = this.FindResource("PsBrushAdventVerpasstText") as IBrush
        };
        schloss.Bind(Visual.IsVisibleProperty, new Binding("IstVerpasst"));
        inhalt.Children.Add(schloss);

        // The negative top and right margins push the dot 5 pixels past the corner; without hit
        // testing, clicks on it still reach the button.
        var punkt = new Ellipse
        {
            Width = 14,
            Height = 14,
            Margin = new Thickness(0, -5, -5, 0),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Fill = this.FindResource("PsBrushAccent") as IBrush,
            Stroke = this.FindResource("PsBrushSurfaceDicht") as IBrush,
            StrokeThickness = 2,
            IsHitTestVisible = false
        };
        punkt.Bind(Visual.IsVisibleProperty, new Binding("Ungebucht"));
        flaeche.Children.Add(punkt);

        var pfosten = new Border
        {
            Width = 6,
            HorizontalAlignment = HorizontalAlignment.Center,
            Background = this.FindResource("PsBrushAdventPfosten") as IBrush
        };
        // Only the post's height is bound; its width stays fixed at 6.
        pfosten.Bind(Layoutable.HeightProperty, new Binding("Pfosten"));
        aussen.Children.Add(pfosten);

        return aussen;
    }
}
