/*
 * Builds the visual pieces that display Xpoption items on the page, in code rather than markup.
 * The two template properties return a new FuncDataTemplate on every read. Each template ignores
 * its arguments and calls one of the two builders. The builders bind by path only, so their values
 * come from whatever data context the template host assigns. Resources such as brushes,
 * geometries, themes and fonts are looked up from this view at build time.
 */
namespace MibeNix.Oberflaeche.Bereiche.Spedition;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Shapes;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Data;
using global::Avalonia.Layout;
using global::Avalonia.Markup.Xaml;
using global::Avalonia.Media;
using global::Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

public partial class SpeditionsxpAnsicht : UserControl
{
    /// <summary>Die ganze Seite baut Aufbauen; die Markup-Fassung zeigt nur Rahmen und Kacheln.</summary>
    public SpeditionsxpAnsicht()
    {
        Aufbauen(new XamlIlContext.Context<SpeditionsxpAnsicht>(null) { RootObject = this }, this);
    }

    /// <summary>
    /// Vorlage für eine Option als Schloss-Symbol neben ihrem xp-Stand.
    /// </summary>
    private IDataTemplate XpStandVorlage =>
        new FuncDataTemplate<Xpoption>((_, _) => BaueXpStand());

    /// <summary>
    /// Vorlage für eine Option als wählbarer Knopf mit Logo, Text und Sperrzeile.
    /// </summary>
    private IDataTemplate XpOptionsVorlage =>
        new FuncDataTemplate<Xpoption>((_, _) => BaueXpOptionsknopf());

    /// <summary>
    /// Builds the small row of a lock symbol followed by the option's xp value, drawn in the muted
    /// text brush.
    /// </summary>
    private Control BaueXpStand()
    {
        var stand = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 4, 0, 0),
        };

        // Each FindResource result is cast with as, so a missing or mistyped resource leaves the
        // property null instead of throwing. Only the font has a fallback, FontFamily.Default.
        stand.Children.Add(new Path
        {
            Width = 10,
            Height = 10,
            Stretch = Stretch.Uniform,
            Fill = this.FindResource("PsBrushTextMuted") as IBrush,
            Data = this.FindResource("XpSchloss") as Geometry,
        });

        var text = new TextBlock
        {
            Margin = new Thickness(4, 0, 0, 0),
            FontFamily = this.FindResource("PsFont") as FontFamily ?? FontFamily.Default,
            FontSize = 11,
            Foreground = this.FindResource("PsBrushTextMuted") as IBrush,
        };
        // The binding has no source, so the text follows XpStand on the current data context.
        text.Bind(TextBlock.TextProperty, new Binding("XpStand"));
        stand.Children.Add(text);

        return stand;
    }

    private Control BaueXpOptionsknopf()
    {
        var knopf = new Button
        {
            Theme = this.FindResource("XpOptionsknopf") as ControlTheme,
        };
        // The classes gewaehlt and gesperrt are added and removed with the bound flags, so the
        // XpOptionsknopf theme can style selected and locked options differently.
        knopf.BindClass("gewaehlt", new Binding("IstGewaehlt"), null);
        knopf.BindClass("gesperrt", new Binding("IstGesperrt"), null);
        knopf.Bind(Button.CommandProperty, new Binding("WaehlenCommand"));

        var inhalt = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
        };
        knopf.Content = inhalt;

        // The logo placeholder is a 40×40 rounded square in the deep accent brush, with Groesse
        // set to the same 40.
        var logo = new Logorahmen
        {
            Groesse = 40,
            HorizontalAlignment = HorizontalAlignment.Center,
            Child = new Border
            {
                Width = 40,
                Height = 40,
                CornerRadius = new CornerRadius(8),
                Background = this.FindResource("PsBrushAccentDeep") as IBrush,
            },
        };
        logo.Bind(Logorahmen.RahmenProperty, new Binding("Rahmen"));
        inhalt.Children.Add(logo);

        var text = new TextBlock
        {
            Theme = this.FindResource("XpOptionstext") as ControlTheme,
        };
        text.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
        inhalt.Children.Add(text);

        var sperrzeile = new ContentControl
        {
            ContentTemplate = this.FindResource("Sperrzeile") as IDataTemplate,
        };
        // Binding to "." hands the whole option to the Sperrzeile template. The row stays in the
        // tree for every option but is shown only while IstGesperrt is true.
        sperrzeile.Bind(ContentControl.ContentProperty, new Binding("."));
        sperrzeile.Bind(Visual.IsVisibleProperty, new Binding("IstGesperrt"));
        inhalt.Children.Add(sperrzeile);

        return knopf;
    }
}
