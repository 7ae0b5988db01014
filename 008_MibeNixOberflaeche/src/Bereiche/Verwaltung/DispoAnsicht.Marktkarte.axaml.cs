/*
 * Builds in code the market card that DispoAnsicht shows for an offered freight job: a themed
 * Border that stacks a header, a route row, key figures and an expandable detail grid. The
 * bindings come in three kinds. Auftrag, Stadt and Kennzahl read "Angebot.<name>" from the card's
 * data context. Offen, Resttext, Ablauf, Anhaengertext and the badge flags read that data context
 * directly. Modell reaches the DataContext of the nearest UserControl ancestor for the shared
 * entry field, the part price and the commands. Fixed labels go through Beschriftet, and the
 * card's Offen value drives both its "offen" class and whether the details show.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>Dispositions-Ansicht: Marktkarten fuer offene Frachtauftraege. Ein
/// Klick auf eine Karte klappt ihre Einzelheiten auf; dort laesst sich eine
/// Teilmenge der Fracht annehmen.</summary>
public partial class DispoAnsicht : UserControl
{
    /// <summary>Baut eine Marktkarte fuer einen Auftrag aus dem Markt.</summary>
    Control MarktkarteBauen()
    {
        // The card's appearance comes from the "Marktkarte" theme; only structure and bindings are
        // set here in code.
        var karte = new Border { Theme = Thema("Marktkarte") };
        // Adds the "offen" style class while Offen is true and removes it when Offen is false;
        // Einzelheiten binds its visibility to the same property, so the class and the expanded
        // part change together.
        karte.BindClass("offen", new Binding("Offen"), null!);
        // Registering for Direct and Bubble lets a release on any child text reach KarteGeklickt
        // as it bubbles up. Because handledEventsToo stays false, releases that a child has
        // already marked handled never arrive here.
        karte.AddHandler(InputElement.PointerReleasedEvent, KarteGeklickt, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        // The children's order is their vertical order on the card. The detail grid comes last and
        // takes space only while it is visible.
        karte.Child = new StackPanel
        {
            Children = { Kopf(), Strecke(), Kennzahlen(), Einzelheiten() },
        };
        return karte;
    }

    /// <summary>Verguetung rechts, Ware und Kunde mit den Abzeichen links.</summary>
    Control Kopf() => new DockPanel
    {
        Children =
        {
            new TextBlock
            {
                // Docked right and listed first, the price is laid out before the StackPanel,
                // which as the last child fills the remaining width. That bounded width is what
                // lets the freight name below trim with an ellipsis.
                [DockPanel.DockProperty] = Dock.Right,
                Theme = Thema("KartZahl"),
                Margin = new Thickness(10, 0, 0, 0),
                FontSize = 18,
                Foreground = Pinsel("PsBrushPause"),
                [!TextBlock.TextProperty] = Auftrag("Preistext"),
            },
            new StackPanel
            {
                Children =
                {
                    new TextBlock
                    {
                        Theme = Thema("KartZahl"),
                        FontSize = 15,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        [!TextBlock.TextProperty] = Auftrag("Fracht"),
                    },
                    new WrapPanel
                    {
                        Margin = new Thickness(0, 2, 0, 0),
                        Children =
                        {
                            new TextBlock
                            {
                                // The same sender company also appears under the start city in
                                // Strecke.
                                Theme = Thema("KartNeben"),
                                VerticalAlignment = VerticalAlignment.Center,
                                [!TextBlock.TextProperty] = Auftrag("VonFirma"),
                            },
                            Abzeichen("IstGross", "PsBrushUeberfaellig", "Großauftrag"),
                            Abzeichen("AnhaengerDa", "PsBrushFahrt", "Anhänger da"),
                        },
                    },
                },
            },
        },
    };

    /// <summary>
    /// Builds one badge. sichtbar names a property on the card's data context itself, not under
    /// Angebot, and that property is bound to IsVisible. pinsel names the text brush resource, and
    /// schluessel is the translation key. For example, Abzeichen("IstGross", ...) shows the
    /// large-order badge only while IstGross holds true.
    /// </summary>
    Border Abzeichen(string sichtbar, string pinsel, string schluessel) => new()
    {
        Theme = Thema("Abzeichen"),
        Margin = new Thickness(6, 0, 0, 0),
        [!Visual.IsVisibleProperty] = new Binding(sichtbar),
        Child = Beschriftet(new TextBlock { Theme = Thema("KartNeben"), Foreground = Pinsel(pinsel) }, TextBlock.TextProperty, schluessel),
    };

    /// <summary>Start- und Zielort mit Abhol- und Zustellangabe.</summary>
    Control Strecke() => new Grid
    {
        Margin = new Thickness(0, 10, 0, 0),
        ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
        Children =
        {
            new StackPanel
            {
                Children =
                {
                    new TextBlock
                    {
                        // With columns "*,Auto,*", the start and destination blocks split the
                        // width left over after the arrow equally. The city name passes through
                        // the Anzeige.Stadt converter before display.
                        Theme = Thema("KartZelle"),
                        FontWeight = FontWeight.SemiBold,
                        Foreground = Pinsel("PsBrushTextPrimary"),
                        [!TextBlock.TextProperty] = Stadt("VonStadt"),
                    },
                    new TextBlock { Theme = Thema("KartNeben"), [!TextBlock.TextProperty] = Auftrag("VonFirma") },
                },
            },
            new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                Theme = Thema("KartZelle"),
                Margin = new Thickness(8, 0, 8, 0),
                Foreground = Pinsel("PsBrushAccentBright"),
                Text = "→",
            },
            new StackPanel
            {
                [Grid.ColumnProperty] = 2,
                Children =
                {
                    new TextBlock
                    {
                        // Right alignment mirrors the start block against the card's right edge.
                        Theme = Thema("KartZelle"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = Pinsel("PsBrushTextPrimary"),
                        [!TextBlock.TextProperty] = Stadt("NachStadt"),
                    },
                    new TextBlock
                    {
                        Theme = Thema("KartNeben"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        [!TextBlock.TextProperty] = Auftrag("NachFirma"),
                    },
                },
            },
        },
    };

    /// <summary>Menge, Entfernung, Dauer und die Frist (heute/morgen hervorgehoben).</summary>
    Control Kennzahlen()
    {
        // Unlike the other figures, Resttext is read from the card's data context directly rather
        // than from Angebot.
        var frist = new TextBlock { Theme = Thema("Marktrest"), [!TextBlock.TextProperty] = new Binding("Resttext") };
        // Each class gets its own binding on Ablauf through Gleich.Wert, with "Heute" or "Morgen"
        // as the parameter, so the theme can style the deadline separately for each day.
        frist.BindClass("heute", Frist("Heute"), null!);
        frist.BindClass("morgen", Frist("Morgen"), null!);

        // The WrapPanel lets the figures flow onto a second line on narrow cards. Each Kennzahl's
        // 14 px right margin provides the spacing between them.
        return new WrapPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            Children = { Kennzahl("Tonnentext"), Kennzahl("Kmtext"), Kennzahl("Dauer"), frist },
        };
    }

    /// <summary>
    /// Shared shape of the first three figures. eigenschaft is resolved under Angebot, so "Kmtext"
    /// binds Angebot.Kmtext.
    /// </summary>
    TextBlock Kennzahl(string eigenschaft) => new()
    {
        Theme = Thema("KartNeben"),
        Margin = new Thickness(0, 0, 14, 0),
        [!TextBlock.TextProperty] = Auftrag(eigenschaft),
    };

    /// <summary>Aufgeklappter Teil: Ablauf, Fahrten, Anhaenger und die Teilannahme.</summary>
    Control Einzelheiten()
    {
        // Wunschtonnen, Teilpreistext, TeilmengeTaugt and both commands live on the surrounding view's
        // model rather than on the card, so every expanded card shares one entry field and one
        // price.
        var tonnen = new TextBox
        {
            Theme = Thema("PsTextBox"),
            Width = 80,
            VerticalAlignment = VerticalAlignment.Center,
            [!TextBox.TextProperty] = Modell("Wunschtonnen", BindingMode.TwoWay),
        };
        // The return value is discarded because Beschriftet changes tonnen in place and returns
        // that same instance.
        Beschriftet(tonnen, ToolTip.TipProperty, "Wie viele Tonnen du holst. Der Rest bleibt im Markt.");

        // The total reads Angebot.Tonnen through a translated format that contains {0}. If
        // ProvideValue returns a binding instead of a string, the as-cast yields null and the bare
        // number is shown without the format.
        var gesamt = Auftrag("Tonnen");
        gesamt.StringFormat = new TextExtension("t von {0}").ProvideValue(null!) as string;

        var teilpreis = new TextBlock
        {
            Theme = Thema("Teilpreis"),
            Margin = new Thickness(0, 8, 0, 0),
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = Modell("Teilpreistext"),
        };
        // "taugt" lets the theme set the part price apart while the model reports TeilmengeTaugt as
        // true.
        teilpreis.BindClass("taugt", Modell("TeilmengeTaugt"), null!);

        // The columns "*,16,*" give two equal halves with a fixed 16 px gap between them. Row 0
        // holds the separator line across all three columns. Row 1 holds the job facts on the left
        // and the acceptance controls in column 2.
        return new Grid
        {
            Margin = new Thickness(0, 12, 0, 0),
            ColumnDefinitions = new ColumnDefinitions("*,16,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            [!Visual.IsVisibleProperty] = new Binding("Offen"),
            Children =
            {
                new Border
                {
                    [Grid.ColumnSpanProperty] = 3,
                    Height = 1,
                    Margin = new Thickness(0, 0, 0, 12),
                    Background = Pinsel("PsBrushBorder"),
                },
                new StackPanel
                {
                    [Grid.RowProperty] = 1,
                    Children =
                    {
                        Beschriftung("Ablauf"),
                        new TextBlock
                        {
                            Theme = Thema("KartZelle"),
                            Margin = new Thickness(0, 0, 0, 8),
                            [!TextBlock.TextProperty] = Auftrag("Ablauftext"),
                        },
                        Beschriftung("Fahrten"),
                        new TextBlock
                        {
                            Theme = Thema("KartZelle"),
                            Margin = new Thickness(0, 0, 0, 8),
                            TextWrapping = TextWrapping.Wrap,
                            TextTrimming = TextTrimming.None,
                            [!TextBlock.TextProperty] = Auftrag("Fahrtentext"),
                        },
                        Beschriftung("Anhänger"),
                        new TextBlock
                        {
                            Theme = Thema("KartZelle"),
                            TextWrapping = TextWrapping.Wrap,
                            TextTrimming = TextTrimming.None,
                            [!TextBlock.TextProperty] = new Binding("Anhaengertext"),
                        },
                    },
                },
                new StackPanel
                {
                    [Grid.RowProperty] = 1,
                    [Grid.ColumnProperty] = 2,
                    Children =
                    {
                        new StackPanel
                        {
                            // The entry box and the "t von …" total share one line, so the total
                            // reads as the continuation of the typed number.
                            Orientation = Orientation.Horizontal,
                            Children =
                            {
                                tonnen,
                                new TextBlock
                                {
                                    Theme = Thema("Messname"),
                                    Margin = new Thickness(8, 0, 0, 0),
                                    VerticalAlignment = VerticalAlignment.Center,
                                    [!TextBlock.TextProperty] = gesamt,
                                },
                            },
                        },
                        teilpreis,
                        new StackPanel
                        {
                            Margin = new Thickness(0, 10, 0, 0),
                            Orientation = Orientation.Horizontal,
                            Children =
                            {
                                Beschriftet(new Button
                                {
                                    Theme = Thema("PsPrimaryButton"),
                                    Padding = new Thickness(16, 8, 16, 8),
                                    [!Button.CommandProperty] = Modell("AngebotNehmenCommand"),
                                }, ContentControl.ContentProperty, "Fracht annehmen"),
                                Beschriftet(new Button
                                {
                                    Theme = Thema("PsQuietButton"),
                                    Margin = new Thickness(8, 0, 0, 0),
                                    Padding = new Thickness(12, 8, 12, 8),
                                    [!Button.CommandProperty] = Modell("SchliesseKarteCommand"),
                                }, ContentControl.ContentProperty, "Schließen"),
                            },
                        },
                    },
                },
            },
        };
    }

    /// <summary>
    /// Caption above each detail value, translated through Beschriftet.
    /// </summary>
    TextBlock Beschriftung(string schluessel) =>
        Beschriftet(new TextBlock { Theme = Thema("KartNeben") }, TextBlock.TextProperty, schluessel);

    /// <summary>Setzt einen uebersetzten Text; liefert die Erweiterung eine Bindung, wird gebunden.</summary>
    static T Beschriftet<T>(T ziel, AvaloniaProperty eigenschaft, string schluessel) where T : AvaloniaObject
    {
        // ProvideValue is called without a service provider. A BindingBase result keeps the text
        // bound, and any other result is set once as a fixed value.
        var wert = new TextExtension(schluessel).ProvideValue(null!);
        if (wert is BindingBase bindung) ziel.Bind(eigenschaft, bindung);
        else ziel.SetValue(eigenschaft, wert);
        // Returning the same target lets callers create and label a control in a single
        // expression, as the buttons and badges do.
        return ziel;
    }

    /// <summary>
    /// The path is relative to the data context in effect on the target control, so
    /// Auftrag("Fracht") binds Angebot.Fracht.
    /// </summary>
    static Binding Auftrag(string eigenschaft) => new("Angebot." + eigenschaft);

    /// <summary>
    /// Same path as Auftrag, with the value passed through the Anzeige.Stadt converter.
    /// </summary>
    static Binding Stadt(string eigenschaft) => new("Angebot." + eigenschaft)
    {
        Converter = Anzeige.Stadt,
    };

    /// <summary>
    /// Each call builds a fresh binding on Ablauf with the day name as ConverterParameter, for use
    /// as a style class condition.
    /// </summary>
    static Binding Frist(string tag) => new("Ablauf")
    {
        Converter = Gleich.Wert,
        ConverterParameter = tag,
    };

    /// <summary>Bindung an das Modell der umgebenden Ansicht.</summary>
    static Binding Modell(string eigenschaft, BindingMode modus = BindingMode.Default) => new("DataContext." + eigenschaft)
    {
        Mode = modus,
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
    };
}
