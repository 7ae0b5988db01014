/*
 * Builds the branch page entirely in code: a scrolling stack with a header, an error line, and a
 * grid that holds the location list and the detail area. Every changing value comes from bindings
 * by property name on the DataContext. The list's SelectedItem and the detail's Content are both
 * bound to Gewaehlte, so picking a row fills the detail pane. Resources are looked up first in
 * this control's tree and then in the application.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Niederlassungen;
using MibeNix.Oberflaeche.Bausteine;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Zeigt die Niederlassungen je Spiel: links die Standorte als Liste, rechts die gewählte Niederlassung.</summary>
public partial class NiederlassungenAnsicht : UserControl
{
    public NiederlassungenAnsicht()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The merged resource dictionary is assigned before any style or builder calls Ressource, so
    /// those lookups can already find entries from this control's own dictionary. The background is
    /// fully transparent but not null, which in Avalonia lets the empty parts of the control
    /// receive pointer input.
    /// </summary>
    private void InitializeComponent()
    {
        Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        Resources = new ResourceDictionary { MergedDictionaries = { Ressourcenwoerterbuch() } };

        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("firmafehlt"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushPause")) }
        });
        Styles.Add(new Style(x => x.OfType<Path>().Class("zeichen"))
        {
            Setters = { new Setter(Shape.StrokeProperty, Ressource("PsBrushTextQuiet")) }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("klickbar").Descendant().OfType<Path>().Class("zeichen"))
        {
            Setters = { new Setter(Shape.StrokeProperty, Ressource("PsBrushAccent")) }
        });

        DataTemplates.Add(new FuncDataTemplate<Fahrzeugzeile>((_, _) => BaueFahrzeugzeile()));
        DataTemplates.Add(new FuncDataTemplate<Freierplatz>((_, _) => BaueFreierPlatz()));

        var seite = new StackPanel { Margin = new Thickness(0, 0, 4, 24) };
        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = seite
        };

        seite.Children.Add(BaueKopf());

        var fehler = new TextBlock { Margin = new Thickness(0, 0, 0, 10) };
        SetzeThema(fehler, "PsError");
        fehler.Bind(TextBlock.TextProperty, new Binding("Fehler"));
        seite.Children.Add(fehler);

        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("280,22,*") };
        raster.Children.Add(BaueStandortspalte());

        var detail = new ContentControl { Focusable = false };
        Grid.SetColumn(detail, 2);
        detail.Bind(ContentControl.ContentProperty, new Binding("Gewaehlte"));
        detail.Bind(IsVisibleProperty, new Binding("HatGewaehlte"));
        detail.ContentTemplate = new FuncDataTemplate<Niederlassungskarte>((_, _) => BaueNiederlassungsdetail());
        raster.Children.Add(detail);

        seite.Children.Add(raster);
    }

    /// <summary>
    /// Column "*" holds the game choice and the counts. Column "Auto" holds the buy button, so it
    /// stays at its natural width on the right.
    /// </summary>
    private Grid BaueKopf()
    {
        var kopf = new Grid
        {
            Margin = new Thickness(0, 0, 0, 18),
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };

        var links = new StackPanel { VerticalAlignment = VerticalAlignment.Center };

        var spielwahl = new StackPanel { Orientation = Orientation.Horizontal };
        spielwahl.Bind(IsVisibleProperty, new Binding("ZeigeSpielwahl"));

        // The two radio buttons use different GroupName values, so they do not uncheck each other.
        // Keeping only one game selected is left to the two-way IstEts2 and IstAts bindings.
        var ets2 = new RadioButton { GroupName = "NlSpielEts2", Content = "Euro Truck Simulator 2" };
        SetzeThema(ets2, "PsSegment");
        ets2.Bind(ToggleButton.IsCheckedProperty, new Binding("IstEts2") { Mode = BindingMode.TwoWay });
        spielwahl.Children.Add(ets2);

        var ats = new RadioButton { GroupName = "NlSpielAts", Content = "American Truck Simulator" };
        SetzeThema(ats, "PsSegment");
        ats.Bind(ToggleButton.IsCheckedProperty, new Binding("IstAts") { Mode = BindingMode.TwoWay });
        spielwahl.Children.Add(ats);

        links.Children.Add(spielwahl);

        // This produces one line of the form "counter · balance" from two one-way bound runs with
        // fixed separators between them.
        var stand = new TextBlock();
        SetzeThema(stand, "PsMessname");
        stand.FontSize = 12.5;
        var anzahl = new Run();
        anzahl.Bind(Run.TextProperty, new Binding("Zaehlertext") { Mode = BindingMode.OneWay });
        stand.Inlines!.Add(anzahl);
        stand.Inlines.Add(" ");
        stand.Inlines.Add(new Run { Text = "·" });
        stand.Inlines.Add(" ");
        var geld = new Run();
        geld.Bind(Run.TextProperty, new Binding("Guthabentext") { Mode = BindingMode.OneWay });
        stand.Inlines.Add(geld);
        links.Children.Add(stand);

        kopf.Children.Add(links);

        var kaufen = new Button { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(kaufen, 1);
        SetzeThema(kaufen, "PsPrimaryButton");
        kaufen.Padding = new Thickness(20, 0, 20, 0);
        kaufen.Height = 40;
        kaufen.Bind(Button.CommandProperty, new Binding("OeffneKaufCommand"));
        // The buy button in the header and the dashed button in the list use the same command and
        // the same visibility flag, so both appear or disappear together.
        kaufen.Bind(IsVisibleProperty, new Binding("DarfAnlegen"));

        var inhalt = new StackPanel { Orientation = Orientation.Horizontal };
        var plus = new Path();
        SetzeThema(plus, "NlStrich");
        plus.Width = 14;
        plus.Height = 14;
        // The stroke is set after the theme. A local value takes precedence over the theme's
        // setters, so this colour wins.
        plus.Stroke = Ressource("PsBrushWindowBg") as IBrush;
        plus.Data = Ressource("NlBildPlus") as Geometry;
        inhalt.Children.Add(plus);

        var beschriftung = new TextBlock();
        // The extension is given a null service provider. SetzeText then accepts either a binding
        // or a plain value.
        SetzeText(beschriftung, new TextExtension("Niederlassung kaufen").ProvideValue(null!));
        beschriftung.Margin = new Thickness(8, 0, 0, 0);
        beschriftung.VerticalAlignment = VerticalAlignment.Center;
        inhalt.Children.Add(beschriftung);

        kaufen.Content = inhalt;
        kopf.Children.Add(kaufen);

        return kopf;
    }

    private StackPanel BaueStandortspalte()
    {
        var spalte = new StackPanel();

        var liste = new ListBox();
        SetzeThema(liste, "PsPlainList");
        liste.ItemContainerTheme = Ressource("PsListRow") as ControlTheme;
        liste.Bind(ItemsControl.ItemsSourceProperty, new Binding("Meine"));
        // The two-way selection writes the clicked card back to Gewaehlte, and the detail
        // ContentControl shows that same card.
        liste.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Gewaehlte") { Mode = BindingMode.TwoWay });
        liste.ItemsPanel = new FuncTemplate<Panel?>(() => BaueStandortPanel());
        liste.ItemTemplate = new FuncDataTemplate<Niederlassungskarte>((_, _) => BaueStandortkarte());
        spalte.Children.Add(liste);

        var neu = new Button();
        SetzeThema(neu, "PsHuelle");
        neu.Bind(Button.CommandProperty, new Binding("OeffneKaufCommand"));
        neu.Bind(IsVisibleProperty, new Binding("DarfAnlegen"));

        var flaeche = new Panel { Height = 50 };
        // Avalonia scales dash lengths by the stroke thickness. With 1.2, the pattern draws 6 px
        // dashes with 4.8 px gaps.
        var rahmen = new Rectangle
        {
            RadiusX = 16,
            RadiusY = 16,
            Fill = new ImmutableSolidColorBrush(0x00FFFFFFu),
            StrokeThickness = 1.2,
            StrokeDashArray = new AvaloniaList<double> { 5, 4 },
            Stroke = Ressource("PsBrushBorder") as IBrush
        };
        flaeche.Children.Add(rahmen);

        var mitte = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        var plus = new Path();
        SetzeThema(plus, "NlStrich");
        plus.Width = 14;
        plus.Height = 14;
        plus.Stroke = Ressource("PsBrushTextMuted") as IBrush;
        plus.Data = Ressource("NlBildPlus") as Geometry;
        mitte.Children.Add(plus);

        var beschriftung = new TextBlock();
        SetzeText(beschriftung, new TextExtension("Neue Niederlassung").ProvideValue(null!));
        beschriftung.Margin = new Thickness(8, 0, 0, 0);
        beschriftung.VerticalAlignment = VerticalAlignment.Center;
        // If the font resource is missing or is not a FontFamily, the cast yields null and the
        // default font is used instead.
        beschriftung.FontFamily = Ressource("PsFont") as FontFamily ?? FontFamily.Default;
        beschriftung.FontSize = 13;
        beschriftung.Foreground = Ressource("PsBrushTextMuted") as IBrush;
        mitte.Children.Add(beschriftung);

        flaeche.Children.Add(mitte);
        neu.Content = flaeche;
        spalte.Children.Add(neu);

        var leer = new TextBlock();
        SetzeText(leer, new TextExtension("Noch keine Niederlassung in diesem Spiel. Die erste ist geschenkt.").ProvideValue(null!));
        leer.Margin = new Thickness(2, 10, 0, 0);
        leer.TextWrapping = TextWrapping.Wrap;
        SetzeThema(leer, "PsMessname");
        leer.FontSize = 12;
        leer.Bind(IsVisibleProperty, new Binding("KeineNiederlassungen"));
        spalte.Children.Add(leer);

        return spalte;
    }

    /// <summary>
    /// The lookup searches this control and its ancestors first and falls back to the application
    /// resources. Callers cast the result with "as", so a value of the wrong type becomes null.
    /// </summary>
    private object? Ressource(string schluessel) =>
        this.TryFindResource(schluessel, out var wert) ? wert : Application.Current?.FindResource(schluessel);

    /// <summary>
    /// When the found value is not a ControlTheme, Theme is set to null and the element gets no
    /// explicit theme.
    /// </summary>
    private void SetzeThema(StyledElement element, string schluessel) =>
        element.Theme = Ressource(schluessel) as ControlTheme;

    private static void SetzeText(TextBlock ziel, object? wert)
    {
        // A binding is attached to Text so the text can update later. Any other value is converted
        // once with ToString, and null leaves the text null.
        if (wert is BindingBase bindung)
            ziel.Bind(TextBlock.TextProperty, bindung);
        else
            ziel.Text = wert?.ToString();
    }
}
