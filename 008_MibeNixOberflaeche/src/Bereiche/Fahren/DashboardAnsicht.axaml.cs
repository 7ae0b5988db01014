/*
 * Builds the driving dashboard in code: resources, class-based styles, and a grid whose layout
 * adapts to its own size. The grid's width and height pass through the "FahrtMass" converter into
 * its Tag. Each "wahl:" binding then uses that Tag to pick one of five listed values for column
 * widths, row heights and panel placement. Visible texts go through SetzeText.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using MibeNix.Contracts.Statistik;
using MibeNix.Fahrt;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Views;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class DashboardAnsicht : UserControl
{
    public DashboardAnsicht()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        var namen = new NameScope();

        Background = Brushes.Transparent;

        var ressourcen = new ResourceDictionary();
        ressourcen.MergedDictionaries.Add(ErstesEingebundenesWoerterbuch());
        ressourcen.MergedDictionaries.Add(ZweitesEingebundenesWoerterbuch());
        ressourcen["FahrtMass"] = ErstelleFahrtMass();
        ressourcen["Kachel"] = ErstelleKachel();
        ressourcen["Kachelwert"] = ErstelleKachelwert();
        ressourcen["Firmenkacheln"] = ErstelleFirmenkacheln();
        Resources = ressourcen;

        Styles.Add(new Style(x => x.OfType<ToggleButton>().Class("fahrerkopf"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate((_, bereich) => ErstelleFahrerkopfVorlage(bereich)))
            }
        });
        Styles.Add(new Style(x => x.OfType<ToggleButton>().Class("fahrerkopf").Class(":pointerover")
            .Template().OfType<Border>().Name("Zeile"))
        {
            Setters = { new Setter(Border.BackgroundProperty, Ressource("PsBrushInputBg")) }
        });
        Styles.Add(new Style(x => x.OfType<Path>().Class("aufklapp"))
        {
            Setters =
            {
                new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(0deg)")),
                new Setter(Animatable.TransitionsProperty, new Transitions
                {
                    new TransformOperationsTransition
                    {
                        Property = Visual.RenderTransformProperty,
                        Duration = TimeSpan.FromMilliseconds(150)
                    }
                })
            }
        });
        Styles.Add(new Style(x => x.OfType<Path>().Class("aufklapp").Class("offen"))
        {
            Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(180deg)")) }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("zustand"))
        {
            Setters =
            {
                new Setter(TextBlock.FontFamilyProperty, Ressource("PsFontDisplay")),
                new Setter(TextBlock.FontSizeProperty, 15d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushTextMuted"))
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("zustand").Class("Verbunden"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushFahrt")) }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("zustand").Class("Pause"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushPause")) }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("zustand").Class("nurApp"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 13d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Normal)
            }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("kuerzel").Class("partner"))
        {
            Setters = { new Setter(Border.BorderBrushProperty, Ressource("PsBrushAccent")) }
        });
        Styles.Add(new Style(x => x.OfType<Ellipse>().Class("afkLampe"))
        {
            Setters = { new Setter(Shape.FillProperty, Ressource("PsBrushDanger")) }
        });
        Styles.Add(new Style(x => x.OfType<Ellipse>().Class("afkLampe").Class("laeuft"))
        {
            Setters = { new Setter(Shape.FillProperty, Ressource("PsBrushFahrt")) }
        });
        Styles.Add(new Style(x => x.OfType<Grid>().Class("dashboard"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(30, 26, 30, 26)) }
        });
        Styles.Add(new Style(x => x.OfType<Grid>().Class("dashboard").Class("pause"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(30, 26, 30, 150)) }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("touren"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 40)) }
        });
        Styles.Add(new Style(x => x.OfType<Border>().Class("touren").Class("pause"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(0)) }
        });

        var raster = new Grid { Name = "Raster" };
        Content = raster;
        namen.Register("Raster", raster);
        raster.Classes.Add("dashboard");
        raster.BindClass("pause", PauseBindung(), null);

        var fahrtMass = Ressource("FahrtMass");
        raster.Bind(TagProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter?)fahrtMass,
            ConverterParameter = "raster:940:509:1440",
            Bindings =
            {
                new Binding("Bounds.Width") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) },
                new Binding("Bounds.Height") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) }
            }
        });

        Binding Wahl(string parameter) => new Binding(nameof(Tag))
        {
            Source = raster,
            Converter = (IValueConverter?)fahrtMass,
            ConverterParameter = parameter
        };

        raster.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
        var zwischenspalte = new ColumnDefinition();
        zwischenspalte.Bind(ColumnDefinition.WidthProperty, Wahl("wahl:0:12:12:12:12"));
        raster.ColumnDefinitions.Add(zwischenspalte);
        var seitenspalte = new ColumnDefinition();
        seitenspalte.Bind(ColumnDefinition.WidthProperty, Wahl("wahl:0:360:420:420:420"));
        raster.ColumnDefinitions.Add(seitenspalte);

        raster.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        raster.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        var fahrerzeile = new RowDefinition(1, GridUnitType.Star);
        fahrerzeile.Bind(RowDefinition.MinHeightProperty, Wahl("wahl:350:0:0:0:0"));
        raster.RowDefinitions.Add(fahrerzeile);
        var abstandszeile = new RowDefinition();
        abstandszeile.Bind(RowDefinition.HeightProperty, Wahl("wahl:12:0:0:0:0"));
        raster.RowDefinitions.Add(abstandszeile);
        var tourenzeile = new RowDefinition(1, GridUnitType.Star);
        tourenzeile.Bind(RowDefinition.MinHeightProperty, Wahl("wahl:128:0:0:0:0"));
        tourenzeile.Bind(RowDefinition.MaxHeightProperty, Wahl("wahl:260:0:0:0:0"));
        raster.RowDefinitions.Add(tourenzeile);

        var firmenwahl = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 14)
        };
        raster.Children.Add(firmenwahl);
        Grid.SetRow(firmenwahl, 0);
        firmenwahl.Bind(Grid.ColumnProperty, Wahl("wahl:0:0:2:0:2"));
        firmenwahl.Bind(Grid.ColumnSpanProperty, Wahl("wahl:3:3:1:3:1"));
        firmenwahl.Bind(IsVisibleProperty, new Binding("HatFirmenreiter"));

        var spedition = Segment("DashboardSpedition", "IstSpeditionsreiter");
        SetzeText(spedition, ContentControl.ContentProperty, "Spedition");
        firmenwahl.Children.Add(spedition);

        var busunternehmen = Segment("DashboardBusunternehmen", "IstBusreiter");
        SetzeText(busunternehmen, ContentControl.ContentProperty, "Busunternehmen");
        firmenwahl.Children.Add(busunternehmen);

        var firmenkacheln = new ContentControl
        {
            ContentTemplate = Ressource("Firmenkacheln") as IDataTemplate
        };
        raster.Children.Add(firmenkacheln);
        Grid.SetRow(firmenkacheln, 1);
        firmenkacheln.Bind(Grid.ColumnProperty, Wahl("wahl:0:0:2:0:2"));
        firmenkacheln.Bind(Grid.ColumnSpanProperty, Wahl("wahl:3:3:1:3:1"));
        firmenkacheln.Bind(ContentControl.ContentProperty, new Binding("Gewaehlt"));

        var touren = new Border
        {
            Padding = new Thickness(18, 14, 18, 14),
            CornerRadius = new CornerRadius(12),
            Background = Ressource("PsBrushSidebar") as IBrush,
            BorderThickness = new Thickness(1),
            BorderBrush = Ressource("PsBrushBorder") as IBrush
        };
        raster.Children.Add(touren);
        touren.Bind(Grid.RowProperty, Wahl("wahl:4:2:2:2:2"));
        touren.Bind(Grid.ColumnProperty, Wahl("wahl:0:2:2:2:2"));
        touren.Bind(Grid.ColumnSpanProperty, Wahl("wahl:3:1:1:1:1"));
        touren.Classes.Add("touren");
        touren.BindClass("pause", PauseBindung(), null);

        var tourenraster = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        touren.Child = tourenraster;

        var tourentitel = new TextBlock { Theme = Ressource("PsLabel") as ControlTheme };
        SetzeText(tourentitel, TextBlock.TextProperty, "Deine letzten Touren");
        tourenraster.Children.Add(tourentitel);

        var tourenscroller = new ScrollViewer
        {
            Margin = new Thickness(0, 10, 0, 0),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetRow(tourenscroller, 1);
        tourenraster.Children.Add(tourenscroller);

        var tourenliste = new StackPanel { Margin = new Thickness(0, 0, 6, 0) };
        tourenscroller.Content = tourenliste;

        var fahrten = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Fahrtzeile>((_, bereich) => ErstelleFahrtzeile(bereich))
        };
        fahrten.Bind(ItemsControl.ItemsSourceProperty, new Binding("LetzteTouren"));
        tourenliste.Children.Add(fahrten);

        var keineTouren = new TextBlock { Theme = Ressource("PsMessname") as ControlTheme };
        SetzeText(keineTouren, TextBlock.TextProperty, "Noch keine Tour abgeliefert.");
        keineTouren.Bind(IsVisibleProperty, new Binding("KeineTouren"));
        tourenliste.Children.Add(keineTouren);

        var fahrerbereich = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        raster.Children.Add(fahrerbereich);
        fahrerbereich.Bind(Grid.RowProperty, Wahl("wahl:2:2:0:2:0"));
        fahrerbereich.Bind(Grid.RowSpanProperty, Wahl("wahl:1:1:3:1:3"));
        Grid.SetColumn(fahrerbereich, 0);
        fahrerbereich.Bind(Grid.ColumnSpanProperty, Wahl("wahl:3:1:1:1:1"));

        var kopfleiste = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
        Grid.SetRow(kopfleiste, 0);
        kopfleiste.Bind(DataContextProperty, new Binding("Fahrt"));
        fahrerbereich.Children.Add(kopfleiste);

        var abwesenheitKnopf = new Button
        {
            Margin = new Thickness(8, 2, 0, 0),
            VerticalAlignment = VerticalAlignment.Top,
            Cursor = new Cursor(StandardCursorType.Hand),
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0)
        };
        DockPanel.SetDock(abwesenheitKnopf, Dock.Right);
        abwesenheitKnopf.Bind(ToolTip.TipProperty, new Binding("AntiAfkHinweis"));
        abwesenheitKnopf.Bind(Button.CommandProperty, new Binding("SchalteAntiAfkCommand"));
        abwesenheitKnopf.Bind(IsVisibleProperty, new Binding("ZeigeAntiAfk"));
        kopfleiste.Children.Add(abwesenheitKnopf);

        var abwesenheitRahmen = new Border
        {
            Padding = new Thickness(10, 5, 10, 5),
            CornerRadius = new CornerRadius(8),
            Background = Ressource("PsBrushAbteilung") as IBrush,
            BorderThickness = new Thickness(1),
            BorderBrush = Ressource("PsBrushBorder") as IBrush
        };
        abwesenheitKnopf.Content = abwesenheitRahmen;

        var abwesenheitInhalt = new StackPanel { Orientation = Orientation.Horizontal };
        abwesenheitRahmen.Child = abwesenheitInhalt;

        var lampe = new Ellipse
        {
            Width = 10,
            Height = 10,
            VerticalAlignment = VerticalAlignment.Center
        };
        lampe.Classes.Add("afkLampe");
        lampe.BindClass("laeuft", new Binding("AntiAfkLaeuft"), null);
        abwesenheitInhalt.Children.Add(lampe);

        var abwesenheitText = new TextBlock
        {
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Theme = Ressource("PsMessname") as ControlTheme
        };
        abwesenheitText.Bind(TextBlock.TextProperty, new Binding("AntiAfkText"));
        abwesenheitInhalt.Children.Add(abwesenheitText);

        var auswahlleiste = new WrapPanel();
        kopfleiste.Children.Add(auswahlleiste);

        var unterwegsTitel = new TextBlock
        {
            Theme = Ressource("PsLabel") as ControlTheme,
            Margin = new Thickness(4, 0, 14, 6),
            VerticalAlignment = VerticalAlignment.Center
        };
        unterwegsTitel.Bind(IsVisibleProperty, Wahl("wahl:1:0:0:1:1"));
        SetzeText(unterwegsTitel, TextBlock.TextProperty, "Fahrer unterwegs");
        auswahlleiste.Children.Add(unterwegsTitel);

        var ansichtswahl = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 10, 6),
            VerticalAlignment = VerticalAlignment.Center
        };
        ansichtswahl.Bind(DataContextProperty, Vorfahr("DataContext"));
        auswahlleiste.Children.Add(ansichtswahl);

        var fahrerkarten = Segment("DashboardFahrerkarten", "IstFahrerkarten");
        SetzeText(fahrerkarten, ContentControl.ContentProperty, "Fahrerkarten");
        ansichtswahl.Children.Add(fahrerkarten);

        var livekarteWahl = Segment("DashboardLivekarte", "IstLivekarte");
        SetzeText(livekarteWahl, ContentControl.ContentProperty, "Live-Karte");
        ansichtswahl.Children.Add(livekarteWahl);

        var spielwahl = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 10, 6)
        };
        spielwahl.Bind(DataContextProperty, Vorfahr("DataContext"));
        spielwahl.Bind(IsVisibleProperty, new Binding("ZeigeKartenwerkzeuge"));
        auswahlleiste.Children.Add(spielwahl);

        var ets2 = Segment("DashboardEts2", "IstEts2");
        ets2.Content = "Euro Truck Simulator 2";
        spielwahl.Children.Add(ets2);

        var ats = Segment("DashboardAts", "IstAts");
        ats.Content = "American Truck Simulator";
        spielwahl.Children.Add(ats);

        var eigenesFenster = new Button
        {
            Theme = Ressource("PsQuietButton") as ControlTheme,
            Margin = new Thickness(0, 0, 10, 6),
            Padding = new Thickness(12, 6, 12, 6),
            VerticalAlignment = VerticalAlignment.Center
        };
        SetzeText(eigenesFenster, ContentControl.ContentProperty, "Als eigenes Fenster");
        eigenesFenster.Bind(DataContextProperty, Vorfahr("DataContext"));
        eigenesFenster.Bind(Button.CommandProperty, new Binding("OeffneLivekartenfensterCommand"));
        eigenesFenster.Bind(IsVisibleProperty, new Binding("ZeigeKartenwerkzeuge"));
        auswahlleiste.Children.Add(eigenesFenster);

        var kartenscroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetRow(kartenscroller, 1);
        kartenscroller.Bind(IsVisibleProperty, Vorfahr("DataContext.IstFahrerkarten"));
        kartenscroller.Bind(DataContextProperty, new Binding("Fahrt"));
        fahrerbereich.Children.Add(kartenscroller);

        var karten = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel>(ErstelleKartenPanel),
            ItemTemplate = new FuncDataTemplate<Fahrerkarte>((_, bereich) => ErstelleFahrerkarte(bereich))
        };
        karten.Bind(ItemsControl.ItemsSourceProperty, Vorfahr("DataContext.Firmenfahrer"));
        kartenscroller.Content = karten;

        var leerbereich = new Panel();
        Grid.SetRow(leerbereich, 1);
        leerbereich.Bind(IsVisibleProperty, Vorfahr("DataContext.IstFahrerkarten"));
        fahrerbereich.Children.Add(leerbereich);

        var leerhinweis = new Border
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(32, 24, 32, 24),
            CornerRadius = new CornerRadius(12),
            Background = Ressource("PsBrushSurface") as IBrush,
            BorderThickness = new Thickness(1),
            BorderBrush = Ressource("PsBrushBorder") as IBrush
        };
        leerhinweis.Bind(DataContextProperty, new Binding("Fahrt"));
        leerhinweis.Bind(IsVisibleProperty, Vorfahr("DataContext.KeineFirmenfahrer"));
        leerbereich.Children.Add(leerhinweis);

        var leerinhalt = new StackPanel();
        leerhinweis.Child = leerinhalt;

        var leertitel = new TextBlock();
        SetzeText(leertitel, TextBlock.TextProperty, "Gerade ist niemand unterwegs");
        leertitel.Theme = Ressource("PsHeading") as ControlTheme;
        leertitel.FontSize = 17;
        leertitel.TextAlignment = TextAlignment.Center;
        leertitel.Foreground = Ressource("PsBrushTextQuiet") as IBrush;
        leerinhalt.Children.Add(leertitel);

        var leertext = new TextBlock();
        SetzeText(leertext, TextBlock.TextProperty, "Sobald jemand aus deiner Spedition das Spiel startet, erscheint er hier.");
        leertext.Theme = Ressource("PsMessname") as ControlTheme;
        leertext.Margin = new Thickness(0, 6, 0, 0);
        leertext.TextAlignment = TextAlignment.Center;
        leertext.Bind(IsVisibleProperty, Vorfahr("DataContext.IstSpeditionsreiter"));
        leerinhalt.Children.Add(leertext);

        var livekarte = new Livekarte();
        Grid.SetRow(livekarte, 1);
        livekarte.Bind(IsVisibleProperty, new Binding("IstLivekarte"));
        fahrerbereich.Children.Add(livekarte);

        NameScope.SetNameScope(this, namen);
        namen.Complete();
    }

    private RadioButton Segment(string gruppe, string auswahl)
    {
        var knopf = new RadioButton
        {
            Theme = Ressource("PsSegment") as ControlTheme,
            GroupName = gruppe
        };
        // TwoWay so that clicking a segment writes the selection back to the bound flag.
        knopf.Bind(ToggleButton.IsCheckedProperty, new Binding(auswahl) { Mode = BindingMode.TwoWay });
        return knopf;
    }

    /// <summary>
    /// The "False" fallback keeps the pause class off while the path cannot be resolved.
    /// </summary>
    private static Binding PauseBindung() => new Binding("DataContext.Pausen.Sichtbar")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ShellAnsicht) },
        FallbackValue = "False"
    };

    private static Binding Vorfahr(string pfad) => new Binding(pfad)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string text)
    {
        // TextExtension may yield a binding, which is bound, or a plain value, which is set
        // directly.
        object? wert = new TextExtension(text).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }

    private object? Ressource(string schluessel)
    {
        // Resources are looked up on this control first, then on the application.
        if (this.TryFindResource(schluessel, out var wert))
            return wert;
        return Application.Current?.FindResource(schluessel);
    }
}
