namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

using global::System;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Documents;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Controls.Shapes;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Data;
using global::Avalonia.Layout;
using global::Avalonia.Markup.Xaml.Styling;
using global::Avalonia.Media;
using global::Avalonia.Media.Immutable;
using global::Avalonia.Styling;
using global::MibeNix.Oberflaeche.Bausteine;
using global::MibeNix.Contracts.Telemetrie;

public partial class Spielkarte : global::Avalonia.Controls.UserControl
{
    private static void BaueOberflaeche(IServiceProvider dienste, Spielkarte karte)
    {
        var namen = new NameScope();

        karte.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        karte.Resources["Zoomknopf"] = XamlClosure_5.BaueZoomknopfthema(dienste);

        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(12),
            ClipToBounds = true,
            BorderThickness = new Thickness(1)
        };
        karte.Content = rahmen;
        rahmen.SetValue(Border.BorderBrushProperty, HoleRessource(rahmen, "PsBrushBorder"));
        rahmen.SetValue(Border.BackgroundProperty, HoleRessource(rahmen, "PsBrushWindowBg"));

        var buehne = Benenne(new Grid(), "Buehne", namen);
        rahmen.Child = buehne;

        var flaeche = Benenne(new Kartenflaeche(), "Flaeche", namen);
        flaeche.IsVisible = false;
        buehne.Children.Add(flaeche);

        var zoom = Benenne(new StackPanel
        {
            IsVisible = false,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(12)
        }, "Zoom", namen);
        buehne.Children.Add(zoom);

        var naeher = new Button
        {
            CornerRadius = new CornerRadius(8, 8, 0, 0),
            Content = "+"
        };
        zoom.Children.Add(naeher);
        SetzeThema(naeher, "Zoomknopf");
        naeher.Click += karte.AufNaeher;

        var weiter = new Button
        {
            Margin = new Thickness(0, -1, 0, 0),
            CornerRadius = new CornerRadius(0, 0, 8, 8),
            Content = "−"
        };
        zoom.Children.Add(weiter);
        SetzeThema(weiter, "Zoomknopf");
        weiter.Click += karte.AufWeiter;

        var blatt = Benenne(new Border
        {
            DataContext = null,
            IsVisible = false,
            Width = 280,
            Margin = new Thickness(12),
            Padding = new Thickness(14, 14, 14, 12),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            CornerRadius = new CornerRadius(14),
            BoxShadow = BoxShadows.Parse("0 10 28 0 #8C000000"),
            BorderThickness = new Thickness(1)
        }, "Blatt", namen);
        buehne.Children.Add(blatt);
        blatt.SetValue(Border.BackgroundProperty, HoleRessource(blatt, "PsBrushSurface"));
        blatt.SetValue(Border.BorderBrushProperty, HoleRessource(blatt, "PsBrushBorder"));

        var rolle = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        blatt.Child = rolle;

        var inhalt = new StackPanel();
        rolle.Content = inhalt;

        var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        inhalt.Children.Add(kopf);

