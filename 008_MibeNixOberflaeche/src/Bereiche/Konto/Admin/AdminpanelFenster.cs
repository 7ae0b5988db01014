/*
 * Builds the whole admin window in code, without markup: a three-column layout with a navigation
 * sidebar, a main area and an inbox column, plus a message overlay in the bottom-right corner.
 * BaueOberflaeche sets the window properties and installs the resource dictionary before it calls
 * the Baue* builders, which read brushes, fonts and themes through Pinsel, Schrift and Thema.
 * Nearly all displayed text and every visibility switch comes from bindings on the DataContext, so
 * the view model decides which section, badge, counter or message appears. All section panels of
 * the main area are created once and stay in the tree; their bindings only show or hide them.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Das Adminpanel.
/// </summary>
public partial class AdminpanelFenster : Avalonia.Controls.Window
{
    /// <summary>
    /// Order matters here: the builders under Content run only after Resources is assigned, so
    /// their resource lookups can see the merged shared dictionary and the two deferred themes.
    /// </summary>
    private void BaueOberflaeche()
    {
        Title = "Adminpanel";
        // The icon is loaded from an avares asset of the MibeNix.Oberflaeche assembly, and
        // AssetLoader.Open throws if no such resource is embedded, so moving or renaming the icon
        // makes window construction fail.
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://MibeNix.Oberflaeche/Assets/Icons/MibeNix.png")));
        Width = 1280;
        Height = 780;
        MinWidth = 1040;
        MinHeight = 640;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // This lookup runs before Resources is assigned a few lines below, so it cannot see the
        // window's own dictionary; the brush must come from resources above the window, otherwise
        // Pinsel returns null and Background is set to null.
        Background = Pinsel("PsBrushWindowBg");

        // The shared resources enter as a merged dictionary, so any key added directly to
        // ressourcen takes precedence over a same-named key in the shared set.
        var ressourcen = new ResourceDictionary();
        ressourcen.MergedDictionaries.Add(GemeinsameRessourcen());
        // AddDeferred stores a factory rather than a theme, so neither control theme is created
        // until some control first looks up its key.
        ressourcen.AddDeferred("Bereichsknopf", _ => NavigationsKnopfThema());
        ressourcen.AddDeferred("Postenknopf", _ => KachelKnopfThema());
        Resources = ressourcen;

        // The outer Grid has no rows or columns, so both children share one cell: the message
        // stack from BaueMeldungen is added second and therefore draws over the three-column
        // layout instead of taking space from it.
        Content = new Grid
        {
            Children =
            {
                new Grid
                {
                    // 232 pixels go to the sidebar, the rest to the main area, and Auto to the
                    // inbox. When the inbox border is hidden, its column measures to zero and the
                    // main area takes the whole remainder. Example: at the default width of 1280
                    // with the inbox shown, the main column gets 1280 − 232 − 300 = 748 pixels.
                    ColumnDefinitions = new ColumnDefinitions("232,*,Auto"),
                    Children =
                    {
                        BaueSeitenleiste(),
                        BaueHauptbereich(),
                        BaueEingangsleiste()
                    }
                },
                BaueMeldungen()
            }
        };
    }

    /// <summary>
    /// Sidebar in column 0: a header with the initials circle, display name and role badge, and
    /// below it a scrollable list of navigation groups that fills the star row. The
    /// FuncDataTemplate calls BaueNavigruppe once per Navigruppe item, and each generated control
    /// gets that item as its DataContext.
    /// </summary>
    private Border BaueSeitenleiste() => new Border
    {
        [Grid.ColumnProperty] = 0,
        Background = Pinsel("PsBrushSidebar"),
        BorderThickness = new Thickness(0, 0, 1, 0),
        BorderBrush = Pinsel("PsBrushBorder"),
        Child = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Children =
            {
                new Border
                {
                    [Grid.RowProperty] = 0,
                    Margin = new Thickness(16, 18, 16, 8),
                    Padding = new Thickness(0, 0, 0, 14),
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = Pinsel("PsBrushBorder"),
                    Child = new DockPanel
                    {
                        Children =
                        {
                            new Border
                            {
                                // Docked left, the 32 by 32 circle keeps its size while the name
                                // stack fills the rest of the DockPanel; a CornerRadius of 16 is
                                // half the size, which makes the border a circle.
                                [DockPanel.DockProperty] = Dock.Left,
                                Width = 32,
                                Height = 32,
                                CornerRadius = new CornerRadius(16),
                                VerticalAlignment = VerticalAlignment.Center,
                                Background = Pinsel("PsBrushAccentDeep"),
                                Child = new TextBlock
                                {
                                    FontFamily = Schrift("PsFont"),
                                    FontSize = 12,
                                    FontWeight = FontWeight.SemiBold,
                                    Foreground = Pinsel("PsBrushTextPrimary"),
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    [!TextBlock.TextProperty] = new Binding("Initialen")
                                }
                            },
                            new StackPanel
                            {
                                Margin = new Thickness(10, 0, 0, 0),
                                VerticalAlignment = VerticalAlignment.Center,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // CharacterEllipsis cuts a long Anzeigename with an
                                        // ellipsis instead of pushing past the 232-pixel sidebar.
                                        FontFamily = Schrift("PsFont"),
                                        FontSize = 14,
                                        Foreground = Pinsel("PsBrushTextPrimary"),
                                        TextTrimming = TextTrimming.CharacterEllipsis,
                                        [!TextBlock.TextProperty] = new Binding("Anzeigename")
                                    },
                                    new Panel
                                    {
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        Margin = new Thickness(0, 2, 0, 0),
                                        Children =
                                        {
                                            Rollenschild("PsBrushAccent", "PsBrushAccentBright", "StufeCyan"),
                                            Rollenschild("PsBrushPauseRand", "PsBrushPause", "StufeGelb"),
                                            Rollenschild("PsBrushUeberfaelligRand", "PsBrushUeberfaellig", "StufeLila"),
                                            Rollenschild("PsBrushFahrtRand", "PsBrushFahrt", "StufeGruen")
                                        }
                                    }
                                }
                            }
                        }
                    }
                },
                new ScrollViewer
                {
                    [Grid.RowProperty] = 1,
                    Margin = new Thickness(10, 0, 10, 14),
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Gruppen"),
                        ItemTemplate = new FuncDataTemplate<Navigruppe>((_, _) => BaueNavigruppe())
                    }
                }
            }
        }
    };

    /// <summary>
    /// Badge for one role level. All four badges sit in one Panel in the sidebar header, which lays
    /// them on top of each other, so the shown one is the one whose flag bound here is true; if
    /// several flags are true they overlap. Every badge shows the same Stufenname text and differs
    /// only in border colour, text colour and flag.
    /// </summary>
    private Border Rollenschild(string randPinsel, string textPinsel, string sichtbarkeit) => new Border
    {
        CornerRadius = new CornerRadius(4),
        Padding = new Thickness(8, 1, 8, 1),
        BorderThickness = new Thickness(1),
        BorderBrush = Pinsel(randPinsel),
        [!IsVisibleProperty] = new Binding(sichtbarkeit),
        Child = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 11,
            Foreground = Pinsel(textPinsel),
            [!TextBlock.TextProperty] = new Binding("Stufenname")
        }
    };

    /// <summary>
    /// Main area in column 1 with three rows: status bar, heading with the section explanation, and
    /// a star row for content. The content row puts every section panel and both notice boards into
    /// one cell, each shown by its own flag; if more than one flag is true, later children draw
    /// over earlier ones.
    /// </summary>
    private Grid BaueHauptbereich() => new Grid
    {
        [Grid.ColumnProperty] = 1,
        RowDefinitions = new RowDefinitions("Auto,Auto,*"),
        Children =
        {
            new Border
            {
                [Grid.RowProperty] = 0,
                Padding = new Thickness(22, 9, 22, 9),
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = Pinsel("PsBrushBorder"),
                Background = Pinsel("PsBrushSidebar"),
                Child = new DockPanel
                {
                    Children =
                    {
                        new TextBlock
                        {
                            // Docked right and added before the WrapPanel, so the Standzeile keeps
                            // its place while the WrapPanel, as last child, fills the remaining
                            // width and breaks the API status and counters onto further lines when
                            // the window is narrow.
                            [DockPanel.DockProperty] = Dock.Right,
                            Margin = new Thickness(18, 0, 0, 0),
                            FontFamily = Schrift("PsFont"),
                            FontSize = 12.5,
                            Foreground = Pinsel("PsBrushTextQuiet"),
                            [!TextBlock.TextProperty] = new Binding("Standzeile")
                        },
                        new WrapPanel
                        {
                            Children =
                            {
                                new StackPanel
                                {
                                    // Both status dots sit in front of the connection text.
                                    // ApiLaeuft and ApiStoerung choose which dot shows. If
                                    // neither is true, only the text remains.
                                    Orientation = Orientation.Horizontal,
                                    Margin = new Thickness(0, 0, 18, 0),
                                    Children =
                                    {
                                        Statuspunkt("PsBrushFahrt", "ApiLaeuft"),
                                        Statuspunkt("PsBrushDanger", "ApiStoerung"),
                                        new TextBlock
                                        {
                                            FontFamily = Schrift("PsFont"),
                                            FontSize = 12.5,
                                            Foreground = Pinsel("PsBrushTextQuiet"),
                                            [!TextBlock.TextProperty] = new Binding("Apizeile")
                                        }
                                    }
                                },
                                Zaehler("ZeigeInDerApp", "InDerApp", " in der App"),
                                Zaehler("ZeigeFahren", "Fahren", " fahren"),
                                Zaehler(null, "Wartend", " warten auf euch")
                            }
                        }
                    }
                }
            },
            new StackPanel
            {
                [Grid.RowProperty] = 1,
                Margin = new Thickness(22, 18, 22, 6),
                Children =
                {
                    new TextBlock
                    {
                        // Thema returns null if PsHeading is missing or not a ControlTheme, and
                        // the heading then falls back to the default TextBlock look with only the
                        // size set here.
                        Theme = Thema("PsHeading"),
                        FontSize = 21,
                        [!TextBlock.TextProperty] = new Binding("Titel")
                    },
                    new TextBlock
                    {
                        FontFamily = Schrift("PsFont"),
                        FontSize = 12.5,
                        Foreground = Pinsel("PsBrushTextQuiet"),
                        TextWrapping = TextWrapping.Wrap,
                        [!TextBlock.TextProperty] = new Binding("Bereichserklaerung")
                    }
                }
            },
            new Grid
            {
                [Grid.RowProperty] = 2,
                Margin = new Thickness(22, 12, 22, 22),
                Children =
                {
                    Tafel("Gesperrt", "Kein Zugang", new TextBlock
                    {
                        Theme = Thema("PsBody"),
                        [!TextBlock.TextProperty] = new Binding("Sperrgrund")
                    }),
                    Tafel("IstPlatzhalter", "Noch nicht gebaut", new TextBlock
                    {
                        Theme = Thema("PsBody"),
                        Text = "Folgt im nächsten Schritt"
                    }),
                    new DashboardTeil { [!IsVisibleProperty] = new Binding("IstDashboard") },
                    new EreignisseTeil { [!IsVisibleProperty] = new Binding("IstEreignisse") },
                    new TicketsTeil { [!IsVisibleProperty] = new Binding("IstTickets") },
                    new BenutzerTeil { [!IsVisibleProperty] = new Binding("IstBenutzer") },
                    new AntraegeTeil { [!IsVisibleProperty] = new Binding("IstAntraege") },
                    new LageTeil { [!IsVisibleProperty] = new Binding("IstLage") },
                    new SystemrollenTeil { [!IsVisibleProperty] = new Binding("IstSystemrollen") },
                    new AnkuendigungenTeil { [!IsVisibleProperty] = new Binding("IstAnkuendigungen") },
                    new UmfragenTeil { [!IsVisibleProperty] = new Binding("IstUmfragen") },
                    new SpeditionenTeil { [!IsVisibleProperty] = new Binding("IstSpeditionen") },
                    new BetatesterTeil { [!IsVisibleProperty] = new Binding("IstBetaTester") },
                    new FahrtenTeil { [!IsVisibleProperty] = new Binding("IstFahrten") },
                    new BetriebTeil { [!IsVisibleProperty] = new Binding("IstBetrieb") },
                    new DatenbankTeil { [!IsVisibleProperty] = new Binding("IstDatenbank") },
                    new ProtokollTeil { [!IsVisibleProperty] = new Binding("IstProtokoll") },
                    new UpdatesTeil { [!IsVisibleProperty] = new Binding("IstUpdates") },
                    new AuffaelligTeil { [!IsVisibleProperty] = new Binding("IstAuffaellig") },
                    new FunktionenTeil { [!IsVisibleProperty] = new Binding("IstFunktionen") },
                    new ProduktschluesselTeil { [!IsVisibleProperty] = new Binding("IstProduktschluessel") },
                    new AbosTeil { [!IsVisibleProperty] = new Binding("IstAbos") }
                }
            }
        }
    };

    /// <summary>
    /// Eight-pixel dot with a 6-pixel gap before the text. While its flag is false it takes no
    /// layout space, so the connection text moves left when neither dot shows.
    /// </summary>
    private Ellipse Statuspunkt(string fuellung, string sichtbarkeit) => new Ellipse
    {
        Width = 8,
        Height = 8,
        Margin = new Thickness(0, 0, 6, 0),
        VerticalAlignment = VerticalAlignment.Center,
        Fill = Pinsel(fuellung),
        [!IsVisibleProperty] = new Binding(sichtbarkeit)
    };

    /// <summary>
    /// Builds a counter from two runs: the first shows the bound number in semi-bold primary
    /// colour, the second the fixed text in rest, which carries its own leading space. Example:
    /// anzahl "Wartend" with value 2 and rest " warten auf euch" gives "2 warten auf euch".
    /// </summary>
    private TextBlock Zaehler(string? sichtbarkeit, string anzahl, string rest)
    {
        var text = new TextBlock
        {
            Margin = new Thickness(0, 0, 18, 0),
            FontFamily = Schrift("PsFont"),
            FontSize = 12.5,
            Foreground = Pinsel("PsBrushTextQuiet"),
            Inlines = new InlineCollection
            {
                new Run
                {
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Pinsel("PsBrushTextPrimary"),
                    [!Run.TextProperty] = new Binding(anzahl)
                },
                new Run { Text = rest }
            }
        };
        // A null sichtbarkeit leaves IsVisible at its default of true, which is how the waiting
        // counter always stays shown.
        if (sichtbarkeit != null)
        {
            text[!IsVisibleProperty] = new Binding(sichtbarkeit);
        }
        return text;
    }

    /// <summary>
    /// A titled notice board for states that take a section's place, here the blocked and the
    /// not-yet-built cases. VerticalAlignment Top keeps the board at its content height instead of
    /// stretching it over the star row.
    /// </summary>
    private Border Tafel(string sichtbarkeit, string titel, TextBlock inhalt) => new Border
    {
        Theme = Thema("Tafel"),
        VerticalAlignment = VerticalAlignment.Top,
        [!IsVisibleProperty] = new Binding(sichtbarkeit),
        Child = new StackPanel
        {
            Children =
            {
                new TextBlock
                {
                    // The label text is fixed, while the body control passed in supplies the
                    // variable part, bound or static.
                    Theme = Thema("PsLabel"),
                    Text = titel
                },
                inhalt
            }
        }
    };

    /// <summary>
    /// Inbox in column 2 at a fixed 300 pixels. Its visibility binds to the window's own
    /// BreitProperty through this[!BreitProperty], not to the DataContext, so it follows the window
    /// rather than the view model; when hidden, the Auto column collapses to zero.
    /// BaueEingangskarte renders each Eingangskarte item, and the quiet text below the list shows
    /// only while EingangLeer is true.
    /// </summary>
    private Border BaueEingangsleiste() => new Border
    {
        [Grid.ColumnProperty] = 2,
        Width = 300,
        Background = Pinsel("PsBrushSidebar"),
        BorderThickness = new Thickness(1, 0, 0, 0),
        BorderBrush = Pinsel("PsBrushBorder"),
        [!IsVisibleProperty] = this[!BreitProperty],
        Child = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(14, 16, 14, 16),
            Content = new StackPanel
            {
                Children =
                {
                    new TextBlock
                    {
                        FontFamily = Schrift("PsFontDisplay"),
                        FontSize = 15,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = Pinsel("PsBrushTextPrimary"),
                        Text = "Eingang"
                    },
                    new TextBlock
                    {
                        FontFamily = Schrift("PsFont"),
                        FontSize = 12.5,
                        Foreground = Pinsel("PsBrushTextQuiet"),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 2, 0, 0),
                        Text = "Alles, was gerade jemanden aus dem Team braucht. Ein Klick springt hin."
                    },
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Eingangskarten"),
                        ItemTemplate = new FuncDataTemplate<Eingangskarte>((_, _) => BaueEingangskarte())
                    },
                    new TextBlock
                    {
                        FontFamily = Schrift("PsFont"),
                        FontSize = 12.5,
                        Foreground = Pinsel("PsBrushTextQuiet"),
                        Margin = new Thickness(0, 10, 0, 0),
                        Text = "Nichts offen. Alles ruhig.",
                        [!IsVisibleProperty] = new Binding("EingangLeer")
                    }
                }
            }
        }
    };

    /// <summary>
    /// Overlay for messages, anchored bottom-right with a 22-pixel margin and at most 360 pixels
    /// wide, so long texts wrap. The two cards are stacked vertically, so the normal message and
    /// the error can show together, with the error below.
    /// </summary>
    private StackPanel BaueMeldungen() => new StackPanel
    {
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(22),
        MaxWidth = 360,
        Children =
        {
            Meldung("PsBrushBorder", "PsBrushFahrt", "ZeigeMeldung", "Meldung"),
            Meldung("PsBrushDangerRand", "PsBrushDanger", "ZeigeFehler", "Fehler")
        }
    };

    /// <summary>
    /// One floating message card: randPinsel and punktPinsel colour the border and the dot,
    /// sichtbarkeit names the flag that shows the card, and text names the bound property holding
    /// the message. The shadow string gives no horizontal offset, 8 pixels downward and a 24-pixel
    /// blur.
    /// </summary>
    private Border Meldung(string randPinsel, string punktPinsel, string sichtbarkeit, string text) => new Border
    {
        Margin = new Thickness(0, 8, 0, 0),
        Padding = new Thickness(14, 10, 14, 10),
        CornerRadius = new CornerRadius(10),
        BorderThickness = new Thickness(1),
        Background = Pinsel("PsBrushSurfaceDicht"),
        BorderBrush = Pinsel(randPinsel),
        BoxShadow = BoxShadows.Parse("0 8 24 0 #59000000"),
        [!IsVisibleProperty] = new Binding(sichtbarkeit),
        Child = new DockPanel
        {
            Children =
            {
                new Ellipse
                {
                    // The dot is top-aligned with a 5-pixel top margin so that it lines up with
                    // the first line of a wrapped message rather than with the middle of the
                    // block.
                    [DockPanel.DockProperty] = Dock.Left,
                    Width = 8,
                    Height = 8,
                    Margin = new Thickness(0, 5, 10, 0),
                    VerticalAlignment = VerticalAlignment.Top,
                    Fill = Pinsel(punktPinsel)
                },
                new TextBlock
                {
                    FontFamily = Schrift("PsFont"),
                    FontSize = 13,
                    Foreground = Pinsel("PsBrushTextPrimary"),
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new Binding(text)
                }
            }
        }
    };

    /// <summary>
    /// Resources are read once at build time, not bound, so a later change to a brush resource does
    /// not reach controls already built. A missing key or a value that is not a brush gives null,
    /// and the target property is then set to null.
    /// </summary>
    private IBrush? Pinsel(string schluessel) => this.FindResource(schluessel) as IBrush;

    /// <summary>
    /// Unlike the brush and theme lookups, a missing font key falls back to FontFamily.Default
    /// instead of null.
    /// </summary>
    private FontFamily Schrift(string schluessel) => this.FindResource(schluessel) as FontFamily ?? FontFamily.Default;

    /// <summary>
    /// Null when the key is missing or holds something other than a ControlTheme; setting Theme to
    /// null leaves the control with its default theme.
    /// </summary>
    private ControlTheme? Thema(string schluessel) => this.FindResource(schluessel) as ControlTheme;
}
