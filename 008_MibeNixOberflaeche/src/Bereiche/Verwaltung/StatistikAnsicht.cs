/*
 * Builds, in code instead of markup, the rows of a statistics ranking list. The static row
 * template produces one Border per item. Inside it, a nine-column grid is bound by property name
 * to the item's data context: rank, movement, a badge plus name, then six value cells. Themes,
 * brushes and fonts are looked up by resource key through observables, so they follow later
 * resource changes. During initialization the view also gives its trip list a separate template
 * for Fahrtzeile items.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Contracts.Statistik;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class StatistikAnsicht : UserControl
{
    /// <summary>
    /// Vorlage für eine Zeile der Statistik-Rangliste.
    /// </summary>
    public static readonly FuncDataTemplate<object> Zeilenvorlage = new((_, _) => BaueZeile());

    public StatistikAnsicht()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The template is assigned after base.OnInitialized. By then the constructor's
    /// InitializeComponent has run, so Fahrtenliste is available. Only items of type Fahrtzeile
    /// match this template.
    /// </summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Fahrtenliste.ItemTemplate = new FuncDataTemplate<Fahrtzeile>((_, _) => BaueStatistikZeile());
    }

    private static Control BaueZeile()
    {
        var zeile = new Border();
        Ressource(zeile, StyledElement.ThemeProperty, "PsRechtzeile");
        // The "ich" class follows IchSelbst, so only the player's own row picks up the styles written
        // for that class.
        zeile.BindClass("ich", new Binding("IchSelbst"), null!);

        // The widths fix columns 0 to 8 in the order the cells below use. Only column 2, the name,
        // is star-sized and takes whatever width the fixed columns leave.
        var raster = new Grid
        {
            VerticalAlignment = VerticalAlignment.Center,
            ColumnDefinitions = new ColumnDefinitions("44,54,*,70,80,120,150,90,90")
        };
        zeile.Child = raster;

        // With this format a Platz of 3 is shown as "3.". The "top" class is bound to IstTop
        // independently of the rank value.
        var platz = Zelle(0, "PsMesswert", new Binding("Platz") { StringFormat = "{0}." });
        platz.BindClass("top", new Binding("IstTop"), null!);
        raster.Children.Add(platz);

        var bewegung = Zelle(1, "PsMessname", new Binding("Bewegung"));
        // The same Richtung value feeds both class bindings, each with its own parameter. The
        // result Gleich.Wert returns for "1" and "-1" switches "hoch" and "runter" separately.
        bewegung.BindClass("hoch", new Binding("Richtung") { Converter = Gleich.Wert, ConverterParameter = "1" }, null!);
        bewegung.BindClass("runter", new Binding("Richtung") { Converter = Gleich.Wert, ConverterParameter = "-1" }, null!);
        raster.Children.Add(bewegung);

        var namensfeld = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(namensfeld, 2);
        // The tooltip is set on the whole name panel, so it also appears when hovering over the
        // badge.
        namensfeld.Bind(ToolTip.TipProperty, new Binding("Name"));
        raster.Children.Add(namensfeld);

        var kuerzel = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 9,
            FontWeight = FontWeight.Bold
        };
        Ressource(kuerzel, TextBlock.ForegroundProperty, "PsBrushAccentBright");
        kuerzel.Bind(TextBlock.TextProperty, new Binding("Kuerzel"));

        var logoflaeche = new Border
        {
            Width = 24,
            Height = 24,
            CornerRadius = new CornerRadius(5),
            Child = kuerzel
        };
        Ressource(logoflaeche, Border.BackgroundProperty, "PsBrushAccentDeep");

        // Groesse matches the 24 by 24 logo area it wraps.
        var logo = new Logorahmen
        {
            Groesse = 24,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = logoflaeche
        };
        logo.Bind(Logorahmen.RahmenProperty, new Binding("Rahmen"));
        // When HatAussehen is false the badge is hidden and takes no space, so the name moves to the
        // start of the cell.
        logo.Bind(Visual.IsVisibleProperty, new Binding("HatAussehen"));
        namensfeld.Children.Add(logo);

        var name = new Speditionsname
        {
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 360,
            FontSize = 12.5
        };
        Ressource(name, Avalonia.Controls.Primitives.TemplatedControl.FontFamilyProperty, "PsFont");
        Ressource(name, Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, "PsBrushTextPrimary");
        name.Bind(Speditionsname.TextProperty, new Binding("Name"));
        name.Bind(Speditionsname.NamensfarbeProperty, new Binding("Namensfarbe"));
        name.Bind(Speditionsname.SymbolProperty, new Binding("Symbol"));
        name.Bind(Speditionsname.LevelProperty, new Binding("Level"));
        namensfeld.Children.Add(name);

        // Columns 3 to 8 share the PsWert theme and differ only by column index and bound
        // property.
        raster.Children.Add(Zelle(3, "PsWert", new Binding("Fahrer")));
        raster.Children.Add(Zelle(4, "PsWert", new Binding("Fahrten")));
        raster.Children.Add(Zelle(5, "PsWert", new Binding("Km")));
        raster.Children.Add(Zelle(6, "PsWert", new Binding("Verdienst")));
        raster.Children.Add(Zelle(7, "PsWert", new Binding("JeKm")));
        raster.Children.Add(Zelle(8, "PsWert", new Binding("Schaden")));

        return zeile;
    }

    /// <summary>
    /// Places a text cell in the given column, styles it with the theme found under the key, and
    /// binds its text.
    /// </summary>
    private static TextBlock Zelle(int spalte, string thema, Binding text)
    {
        var zelle = new TextBlock();
        Grid.SetColumn(zelle, spalte);
        Ressource(zelle, StyledElement.ThemeProperty, thema);
        zelle.Bind(TextBlock.TextProperty, text);
        return zelle;
    }

    /// <summary>
    /// Binding to the resource observable, instead of reading the resource once, lets the property
    /// take a new value whenever the resource under this key changes for the control.
    /// </summary>
    private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
    }
}