        var punkt = new Ellipse
        {
            Width = 10,
            Height = 10,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        kopf.Children.Add(punkt);
        punkt.BindClass("faehrt", new Binding("Faehrt"), null!);
        punkt.BindClass("zuletzt", new Binding("Zuletzt"), null!);
        punkt.Styles.Add(PunktStil(punkt, new Style(x => x.OfType<Ellipse>()), "PsBrushPause"));
        punkt.Styles.Add(PunktStil(punkt, new Style(x => x.OfType<Ellipse>().Class("faehrt")), "PsBrushFahrt"));
        punkt.Styles.Add(PunktStil(punkt, new Style(x => x.OfType<Ellipse>().Class("zuletzt")), "PsBrushTextQuiet"));

        var titelSpalte = new StackPanel { Margin = new Thickness(0, 0, 8, 0) };
        Grid.SetColumn(titelSpalte, 1);
        kopf.Children.Add(titelSpalte);

        var titel = NeueZeile(titelSpalte, "PsBody", "Namenszeile", kuerzen: true);
        titel.FontSize = 14.5d;
        titel.FontWeight = FontWeight.Bold;

        var nichtDa = Benenne(NeuerText(titelSpalte, "PsMessname"), "Nichtda", namen);
        SetzeText(nichtDa, TextBlock.TextProperty, "Gerade nicht auf der Karte", dienste);

        var zustandszeile = Benenne(NeuerText(titelSpalte, "PsMessname"), "Zustandszeile", namen);
        var zeilenTeile = zustandszeile.Inlines ??= new InlineCollection();
        var zustand = new Run();
        Binde(zustand, Run.TextProperty, "ZustandText");
        zeilenTeile.Add(zustand);

        var entfolgen = new Button
        {
            Width = 26,
            Height = 26,
            CornerRadius = new CornerRadius(13),
            VerticalAlignment = VerticalAlignment.Center,
            Content = "×"
        };
        Grid.SetColumn(entfolgen, 2);
        kopf.Children.Add(entfolgen);
        SetzeThema(entfolgen, "Zoomknopf");
        SetzeText(entfolgen, ToolTip.TipProperty, "Nicht mehr folgen", dienste);
        entfolgen.Click += karte.AufNichtMehrFolgen;

        var klapper = Benenne(new Button
        {
            IsVisible = false,
            Margin = new Thickness(0, 10, 0, 0),
            Padding = new Thickness(10, 6, 10, 6),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center
        }, "Klapper", namen);
        inhalt.Children.Add(klapper);
        SetzeThema(klapper, "PsQuietButton");
        SetzeText(klapper, ContentControl.ContentProperty, "Details ▾", dienste);
        klapper.Click += karte.AufKlappen;

        var trenner = Benenne(new Border
        {
            Height = 1,
            Margin = new Thickness(0, 12, 0, 0)
        }, "Trenner", namen);
        inhalt.Children.Add(trenner);
        trenner.SetValue(Border.BackgroundProperty, HoleRessource(trenner, "PsBrushBorder"));

        var daten = Benenne(new StackPanel(), "Daten", namen);
        inhalt.Children.Add(daten);

        var linie = NeuerKasten(daten, "Bus");
        SetzeText(NeuerText(linie, "PsLabel"), TextBlock.TextProperty, "LINIE", dienste);
        NeueZeile(linie, "PsBody", "Linientext", kuerzen: true);
        NeueZeile(linie, "PsBody", "Lkw", kuerzen: true);
        NeueZeile(linie, "PsMessname", "Name");
        NeueZeile(linie, "PsMessname", "Kennzeichen");

        var ladung = NeuerKasten(daten, "ZeigeLadung");
        SetzeText(NeuerText(ladung, "PsLabel"), TextBlock.TextProperty, "LADUNG", dienste);
        NeueZeile(ladung, "PsBody", "Fracht", kuerzen: true);
        NeueZeile(ladung, "PsMessname", "FrachtGewichtText");

        var route = NeuerKasten(daten, "ZeigeStrecke");
        SetzeText(NeuerText(route, "PsLabel"), TextBlock.TextProperty, "ROUTE", dienste);
        NeueZeile(route, "PsBody", "VonZeile", kuerzen: true);
        NeueZeile(route, "PsBody", "NachZeile", kuerzen: true);
        var fortschritt = new ProgressBar { Margin = new Thickness(0, 6, 0, 4), Maximum = 1 };
        route.Children.Add(fortschritt);
        SetzeThema(fortschritt, "PsWertBalken");
        Binde(fortschritt, RangeBase.ValueProperty, "Fortschritt", BindingMode.OneWay);
        NeueZeile(route, "PsMessname", "Reststrecke");
        NeueZeile(route, "PsMessname", "EtaText");

        var schaden = NeuerKasten(daten, "ZeigeMesswerte");
        SetzeText(NeuerText(schaden, "PsLabel"), TextBlock.TextProperty, "SCHADEN", dienste);
        var schaeden = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)XamlClosure_5.BaueMesswertleiste(dienste)),
            ItemTemplate = new FuncDataTemplate<Messwert>((_, _) => (Control)XamlClosure_5.BaueMesswert(dienste))
        };
        schaden.Children.Add(schaeden);
        Binde(schaeden, ItemsControl.ItemsSourceProperty, "Messwerte");

        var sperre = Benenne(new Border { IsVisible = false }, "Sperre", namen);
        buehne.Children.Add(sperre);
        sperre.SetValue(Border.BackgroundProperty, HoleRessource(sperre, "PsBrushInputBg"));

        var sperrKasten = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 360,
            Margin = new Thickness(24),
            Padding = new Thickness(16, 10, 16, 10),
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1)
        };
        sperre.Child = sperrKasten;
        sperrKasten.SetValue(Border.BackgroundProperty, HoleRessource(sperrKasten, "PsBrushSurface"));
        sperrKasten.SetValue(Border.BorderBrushProperty, HoleRessource(sperrKasten, "PsBrushBorder"));

        var sperrInhalt = new StackPanel();
        sperrKasten.Child = sperrInhalt;

        var sperrhinweis = Benenne(NeuerText(sperrInhalt, "PsBody"), "Sperrhinweis", namen);
        sperrhinweis.FontWeight = FontWeight.SemiBold;
        sperrhinweis.TextAlignment = TextAlignment.Center;
        sperrhinweis.TextWrapping = TextWrapping.Wrap;

        var zumShop = Benenne(new Button
        {
            Margin = new Thickness(0, 10, 0, 0),
            Padding = new Thickness(16, 8, 16, 8),
            HorizontalAlignment = HorizontalAlignment.Center,
            IsVisible = false
        }, "ZumShop", namen);
        sperrInhalt.Children.Add(zumShop);
        SetzeThema(zumShop, "PsPrimaryButton");
        SetzeText(zumShop, ContentControl.ContentProperty, "Zum Shop", dienste);
        zumShop.Click += karte.AufZumShop;

        var meldung = Benenne(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        }, "Meldung", namen);
        buehne.Children.Add(meldung);
        SetzeText(meldung, TextBlock.TextProperty, "Karte wird geladen", dienste);
        SetzeThema(meldung, "PsMessname");

        NameScope.SetNameScope(karte, namen);
        namen.Complete();
    }

    private static T Benenne<T>(T element, string name, NameScope namen) where T : StyledElement
    {
        element.Name = name;
        namen.Register(name, element);
        return element;
    }

    private static object? HoleRessource(StyledElement ort, string schluessel)
    {
        if (ort.TryFindResource(schluessel, out var wert))
            return wert;
        return Application.Current?.FindResource(schluessel);
    }

    private static void SetzeThema(StyledElement element, string schluessel)
    {
        element.Theme = HoleRessource(element, schluessel) as ControlTheme;
    }

    private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string text, IServiceProvider dienste)
    {
        var wert = new TextExtension(text).ProvideValue(dienste);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }

    private static void Binde(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string pfad, BindingMode modus = BindingMode.Default)
    {
        ziel.Bind(eigenschaft, new Binding(pfad) { Mode = modus });
    }

    private static Style PunktStil(Ellipse punkt, Style stil, string pinsel)
    {
        stil.Setters.Add(new Setter(Shape.FillProperty, HoleRessource(punkt, pinsel)));
        return stil;
    }

    private static TextBlock NeuerText(Panel panel, string thema, bool kuerzen = false)
    {
        var text = new TextBlock();
        panel.Children.Add(text);
        SetzeThema(text, thema);
        if (kuerzen)
            text.TextTrimming = TextTrimming.CharacterEllipsis;
        return text;
    }

    private static TextBlock NeueZeile(Panel panel, string thema, string pfad, bool kuerzen = false)
    {
        var zeile = NeuerText(panel, thema, kuerzen);
        Binde(zeile, TextBlock.TextProperty, pfad);
        return zeile;
    }

    private static StackPanel NeuerKasten(Panel panel, string sichtbarkeit)
    {
        var kasten = new Border
        {
            Margin = new Thickness(0, 12, 0, 0),
            Padding = new Thickness(11, 10, 11, 10),
            CornerRadius = new CornerRadius(9),
            BorderThickness = new Thickness(1)
        };
        panel.Children.Add(kasten);
        kasten.SetValue(Border.BackgroundProperty, HoleRessource(kasten, "PsBrushInputBg"));
        kasten.SetValue(Border.BorderBrushProperty, HoleRessource(kasten, "PsBrushBorder"));
        Binde(kasten, Visual.IsVisibleProperty, sichtbarkeit);

        var inhalt = new StackPanel();
        kasten.Child = inhalt;
        return inhalt;
    }
}
