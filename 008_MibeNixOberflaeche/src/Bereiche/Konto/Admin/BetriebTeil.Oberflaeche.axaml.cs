/*
 * Builds the whole "Betrieb" admin page in code rather than from markup, and attaches it to the
 * control through InitializeComponent. The page is a scrolling stack of three parts. At the top
 * are three status boxes, each shown or hidden by its own flag. Below them, a two-column grid
 * holds the maintenance planning form and the name-check/blocking form. At the bottom is a
 * filterable, searchable list of current blocks. Every element looks up its brushes, fonts and
 * themes by key through the local helper R, so the merged styles must be installed before any
 * element is built. Data paths point into "Betriebslage.*" on the DataContext, while commands and
 * the DarfWartung permission flag are bound at the DataContext root.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

// Wartung planen, gesperrte Steam-IDs und gesperrte Wörter.
public partial class BetriebTeil : UserControl
{
    private void InitializeComponent() => Aufbauen(this);

    // Oben die Lage, dann Wartung planen und Name prüfen/sperren nebeneinander,
    // darunter die Liste der Sperren.
    private static void Aufbauen(BetriebTeil teil)
    {
        // Resource lookup used by every helper below. It first asks the control itself, then the
        // application resources for the control's current theme variant. The || short-circuits, so
        // the second lookup reuses the same out variable only when the first failed. A key found
        // nowhere throws KeyNotFoundException, for example "Ressource fehlt: PsLabel", instead of
        // returning null.
        object R(string schluessel) =>
            teil.TryFindResource(schluessel, out var wert)
            || Application.Current?.TryGetResource(schluessel, teil.ActualThemeVariant, out wert) == true
                ? wert!
                : throw new KeyNotFoundException("Ressource fehlt: " + schluessel);

        // These are hard casts. A key that exists but holds a different kind of resource throws
        // InvalidCastException when the page is built, not later.
        IBrush Pinsel(string schluessel) => (IBrush)R(schluessel);
        FontFamily Schrift(string schluessel) => (FontFamily)R(schluessel);
        ControlTheme Thema(string schluessel) => (ControlTheme)R(schluessel);
        // With the default mode, each target property falls back to its own default binding
        // direction. Callers pass OneWay or TwoWay only where the direction matters.
        Binding B(string pfad, BindingMode art = BindingMode.Default) => new(pfad) { Mode = art };

        // A Run whose text follows a view-model path one way. This lets one sentence in a
        // TextBlock mix fixed text with bound pieces.
        Run Lauf(string pfad)
        {
            var lauf = new Run();
            lauf.Bind(Run.TextProperty, B(pfad, BindingMode.OneWay));
            return lauf;
        }

        TextBlock Etikett(string text, Thickness rand) => new()
        {
            Theme = Thema("PsLabel"),
            FontSize = 11,
            Margin = rand,
            Text = text,
        };

        TextBlock Messname(string text) => new()
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0, 10, 0, 4),
            Text = text,
        };

        // Plain text block using the PsFont family. The pinsel argument is a resource key, not a
        // brush, so an unknown key fails in R. Wrapping is set only when requested, otherwise the
        // default is kept.
        TextBlock Schrifttext(string text, double groesse, string pinsel, Thickness rand, bool umbrechen)
        {
            var block = new TextBlock
            {
                FontFamily = Schrift("PsFont"),
                FontSize = groesse,
                Foreground = Pinsel(pinsel),
                Margin = rand,
                Text = text,
            };
            if (umbrechen) block.TextWrapping = TextWrapping.Wrap;
            return block;
        }

        // Two-way bound text box. A null rand keeps the theme's margin, a laenge of 0 or less
        // leaves MaxLength unset, and a null tipp adds no tooltip. For example, the name probe
        // field below is capped at 60 characters with the tip "Namen eintippen".
        TextBox Feld(string pfad, Thickness? rand, int laenge, string? tipp)
        {
            var feld = new TextBox { Theme = Thema("PsTextBox"), Padding = new Thickness(10, 8, 10, 8) };
            if (rand is { } r) feld.Margin = r;
            if (laenge > 0) feld.MaxLength = laenge;
            if (tipp is not null) ToolTip.SetTip(feld, tipp);
            feld.Bind(TextBox.TextProperty, B(pfad, BindingMode.TwoWay));
            return feld;
        }

        // Both paths get the "Betriebslage." prefix. Auswahl("Dauer", "Dauern", "PlanDauer") binds
        // its items to Betriebslage.Dauern and its two-way selection to Betriebslage.PlanDauer.
        StackPanel Auswahl(string name, string liste, string wahl)
        {
            var box = new ComboBox { Theme = Thema("PsComboBox"), HorizontalAlignment = HorizontalAlignment.Stretch };
            box.Bind(ItemsControl.ItemsSourceProperty, B("Betriebslage." + liste));
            box.Bind(SelectingItemsControl.SelectedItemProperty, B("Betriebslage." + wahl, BindingMode.TwoWay));
            return new StackPanel { Children = { Messname(name), box } };
        }

        // Tab-style button. Every tab in a group binds the same command and tells its choice apart
        // only by the fixed string parameter. The "aktiv" class follows the bound flag and drives
        // the highlight style added after the resources are merged.
        Button Reiter(string text, string aktiv, string befehl, string parameter, bool ohneRand = false)
        {
            var knopf = new Button { Theme = Thema("Reiterknopf"), Padding = new Thickness(12, 5, 12, 5), FontSize = 12 };
            // Only applied when asked for, so the last tab in a row can drop the theme's margin.
            if (ohneRand) knopf.Margin = new Thickness(0);
            knopf.Content = text;
            knopf.BindClass("aktiv", B(aktiv), null!);
            knopf.Bind(Button.CommandProperty, B(befehl));
            knopf.CommandParameter = parameter;
            return knopf;
        }

        // Docked to the right, so it has to be added to a DockPanel before the child that fills
        // the rest. It is hidden whenever the root-level DarfWartung flag is false.
        Button Wartungsknopf(string text, string befehl)
        {
            var knopf = new Button
            {
                Theme = Thema("Adminknopf"),
                Padding = new Thickness(12, 6, 12, 6),
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Content = text,
            };
            DockPanel.SetDock(knopf, Dock.Right);
            knopf.Bind(Visual.IsVisibleProperty, B("DarfWartung"));
            knopf.Bind(Button.CommandProperty, B(befehl));
            return knopf;
        }

        // Farbiger Kasten mit Punkt, Titel und Einzelheiten zur Lage
        Border Lage(string farbe, string sichtbar, Button? knopf)
        {
            var box = new Border
            {
                Margin = new Thickness(0, 0, 0, 12),
                Padding = new Thickness(18, 14, 18, 14),
                CornerRadius = new CornerRadius(14),
                BorderThickness = new Thickness(1),
                BorderBrush = Pinsel(farbe + "Rand"),
                Background = Pinsel(farbe + "Zart"),
            };
            box.Bind(Visual.IsVisibleProperty, B("Betriebslage." + sichtbar));

            var leiste = new DockPanel();
            // Added first so that it takes the right edge before the dot docks left. The text
            // block added last then fills the space left between them.
            if (knopf is not null) leiste.Children.Add(knopf);

            var punkt = new Ellipse
            {
                Width = 12,
                Height = 12,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Fill = Pinsel(farbe),
            };
            DockPanel.SetDock(punkt, Dock.Left);
            leiste.Children.Add(punkt);

            // All three status boxes show the same Standtitel and Standtext. Only their colour,
            // button and visibility flag differ.
            var kopf = Lauf("Betriebslage.Standtitel");
            kopf.FontWeight = FontWeight.SemiBold;
            var einzelheiten = Lauf("Betriebslage.Standtext");
            einzelheiten.FontSize = 12.5;
            einzelheiten.Foreground = Pinsel("PsBrushTextQuiet");

            leiste.Children.Add(new TextBlock
            {
                FontFamily = Schrift("PsFont"),
                FontSize = 14,
                Foreground = Pinsel("PsBrushTextPrimary"),
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Inlines = new InlineCollection { kopf, new Run(" "), einzelheiten },
            });
            box.Child = leiste;
            return box;
        }

        // Result box below the name probe, using the same Rand/Zart key scheme as Lage. Its
        // visibility comes from a Betriebslage flag.
        Border Ergebnis(string farbe, string sichtbar, TextBlock text)
        {
            var box = new Border
            {
                Margin = new Thickness(0, 8, 0, 0),
                Padding = new Thickness(12, 8, 12, 8),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1),
                BorderBrush = Pinsel(farbe + "Rand"),
                Background = Pinsel(farbe + "Zart"),
                Child = text,
            };
            box.Bind(Visual.IsVisibleProperty, B("Betriebslage." + sichtbar));
            return box;
        }

        // Replaces the control's resources with the merged admin styles. This must come before any
        // helper calls R, or keys provided only by that dictionary would not be found and the
        // build would throw.
        teil.Resources = new ResourceDictionary { MergedDictionaries = { AdminStile.Laden() } };
        // Local style for tab buttons that carry the "aktiv" class. R is resolved once here, so
        // the setters hold the brush objects and not resource references.
        teil.Styles.Add(new Style(x => x.OfType<Button>().Class("aktiv"))
        {
            Setters =
            {
                new Setter(TemplatedControl.ForegroundProperty, R("PsBrushTextPrimary")),
                new Setter(TemplatedControl.BackgroundProperty, R("PsBrushInputBg")),
            },
        });

        var seite = new StackPanel();
        // The whole page scrolls vertically. The 6 px right padding keeps content clear of the
        // scroll bar.
        teil.Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(0, 0, 6, 0),
            Content = seite,
        };

        seite.Children.Add(new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 14),
            Children =
            {
                new TextBlock
                {
                    FontFamily = Schrift("PsFontDisplay"),
                    FontSize = 22,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Pinsel("PsBrushTextPrimary"),
                    Text = "Betrieb",
                },
                new TextBlock
                {
                    Theme = Thema("PsBody"),
                    Margin = new Thickness(0, 3, 0, 0),
                    MaxWidth = 820,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    TextWrapping = TextWrapping.Wrap,
                    Text = "Oben siehst du sofort, ob gerade alles läuft. Eine Wartung lässt sich auch im Voraus planen: die Fahrer werden dann rechtzeitig in der App gewarnt, und sie startet und endet von selbst. Darunter stehen Steam-Sperren und gesperrte Wörter in einer Liste.",
                },
            },
        });

        // Lage: Wartung läuft, Wartung geplant oder alles läuft
        var beenden = Wartungsknopf("Wartung beenden", "BeendeWartungCommand");
        // Overrides the button theme's foreground only on the end-maintenance button.
        beenden.Foreground = Pinsel("PsBrushFahrt");
        // The three boxes are stacked in this order. Each one's visibility is bound independently
        // to IstWartung, IstGeplant or IstNormal.
        seite.Children.Add(Lage("PsBrushDanger", "IstWartung", beenden));
        seite.Children.Add(Lage("PsBrushPause", "IstGeplant", Wartungsknopf("Absagen", "SageWartungAbCommand")));
        seite.Children.Add(Lage("PsBrushFahrt", "IstNormal", null));

        // Two equal columns with a fixed 12 px gap column between them. The planning panel stays
        // in column 0 and the check panel goes to column 2.
        var spalten = new Grid { ColumnDefinitions = new ColumnDefinitions("*,12,*") };
        seite.Children.Add(spalten);

        // Wartung planen
        var beginn = new Grid { ColumnDefinitions = new ColumnDefinitions("*,10,*") };
        var uhrzeit = Feld("Betriebslage.PlanUhrzeit", null, 0, "Uhrzeit, zum Beispiel 03:00");
        // The time field moves to column 2, while the date field stays in column 0 with a 10 px
        // gap between them.
        Grid.SetColumn(uhrzeit, 2);
        beginn.Children.Add(Feld("Betriebslage.PlanDatum", null, 0, "Datum, zum Beispiel 21.11.2026"));
        beginn.Children.Add(uhrzeit);

        var zeitraum = new Grid { ColumnDefinitions = new ColumnDefinitions("*,10,*") };
        var vorwarnung = Auswahl("Warnung vorher", "Warnzeiten", "PlanVorwarnung");
        // Same layout for the duration and warning-time choices: duration in column 0, warning
        // time in column 2.
        Grid.SetColumn(vorwarnung, 2);
        zeitraum.Children.Add(Auswahl("Dauer", "Dauern", "PlanDauer"));
        zeitraum.Children.Add(vorwarnung);

        var hinweis = new TextBox
        {
            Theme = Thema("PsMultiTextBox"),
            Padding = new Thickness(10, 8, 10, 8),
            MinHeight = 64,
            MaxLength = 300,
        };
        // The multi-line driver message is two-way bound and capped at 300 characters by the
        // MaxLength above.
        hinweis.Bind(TextBox.TextProperty, B("Betriebslage.PlanText", BindingMode.TwoWay));

        var planen = new Button
        {
            Theme = Thema("PsPrimaryButton"),
            Padding = new Thickness(12, 6, 12, 6),
            Margin = new Thickness(0, 0, 8, 0),
            Content = "Planen",
        };
        planen.Bind(Button.CommandProperty, B("PlaneWartungCommand"));

        var sofort = new Button
        {
            Theme = Thema("PsGefahrButton"),
            Padding = new Thickness(12, 6, 12, 6),
            Content = "Sofort starten",
        };
        sofort.Bind(Button.CommandProperty, B("StarteWartungSofortCommand"));

        var formular = new StackPanel
        {
            Children =
            {
                Messname("Beginn"),
                beginn,
                zeitraum,
                Messname("Text für die Fahrer"),
                hinweis,
                new WrapPanel { Margin = new Thickness(0, 10, 0, 0), Children = { planen, sofort } },
            },
        };
        // Inputs are disabled without the permission. The whole panel is also hidden by the same
        // flag further down.
        formular.Bind(InputElement.IsEnabledProperty, B("DarfWartung"));

        var planung = new Border
        {
            Theme = Thema("Tafel"),
            Padding = new Thickness(16),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new StackPanel
            {
                Children =
                {
                    Etikett("WARTUNG PLANEN", new Thickness(0)),
                    Schrifttext("Startet zur gewählten Zeit von selbst und endet nach der Dauer. Vorher bekommen alle Fahrer einen Hinweis in der App.",
                                12.5, "PsBrushTextQuiet", new Thickness(0, 4, 0, 0), true),
                    formular,
                    Schrifttext("Nur Supervisor", 11.5, "PsBrushTextMuted", new Thickness(0, 6, 0, 0), false),
                },
            },
        };
        // When hidden, the planning panel leaves column 0 empty, and the check panel keeps its
        // place in column 2.
        planung.Bind(Visual.IsVisibleProperty, B("DarfWartung"));
        spalten.Children.Add(planung);

        // Name prüfen und etwas sperren
        var durch = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 13,
            Foreground = Pinsel("PsBrushFahrt"),
            Text = "Geht durch.",
        };

        // The matched part of a probed name is shown between ProbeVorher and ProbeNachher. It is
        // highlighted by the danger border brush as its background, so the rejected piece stands
        // out inside the full name.
        var treffer = Lauf("Betriebslage.ProbeTreffer");
        treffer.Foreground = Pinsel("PsBrushTextPrimary");
        treffer.Background = Pinsel("PsBrushDangerRand");
        var abgelehnt = new TextBlock
        {
            FontFamily = Schrift("PsFont"),
            FontSize = 13,
            Foreground = Pinsel("PsBrushDanger"),
            TextWrapping = TextWrapping.Wrap,
            Inlines = new InlineCollection
            {
                Lauf("Betriebslage.ProbeVorher"),
                treffer,
                Lauf("Betriebslage.ProbeNachher"),
                new Run(" wird abgelehnt"),
            },
        };

        // No fixed tooltip is passed here. Instead the tooltip is bound, so the hint can change
        // with the chosen block type.
        var sperrWert = Feld("Betriebslage.Neu", new Thickness(0, 8, 0, 0), 200, null);
        sperrWert.Bind(ToolTip.TipProperty, B("Betriebslage.NeuHinweis"));

        var grund = Feld("Betriebslage.NeuGrund", new Thickness(0, 6, 0, 0), 300, "Grund");
        // The reason field is only shown while the Steam block type is selected.
        grund.Bind(Visual.IsVisibleProperty, B("Betriebslage.IstNeuSteam"));

        var sperren = new Button
        {
            Theme = Thema("PsGefahrButton"),
            Padding = new Thickness(12, 6, 12, 6),
            Margin = new Thickness(0, 8, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = "Sperren",
        };
        sperren.Bind(Button.CommandProperty, B("SperreCommand"));

        var pruefen = new Border
        {
            Theme = Thema("Tafel"),
            Padding = new Thickness(16),
            VerticalAlignment = VerticalAlignment.Top,
            Child = new StackPanel
            {
                Children =
                {
                    Etikett("NAME PRÜFEN", new Thickness(0)),
                    Schrifttext("Bevor du einen Antrag annimmst oder jemand meldet einen Namen: hier eintippen und sehen, ob der Filter ihn ablehnt.",
                                12.5, "PsBrushTextQuiet", new Thickness(0, 4, 0, 0), true),
                    Feld("Betriebslage.Probe", new Thickness(0, 8, 0, 0), 60, "Namen eintippen"),
                    Ergebnis("PsBrushFahrt", "ProbeGut", durch),
                    Ergebnis("PsBrushDanger", "ProbeSchlecht", abgelehnt),
                    Etikett("ETWAS SPERREN", new Thickness(0, 14, 0, 0)),
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(0, 6, 0, 0),
                        Children =
                        {
                            Reiter("Steam-Konto", "Betriebslage.IstNeuSteam", "WaehleSperrartCommand", "steam"),
                            Reiter("Wort im Namen", "Betriebslage.IstNeuWort", "WaehleSperrartCommand", "wort"),
                        },
                    },
                    sperrWert,
                    grund,
                    sperren,
                    Schrifttext("ab Moderator", 11.5, "PsBrushTextMuted", new Thickness(0, 6, 0, 0), false),
                },
            },
        };
        Grid.SetColumn(pruefen, 2);
        spalten.Children.Add(pruefen);

        // Liste dessen, was gerade gesperrt ist
        var filter = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                Reiter("Alles", "Betriebslage.IstAlles", "FiltereSperrenCommand", "alle"),
                Reiter("Steam-Konten", "Betriebslage.IstSteamfilter", "FiltereSperrenCommand", "Steam"),
                Reiter("Wörter", "Betriebslage.IstWortfilter", "FiltereSperrenCommand", "Wort", ohneRand: true),
            },
        };
        // Docked right and added to its DockPanel before the heading, so the heading fills the
        // remaining width on the left.
        DockPanel.SetDock(filter, Dock.Right);

        var ueberschrift = Etikett("WAS GERADE GESPERRT IST", new Thickness(0));
        ueberschrift.VerticalAlignment = VerticalAlignment.Center;

        // Column widths are 80, two equal stars, 160 and Auto. The loop labels columns 0 to 3 with
        // the four headings and leaves the Auto column without a heading.
        var kopfzeile = new Grid { ColumnDefinitions = new ColumnDefinitions("80,*,*,160,Auto") };
        string[] spaltenkoepfe = { "ART", "WAS", "GRUND", "WER, WANN" };
        for (var i = 0; i < spaltenkoepfe.Length; i++)
        {
            var spaltenkopf = Etikett(spaltenkoepfe[i], new Thickness(0));
            Grid.SetColumn(spaltenkopf, i);
            kopfzeile.Children.Add(spaltenkopf);
        }

        // The "Nichts gefunden." text is shown only while Betriebslage.Leer is true. It sits above
        // the item list in the same stack.
        var leer = Schrifttext("Nichts gefunden.", 12.5, "PsBrushTextQuiet", new Thickness(8, 8, 0, 0), false);
        leer.Bind(Visual.IsVisibleProperty, B("Betriebslage.Leer"));

        // Every item is built by BaueSperrzeile, which ignores the item itself. The item is
        // reached through the DataContext bindings inside the row.
        var liste = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Sperrzeile>((_, _) => (Control)XamlClosure_19.BaueSperrzeile(null!)),
        };
        // The rows come from Betriebslage.Zeilen. The filter tabs and the search field act on that
        // collection through the view model, not in this control.
        liste.Bind(ItemsControl.ItemsSourceProperty, B("Betriebslage.Zeilen"));

        seite.Children.Add(new Border
        {
            Theme = Thema("Tafel"),
            Padding = new Thickness(16),
            Margin = new Thickness(0, 12, 0, 0),
            Child = new StackPanel
            {
                Children =
                {
                    new DockPanel { Children = { filter, ueberschrift } },
                    Feld("Betriebslage.Suche", new Thickness(0, 8, 0, 0), 100, "Suchen"),
                    new Border
                    {
                        Padding = new Thickness(8),
                        Margin = new Thickness(0, 6, 0, 0),
                        BorderThickness = new Thickness(0, 0, 0, 1),
                        BorderBrush = Pinsel("PsBrushBorder"),
                        Child = kopfzeile,
                    },
                    leer,
                    liste,
                },
            },
        });
    }
}
