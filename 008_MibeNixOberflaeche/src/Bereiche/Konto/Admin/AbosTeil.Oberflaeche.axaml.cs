/*
 * Builds the subscriptions admin page entirely in code and stacks five layers in one root grid:
 * the overview, a veil, a record panel docked on the right, and two confirmation dialogs. Later
 * children draw over earlier ones, and the overlays appear only when their bound flags
 * (ZeigeAboSchublade, ZeigeAboVerlaengern, ZeigeAboZuruecksetzen) are true. Every theme, brush,
 * font and template is looked up by key through Ressource. That lookup searches this control's
 * resources first, then the application's, and throws if the key is found in neither. So the
 * resource dictionary has to be installed before any helper builds a control.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class AbosTeil : UserControl
    {
        /// <summary>
        /// No markup is loaded here; the whole visual tree comes from BaueOberflaeche.
        /// </summary>
        private void InitializeComponent() => BaueOberflaeche();

        private void BaueOberflaeche()
        {
            // This dictionary must be assigned to Resources before the first call to Thema, Pinsel
            // or Schrift below. Otherwise TryFindResource cannot see these keys, the lookup falls
            // through to the application, and Ressource throws for any key that exists only here.
            var ressourcen = new ResourceDictionary();
            // A dictionary's own keys are searched before its merged dictionaries, so the three
            // template entries below would win over a merged entry with the same key.
            ressourcen.MergedDictionaries.Add(AdminStile.Laden());
            // BaueAkte reads these three templates back through Ressource and casts them to
            // IDataTemplate, so the key strings here and there must match exactly.
            ressourcen["Abooverlaychip"] = OverlaychipVorlage();
            ressourcen["Abohandychip"] = HandychipVorlage();
            ressourcen["Aboresttext"] = ResttextVorlage();
            Resources = ressourcen;

            // The grid has no row or column definitions, so every child fills the same single cell
            // and they overlay in the order they are added.
            var wurzel = new Grid();
            Content = wurzel;

            wurzel.Children.Add(BaueUebersicht());

            // The veil uses the same visibility flag as the record panel, so it only covers the
            // overview while the panel is open.
            var schleier = new Border
            {
                Background = Pinsel("PsBrushSchleier"),
                [!Visual.IsVisibleProperty] = new Binding("ZeigeAboSchublade"),
            };
            // Direct plus Bubble lets the handler run both for a press on the veil itself and for
            // a press bubbling up from inside it. The record panel is a sibling added afterwards,
            // not a child, so presses on the panel never route through the veil. Only the
            // uncovered strip to the left of the panel reaches this handler.
            schleier.AddHandler(PointerPressedEvent, AufSchleierGeklickt, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            wurzel.Children.Add(schleier);

            // Added after the veil so the panel draws above it; the two dialogs are added later
            // still and cover both.
            wurzel.Children.Add(BaueAkte());
            wurzel.Children.Add(BaueVerlaengernDialog());
            wurzel.Children.Add(BaueZuruecksetzenDialog());
        }

        private Grid BaueUebersicht()
        {
            // Header and tiles take their natural height, the list card in row 2 takes all
            // remaining height, and the footer sits in row 3.
            var uebersicht = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") };

            var kopf = new StackPanel { Margin = new Thickness(0, 0, 0, 14) };
            Grid.SetRow(kopf, 0);
            kopf.Children.Add(new TextBlock
            {
                FontFamily = Schrift("PsFontDisplay"),
                FontSize = 22,
                FontWeight = FontWeight.SemiBold,
                Foreground = Pinsel("PsBrushTextPrimary"),
                Text = "Abos und Käufe",
            });
            kopf.Children.Add(new TextBlock
            {
                Theme = Thema("PsBody"),
                Margin = new Thickness(0, 3, 0, 0),
                MaxWidth = 820,
                HorizontalAlignment = HorizontalAlignment.Left,
                TextWrapping = TextWrapping.Wrap,
                Text = "Eine Zeile je Fahrer, alle Produkte nebeneinander. Die Suche findet Namen und auch eine Zahlungs-ID, zum Beispiel aus einer Mollie-Mail. Klick öffnet die Akte mit allem, was passiert ist.",
            });
            uebersicht.Children.Add(kopf);

            // Four tiles in four columns give one row of equal widths. The first three show bound
            // counts; the last shows fixed price text.
            var kacheln = new UniformGrid { Columns = 4, Margin = new Thickness(0, 0, 0, 12) };
            Grid.SetRow(kacheln, 1);
            kacheln.Children.Add(Kachel("Kachel", "Aktive Abos", new TextBlock
            {
                Theme = Thema("PsDisplay"),
                [!TextBlock.TextProperty] = new Binding("AboAktivAnzahl"),
            }));
            kacheln.Children.Add(Kachel("Kachel", "Probezeit 14 Tage", new TextBlock
            {
                Theme = Thema("PsDisplay"),
                [!TextBlock.TextProperty] = new Binding("AboProbeAnzahl"),
            }));
            kacheln.Children.Add(Kachel("Kachel", "Nicht eingelöst", new TextBlock
            {
                Theme = Thema("PsDisplay"),
                [!TextBlock.TextProperty] = new Binding("AboWartetAnzahl"),
            }));
            // The price tile uses the Tafel theme instead of Kachel and a smaller font size of 16,
            // so the three prices fit where the other tiles show a single number.
            kacheln.Children.Add(Kachel("Tafel", "Preis", new TextBlock
            {
                Theme = Thema("PsDisplay"),
                FontSize = 16,
                Text = "1,99 / 11,49 / 19,99 €",
            }));
            uebersicht.Children.Add(kacheln);

            var tafel = new Border { Theme = Thema("Tafel"), Padding = new Thickness(16) };
            Grid.SetRow(tafel, 2);
            // Inside the card: search box, filter chips and column header at natural height, then
            // the results area filling the rest.
            var liste = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto,*") };
            tafel.Child = liste;

            // TwoWay writes every keystroke back to Abosuche; MaxLength caps the query at 80
            // characters.
            var suche = new TextBox
            {
                Theme = Thema("PsTextBox"),
                Width = 320,
                HorizontalAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(10, 8),
                MaxLength = 80,
                [!TextBox.TextProperty] = new Binding("Abosuche") { Mode = BindingMode.TwoWay },
            };
            ToolTip.SetTip(suche, "Name oder Zahlungs-ID");
            Grid.SetRow(suche, 0);
            liste.Children.Add(suche);

            // The chips are generated from Abofilterliste, using the panel and item template built
            // by ErstelleKachelFlaeche and ErstelleSchalterVorlage.
            var filter = new ItemsControl
            {
                Margin = new Thickness(0, 10, 0, 4),
                ItemsPanel = ErstelleKachelFlaeche(),
                ItemTemplate = ErstelleSchalterVorlage(),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Abofilterliste"),
            };
            Grid.SetRow(filter, 1);
            liste.Children.Add(filter);

            // Three star columns share whatever width the two fixed columns (110 and 100) leave
            // over. At 710 pixels, 500 remain and split 2:3:2, giving about 143, 214 and 143. Only
            // four titles are placed, so the 100-wide fifth column stays without a heading.
            var spalten = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,3*,2*,110,100") };
            spalten.Children.Add(Spaltentitel(0, "WER"));
            spalten.Children.Add(Spaltentitel(1, "INGAME-OVERLAY"));
            spalten.Children.Add(Spaltentitel(2, "HANDY-APP"));
            spalten.Children.Add(Spaltentitel(3, "ZULETZT"));
            var spaltenkopf = new Border
            {
                Padding = new Thickness(8, 6),
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = Pinsel("PsBrushBorder"),
                Child = spalten,
            };
            Grid.SetRow(spaltenkopf, 2);
            liste.Children.Add(spaltenkopf);

            // The empty-state text and the list share one cell. Only the AbosLeer binding
            // decides whether the hint shows over the empty list.
            var treffer = new Grid();
            Grid.SetRow(treffer, 3);
            var niemand = LeiserText(12.5, new Thickness(8, 10), "Niemand passt.");
            niemand[!Visual.IsVisibleProperty] = new Binding("AbosLeer");
            treffer.Children.Add(niemand);

            // FuncDataTemplate<Abokarte> only matches items of that type; both lambda arguments
            // are ignored, and each matching row is built fresh by BaueAboZeile with the item as
            // its DataContext.
            var karten = new ListBox
            {
                Theme = Thema("PsPlainList"),
                ItemTemplate = new FuncDataTemplate<Abokarte>((_, _) => BaueAboZeile()),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Aboliste"),
            };
            // The style lives in this ListBox's own Styles, so removing the item padding affects
            // only these rows and lets them span the full width.
            karten.Styles.Add(new Style(x => x.OfType<ListBoxItem>())
            {
                Setters = { new Setter(TemplatedControl.PaddingProperty, new Thickness(0)) },
            });
            treffer.Children.Add(karten);
            liste.Children.Add(treffer);
            uebersicht.Children.Add(tafel);

            // The footer goes into row 3 of the outer grid, below the card, not into the card's
            // own grid.
            var fusszeile = LeiserText(11.5, new Thickness(0, 10, 0, 0), "Ab Superadmin, so wie heute. Verlängern und Zurücksetzen nur mit Grund.");
            fusszeile.TextWrapping = TextWrapping.Wrap;
            Grid.SetRow(fusszeile, 3);
            uebersicht.Children.Add(fusszeile);

            return uebersicht;
        }

        private Border BaueAkte()
        {
            // The content sits inside a ScrollViewer with automatic vertical scrollbar, so a long
            // history scrolls within the fixed 500-wide panel.
            var inhalt = new StackPanel { Margin = new Thickness(20) };
            // The panel is 500 wide and docked right. It shares ZeigeAboSchublade with the veil, so the
            // two always appear and disappear together.
            var akte = new Border
            {
                Width = 500,
                HorizontalAlignment = HorizontalAlignment.Right,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Background = Pinsel("PsBrushSurfaceDicht"),
                BorderBrush = Pinsel("PsBrushBorder"),
                [!Visual.IsVisibleProperty] = new Binding("ZeigeAboSchublade"),
                Child = new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = inhalt,
                },
            };

            // From here down, DataContext is the opened record (AboOffeneKarte), not the page's view
            // model. Plain bindings below therefore read record properties, and page commands have
            // to go through AnsichtsBindung.
            var kopfdaten = new StackPanel { [!DataContextProperty] = new Binding("AboOffeneKarte") };

            // The close button is docked right and added first, so the title, as the last child,
            // fills the remaining width and wraps before it.
            var titelzeile = new DockPanel();
            var schliessen = KleinerKnopf("Schließen");
            schliessen.VerticalAlignment = VerticalAlignment.Top;
            schliessen[!Button.CommandProperty] = AnsichtsBindung("SchliesseAboakteCommand");
            DockPanel.SetDock(schliessen, Dock.Right);
            titelzeile.Children.Add(schliessen);
            titelzeile.Children.Add(new TextBlock
            {
                FontFamily = Schrift("PsFontDisplay"),
                FontSize = 19,
                FontWeight = FontWeight.SemiBold,
                Foreground = Pinsel("PsBrushTextPrimary"),
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("Name"),
            });
            kopfdaten.Children.Add(titelzeile);

            // Two equal star columns with a 12-pixel gap column between them; the product cards go
            // into columns 0 and 2.
            var produkte = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                ColumnDefinitions = new ColumnDefinitions("*,12,*"),
            };

            var overlay = new StackPanel();
            overlay.Children.Add(Kleintitel("INGAME-OVERLAY"));
            // An empty Binding passes the whole record as Content; if the resource is not an
            // IDataTemplate, the cast throws InvalidCastException.
            overlay.Children.Add(new ContentControl
            {
                Margin = new Thickness(0, 4, 0, 0),
                ContentTemplate = (IDataTemplate?)Ressource("Abooverlaychip"),
                [!ContentControl.ContentProperty] = new Binding(),
            });
            // The remaining-time text also gets the whole record, and it stays hidden while
            // HatResttext is false.
            overlay.Children.Add(new ContentControl
            {
                Margin = new Thickness(0, 2, 0, 0),
                ContentTemplate = (IDataTemplate?)Ressource("Aboresttext"),
                [!ContentControl.ContentProperty] = new Binding(),
                [!Visual.IsVisibleProperty] = new Binding("HatResttext"),
            });
            // WrapPanel moves the second button to a new line when the 500-wide panel leaves too
            // little room for both.
            var aktionen = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
            var verlaengern = KleinerKnopf("Verlängern");
            verlaengern.Margin = new Thickness(0, 0, 6, 0);
            // The command comes from the view model through AnsichtsBindung, while the empty
            // parameter binding hands it the opened record itself.
            verlaengern[!Button.CommandProperty] = AnsichtsBindung("FrageAboVerlaengernCommand");
            verlaengern[!Button.CommandParameterProperty] = new Binding();
            verlaengern[!Visual.IsVisibleProperty] = new Binding("KannVerlaengern");
            aktionen.Children.Add(verlaengern);
            var zuruecksetzen = KleinerKnopf("Zurücksetzen");
            // Zurücksetzen gets the danger brush as its text colour; the button theme stays the
            // same as Verlängern.
            zuruecksetzen.Foreground = Pinsel("PsBrushDanger");
            zuruecksetzen[!Button.CommandProperty] = AnsichtsBindung("FrageAboZuruecksetzenCommand");
            zuruecksetzen[!Button.CommandParameterProperty] = new Binding();
            zuruecksetzen[!Visual.IsVisibleProperty] = new Binding("KannZuruecksetzen");
            aktionen.Children.Add(zuruecksetzen);
            overlay.Children.Add(aktionen);
            produkte.Children.Add(Produktkarte(0, overlay));

            var handy = new StackPanel();
            handy.Children.Add(Kleintitel("HANDY-APP"));
            handy.Children.Add(new ContentControl
            {
                Margin = new Thickness(0, 4, 0, 0),
                ContentTemplate = (IDataTemplate?)Ressource("Abohandychip"),
                [!ContentControl.ContentProperty] = new Binding(),
            });
            // Created without text so the binding below supplies it; LeiserText leaves Text unset
            // when given null.
            var handyHinweis = LeiserText(12.5, new Thickness(0, 2, 0, 0));
            handyHinweis[!TextBlock.TextProperty] = new Binding("Handyprobetext");
            handyHinweis[!Visual.IsVisibleProperty] = new Binding("HandyInProbe");
            handy.Children.Add(handyHinweis);
            produkte.Children.Add(Produktkarte(2, handy));

            kopfdaten.Children.Add(produkte);
            inhalt.Children.Add(kopfdaten);

            // The history section goes into inhalt, outside kopfdaten, so Aboschritte and
            // AboschritteLeer bind against the context the panel inherits, not against the opened
            // record.
            var verlaufTitel = Kleintitel("ALLES, WAS PASSIERT IST");
            verlaufTitel.Margin = new Thickness(0, 16, 0, 0);
            inhalt.Children.Add(verlaufTitel);

            var nichts = LeiserText(12.5, new Thickness(0, 6, 0, 0), "Noch nichts passiert.");
            // Shown only while AboschritteLeer is true. The list below simply stays empty in
            // that case.
            nichts[!Visual.IsVisibleProperty] = new Binding("AboschritteLeer");
            inhalt.Children.Add(nichts);

            // Each Aboschritt item gets a row built by BaueSchrittZeile.
            inhalt.Children.Add(new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<Aboschritt>((_, _) => BaueSchrittZeile()),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Aboschritte"),
            });

            var ipHinweis = LeiserText(11.5, new Thickness(0, 12, 0, 0), "IP-Adressen nur aufklappen, wenn es nötig ist, zum Beispiel bei einem Widerruf. Das Aufklappen steht im Verlauf.");
            ipHinweis.TextWrapping = TextWrapping.Wrap;
            inhalt.Children.Add(ipHinweis);

            return akte;
        }

        /// <summary>
        /// The extend dialog shows a title, explanation, quick-pick day buttons, a day field, a
        /// required reason and an error line, then wraps all of it in Dialog bound to
        /// ZeigeAboVerlaengern.
        /// </summary>
        private Border BaueVerlaengernDialog()
        {
            var inhalt = new StackPanel();
            inhalt.Children.Add(DialogTitel());
            inhalt.Children.Add(Erklaerung("Kulanz ohne Zahlung, zum Beispiel nach einer Störung. Der Grund steht danach im Verlauf."));

            var tage = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
            // Each quick-pick passes its day count as a string such as "7" to
            // WaehleAboTageCommand; the last button gets no right margin.
            var sieben = Tagesknopf("7 Tage", "7");
            sieben.Margin = new Thickness(0, 0, 6, 0);
            tage.Children.Add(sieben);
            var vierzehn = Tagesknopf("14 Tage", "14");
            vierzehn.Margin = new Thickness(0, 0, 6, 0);
            tage.Children.Add(vierzehn);
            tage.Children.Add(Tagesknopf("30 Tage", "30"));
            inhalt.Children.Add(tage);

            inhalt.Children.Add(Feldname("Tage"));
            // MaxLength 3 caps the input at three characters, so at most "999". The text box does
            // not prevent non-digits; the bound AboTage receives whatever is typed.
            inhalt.Children.Add(new TextBox
            {
                Theme = Thema("PsTextBox"),
                Padding = new Thickness(10, 8),
                MaxLength = 3,
                [!TextBox.TextProperty] = new Binding("AboTage") { Mode = BindingMode.TwoWay },
            });
            // Grundfeld and Fehlertext build new controls on every call, but both dialogs bind
            // them to the same AboGrund and AboDialogfehler properties, so they share one reason
            // text and one error text.
            inhalt.Children.Add(Feldname("Grund (Pflicht)"));
            inhalt.Children.Add(Grundfeld());
            inhalt.Children.Add(Fehlertext());

            var knoepfe = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
            knoepfe.Children.Add(Aktionsknopf("PsPrimaryButton", "Verlängern", "FuehreAboVerlaengernAusCommand"));
            knoepfe.Children.Add(Abbrechenknopf());
            inhalt.Children.Add(knoepfe);

            return Dialog("ZeigeAboVerlaengern", inhalt);
        }

        /// <summary>
        /// Same layout as the extend dialog without the day selection. The confirm button uses the
        /// PsGefahrButton theme and runs FuehreAboZuruecksetzenAusCommand.
        /// </summary>
        private Border BaueZuruecksetzenDialog()
        {
            var inhalt = new StackPanel();
            inhalt.Children.Add(DialogTitel());
            inhalt.Children.Add(Erklaerung("Das Abo ist danach weg, wie nie gekauft. Nur für Rückerstattungen oder Fehler. Geld geht dadurch nicht zurück, das läuft über Mollie."));
            inhalt.Children.Add(Feldname("Grund (Pflicht)"));
            inhalt.Children.Add(Grundfeld());
            inhalt.Children.Add(Fehlertext());

            var knoepfe = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 12, 0, 0) };
            knoepfe.Children.Add(Aktionsknopf("PsGefahrButton", "Zurücksetzen", "FuehreAboZuruecksetzenAusCommand"));
            knoepfe.Children.Add(Abbrechenknopf());
            inhalt.Children.Add(knoepfe);

            return Dialog("ZeigeAboZuruecksetzen", inhalt);
        }

        /// <summary>
        /// The outer border fills the whole root cell with the veil brush, so while it is visible
        /// it blocks the page beneath. The inner card is 480 wide and centred; sichtbarPfad names
        /// the bool property that shows the dialog.
        /// </summary>
        private Border Dialog(string sichtbarPfad, StackPanel inhalt)
        {
            return new Border
            {
                Background = Pinsel("PsBrushSchleier"),
                [!Visual.IsVisibleProperty] = new Binding(sichtbarPfad),
                Child = new Border
                {
                    Width = 480,
                    Padding = new Thickness(20),
                    CornerRadius = new CornerRadius(14),
                    BorderThickness = new Thickness(1),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Background = Pinsel("PsBrushSurfaceDicht"),
                    BorderBrush = Pinsel("PsBrushBorder"),
                    Child = inhalt,
                },
            };
        }

        /// <summary>
        /// Puts a label above the caller's value block; thema chooses the frame style, Kachel or
        /// Tafel here.
        /// </summary>
        private Border Kachel(string thema, string beschriftung, TextBlock wert)
        {
            var inhalt = new StackPanel();
            inhalt.Children.Add(new TextBlock { Theme = Thema("PsLabel"), Text = beschriftung });
            inhalt.Children.Add(wert);
            return new Border { Theme = Thema(thema), Child = inhalt };
        }

        /// <summary>
        /// Top alignment keeps a shorter product card at its own height instead of stretching it to
        /// match the taller card in the neighbouring column.
        /// </summary>
        private Border Produktkarte(int spalte, StackPanel inhalt)
        {
            var karte = new Border
            {
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(12, 10),
                VerticalAlignment = VerticalAlignment.Top,
                BorderThickness = new Thickness(1),
                BorderBrush = Pinsel("PsBrushBorder"),
                Background = Pinsel("PsBrushSurface"),
                Child = inhalt,
            };
            Grid.SetColumn(karte, spalte);
            return karte;
        }

        private TextBlock Kleintitel(string text)
        {
            return new TextBlock { Theme = Thema("PsLabel"), FontSize = 11, Text = text };
        }

        /// <summary>
        /// Column titles are small titles placed in a given column of the header grid.
        /// </summary>
        private TextBlock Spaltentitel(int spalte, string text)
        {
            var titel = Kleintitel(text);
            Grid.SetColumn(titel, spalte);
            return titel;
        }

        /// <summary>
        /// Text is set only when given; passing null leaves the property free for a binding
        /// attached afterwards, as the handy hint does.
        /// </summary>
        private TextBlock LeiserText(double groesse, Thickness rand, string? text = null)
        {
            var block = new TextBlock
            {
                FontFamily = Schrift("PsFont"),
                FontSize = groesse,
                Foreground = Pinsel("PsBrushTextQuiet"),
                Margin = rand,
            };
            if (text != null)
                block.Text = text;
            return block;
        }

        /// <summary>
        /// Both dialogs take their heading from AboDialogtitel, so the view model decides the
        /// wording for each.
        /// </summary>
        private TextBlock DialogTitel()
        {
            return new TextBlock
            {
                FontFamily = Schrift("PsFontDisplay"),
                FontSize = 17,
                FontWeight = FontWeight.SemiBold,
                Foreground = Pinsel("PsBrushTextPrimary"),
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("AboDialogtitel"),
            };
        }

        private TextBlock Erklaerung(string text)
        {
            var erklaerung = LeiserText(12.5, new Thickness(0, 4, 0, 0), text);
            erklaerung.TextWrapping = TextWrapping.Wrap;
            return erklaerung;
        }

        private TextBlock Feldname(string text)
        {
            return new TextBlock
            {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(0, 10, 0, 4),
                Text = text,
            };
        }

        /// <summary>
        /// A multi-line field 70 high that accepts Return and wraps, limited to 500 characters,
        /// written back TwoWay to AboGrund.
        /// </summary>
        private TextBox Grundfeld()
        {
            return new TextBox
            {
                Theme = Thema("PsTextBox"),
                Height = 70,
                Padding = new Thickness(10, 8),
                MaxLength = 500,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalContentAlignment = VerticalAlignment.Top,
                [!TextBox.TextProperty] = new Binding("AboGrund") { Mode = BindingMode.TwoWay },
            };
        }

        /// <summary>
        /// Shows AboDialogfehler in the danger brush; when that text is empty, the block stays in
        /// place with nothing visible but its 8-pixel top margin.
        /// </summary>
        private TextBlock Fehlertext()
        {
            return new TextBlock
            {
                FontFamily = Schrift("PsFont"),
                FontSize = 12.5,
                Foreground = Pinsel("PsBrushDanger"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 8, 0, 0),
                [!TextBlock.TextProperty] = new Binding("AboDialogfehler"),
            };
        }

        /// <summary>
        /// Shared small button used for close, extend, reset and the day quick-picks; callers add
        /// command, margin or colour afterwards.
        /// </summary>
        private Button KleinerKnopf(string text)
        {
            return new Button
            {
                Theme = Thema("Adminknopf"),
                Padding = new Thickness(9, 3),
                FontSize = 12,
                Content = text,
            };
        }

        private Button Tagesknopf(string text, string tage)
        {
            var knopf = KleinerKnopf(text);
            // The dialogs hang directly under the root grid, so their DataContext is the page's
            // view model. A plain binding finds WaehleAboTageCommand there without AnsichtsBindung.
            knopf[!Button.CommandProperty] = new Binding("WaehleAboTageCommand");
            // The parameter is a plain string like "14"; no conversion to a number happens here.
            knopf.CommandParameter = tage;
            return knopf;
        }

        /// <summary>
        /// The command is bound by path against the button's own DataContext, which for the dialogs
        /// is the context inherited from the root grid.
        /// </summary>
        private Button Aktionsknopf(string thema, string text, string befehlPfad)
        {
            return new Button
            {
                Theme = Thema(thema),
                Padding = new Thickness(16, 8),
                Content = text,
                [!Button.CommandProperty] = new Binding(befehlPfad),
            };
        }

        private Button Abbrechenknopf()
        {
            // Both dialogs cancel through the same VerwirfAboEingriffCommand.
            var knopf = Aktionsknopf("Adminknopf", "Abbrechen", "VerwirfAboEingriffCommand");
            knopf.Margin = new Thickness(8, 0, 0, 0);
            return knopf;
        }

        /// <summary>
        /// Reaches the view model by climbing to the nearest UserControl ancestor and reading its
        /// DataContext. Elements whose own DataContext is a record use this to call page commands.
        /// For example, "SchliesseAboakteCommand" becomes the path
        /// "DataContext.SchliesseAboakteCommand".
        /// </summary>
        private static Binding AnsichtsBindung(string pfad)
        {
            // FindAncestor stops at the nearest UserControl. AbosTeil is itself a UserControl, so
            // this resolves to it unless another UserControl sits between the element and this
            // page.
            return new Binding("DataContext." + pfad)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl),
                },
            };
        }

        /// <summary>
        /// A resource of the wrong type makes these casts throw InvalidCastException; a missing key
        /// makes Ressource throw first.
        /// </summary>
        private ControlTheme? Thema(string schluessel) => (ControlTheme?)Ressource(schluessel);

        private IBrush? Pinsel(string schluessel) => (IBrush?)Ressource(schluessel);

        /// <summary>
        /// The null-forgiving operator only silences the warning; a resource stored with a null
        /// value would still come back as null.
        /// </summary>
        private FontFamily Schrift(string schluessel) => (FontFamily)Ressource(schluessel)!;

        /// <summary>
        /// TryFindResource walks this control, its styles and its logical ancestors, picking theme
        /// dictionaries by ActualThemeVariant. Before the control is attached to a tree, that walk
        /// finds only this control's own entries, and the application lookup supplies the rest. If
        /// neither has the key, KeyNotFoundException names it.
        /// </summary>
        private object? Ressource(string schluessel)
        {
            if (this.TryFindResource(schluessel, ActualThemeVariant, out var wert))
                return wert;
            if (Application.Current is { } anwendung && anwendung.TryGetResource(schluessel, ActualThemeVariant, out wert))
                return wert;
            throw new KeyNotFoundException($"Ressource '{schluessel}' nicht gefunden.");
        }
    }
}
