/*
 * Builds the whole view in code: a dimming veil with a sheet over it that slides in from the
 * right, both switched by an "offen" class bound to IstOffen and animated by the styles registered
 * here. The sheet holds a three-row grid: a header with the title, a company badge, a close button
 * and step labels; a scrolling middle that stacks three pages, each shown only while its own step
 * flag is true; and a footer with an error line and the navigation buttons. Every value comes from
 * bindings to the DataContext by path. Item templates are stored as resources first so the list
 * builders can find them by key. Ressource looks up keys locally and then in the application, and
 * SetzeText binds or sets fixed texts depending on what TextExtension returns.
 */
using System;
using System.Windows.Input;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht : UserControl
{
    /// <summary>
    /// Order matters: the templates must be in Resources before BaueKopf, BaueInhalt and BaueFuss
    /// run, because Liste fetches its ItemTemplate through Ressource by these keys. If a key is
    /// missing, the cast in Liste yields null and the list has no template.
    /// </summary>
    private void BaueOberflaeche()
    {
        // The keys added here are the template names that Liste is later called with: UeText,
        // UeFehlertext, UeHindernis and UeBereich.
        Resources.Add("UeZeile", ErzeugeUeZeile());
        Resources.Add("UeText", ErzeugeUeText());
        Resources.Add("UeFehlertext", ErzeugeUeFehlertext());
        Resources.Add("UeHindernis", ErzeugeUeHindernis());
        Resources.Add("UeWahlzeile", ErzeugeUeWahlzeile());
        Resources.Add("UeBereich", ErzeugeUeBereich());

        // A closed sheet sits 960px to the right. The transition animates any change of
        // RenderTransform over 400 ms with a quintic ease-out, so adding "offen" slides it from
        // translateX(960px) to translateX(0px).
        Styles.Add(new Style(x => x.OfType<Border>().Class("blatt"))
        {
            Setters =
            {
                new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("translateX(960px)")),
                new Setter(Animatable.TransitionsProperty, new Transitions
                {
                    new TransformOperationsTransition
                    {
                        Property = Visual.RenderTransformProperty,
                        Duration = TimeSpan.FromMilliseconds(400),
                        Easing = Easing.Parse("QuinticEaseOut")
                    }
                })
            }
        });
        // This selector matches both classes, so it is more specific than the one above and
        // overrides its transform only while "offen" is set. The transition from the base style
        // still applies in both directions.
        Styles.Add(new Style(x => x.OfType<Border>().Class("blatt").Class("offen"))
        {
            Setters =
            {
                new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("translateX(0px)"))
            }
        });
        // A closed veil is fully transparent and ignores hit testing, so pointer presses pass
        // through to whatever lies beneath instead of being swallowed by an invisible layer.
        Styles.Add(new Style(x => x.OfType<Border>().Class("schleier"))
        {
            Setters =
            {
                new Setter(Visual.OpacityProperty, 0d),
                new Setter(InputElement.IsHitTestVisibleProperty, false),
                new Setter(Animatable.TransitionsProperty, new Transitions
                {
                    new DoubleTransition
                    {
                        Property = Visual.OpacityProperty,
                        Duration = TimeSpan.FromMilliseconds(300)
                    }
                })
            }
        });
        // An open veil fades to full opacity over the 300 ms transition and starts catching
        // pointer presses.
        Styles.Add(new Style(x => x.OfType<Border>().Class("schleier").Class("offen"))
        {
            Setters =
            {
                new Setter(Visual.OpacityProperty, 1d),
                new Setter(InputElement.IsHitTestVisibleProperty, true)
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("schritt"))
        {
            Setters =
            {
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 22, 0)),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold)
            }
        });
        // Only the step label whose flag is true gets the "aktiv" class and with it the bright
        // accent colour.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("schritt").Class("aktiv"))
        {
            Setters =
            {
                new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushAccentBright"))
            }
        });

        var schleier = new Border
        {
            Background = Ressource("PsBrushSchleier") as IBrush
        };
        schleier.Classes.Add("schleier");
        // BindClass adds "offen" while IstOffen is true and removes it otherwise, which triggers
        // the style switch and its animation.
        schleier.BindClass("offen", new Binding("IstOffen"), null);
        // The handler is registered for both direct and bubbling routes, so it receives presses on
        // the veil itself as well as presses that bubble up to it.
        schleier.AddHandler(InputElement.PointerPressedEvent, AufSchleierGeklickt, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // Right alignment and the bound width make the sheet take only a strip on the right.
        // ClipToBounds keeps its content inside its bounds, and the 1px left border separates it
        // from the veil.
        var blatt = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            ClipToBounds = true,
            Background = Ressource("PsBrushWindowBg") as IBrush,
            BorderThickness = new Thickness(1, 0, 0, 0),
            BorderBrush = Ressource("PsBrushBorder") as IBrush
        };
        blatt.Classes.Add("blatt");
        blatt.BindClass("offen", new Binding("IstOffen"), null);
        blatt.Bind(WidthProperty, new Binding("Blattbreite"));
        // Binding IsEnabled to IstOffen disables the sheet and its controls while it is slid away,
        // so they cannot take input or focus off-screen.
        blatt.Bind(IsEnabledProperty, new Binding("IstOffen"));
        var schliessenTaste = new KeyBinding { Gesture = KeyGesture.Parse("Escape") };
        // A KeyBinding has no DataContext of its own, so the binding uses this view as its source
        // and reaches the command through DataContext. Escape anywhere inside the sheet then runs
        // SchliessenCommand.
        schliessenTaste.Bind(KeyBinding.CommandProperty, new Binding("DataContext.SchliessenCommand") { Source = this });
        blatt.KeyBindings.Add(schliessenTaste);

        // Rows are Auto, star, Auto: header and footer take their natural height and the content
        // row gets the rest. Each child picks its row with Grid.SetRow inside its builder.
        var raster = new Grid
        {
            Margin = new Thickness(28, 22, 28, 0),
            RowDefinitions = new RowDefinitions("Auto,*,Auto")
        };
        raster.Children.Add(BaueKopf());
        raster.Children.Add(BaueInhalt());
        raster.Children.Add(BaueFuss());
        blatt.Child = raster;

        // Children are drawn in order, so the sheet lies on top of the veil. Presses on the sheet
        // hit the sheet, while presses on the uncovered part hit the veil.
        Content = new Panel { Children = { schleier, blatt } };
    }

    private Control BaueKopf()
    {
        var kopf = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
        // Row 0 of the sheet grid.
        Grid.SetRow(kopf, 0);

        var titelzeile = new StackPanel { Orientation = Orientation.Horizontal };
        var titel = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontFamily = Ressource("PsFontDisplay") as FontFamily ?? FontFamily.Default,
            FontSize = 21,
            FontWeight = FontWeight.SemiBold,
            Foreground = Ressource("PsBrushTextPrimary") as IBrush
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        titelzeile.Children.Add(titel);

        // The company badge is shown only while HatFirma is true. Its look comes entirely from the
        // two themes.
        var firmenschild = new Border
        {
            Theme = Thema("PsFirmenschild"),
            Margin = new Thickness(12, 0, 0, 0)
        };
        firmenschild.Bind(IsVisibleProperty, new Binding("HatFirma"));
        var firmenname = new TextBlock { Theme = Thema("PsFirmenschildText") };
        firmenname.Bind(TextBlock.TextProperty, new Binding("Firmenname"));
        firmenschild.Child = firmenname;
        titelzeile.Children.Add(firmenschild);

        var schliessen = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Theme = Thema("PsQuietButton"),
            Padding = new Thickness(18, 6, 18, 6)
        };
        SetzeText(schliessen, ContentControl.ContentProperty, "Schließen");
        schliessen.Bind(Button.CommandProperty, new Binding("SchliessenCommand"));

        // The title row and the close button share the single cell of this grid. The close
        // button's right alignment keeps it apart from the left-aligned title.
        var kopfzeile = new Grid();
        kopfzeile.Children.Add(titelzeile);
        kopfzeile.Children.Add(schliessen);
        kopf.Children.Add(kopfzeile);

        var schritte = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 14, 0, 0)
        };
        // Each label pairs its text with the name of the flag that marks it active. These are the
        // same flags that show the three pages.
        schritte.Children.Add(Schritt("1  Ziel", "IstSchrittZiel"));
        schritte.Children.Add(Schritt("2  Auswahl", "IstSchrittAuswahl"));
        schritte.Children.Add(Schritt("3  Prüfen", "IstSchrittPruefen"));
        kopf.Children.Add(schritte);

        return kopf;
    }

    /// <summary>
    /// All three pages sit in one stack. A page whose flag is false is invisible and takes no
    /// space, so only the current step shows.
    /// </summary>
    private Control BaueInhalt()
    {
        // Horizontal scrolling is disabled, so content is measured to the viewer's width and
        // wrapping text blocks actually wrap. Vertical scrolling appears only when needed.
        var bildlauf = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
        };
        Grid.SetRow(bildlauf, 1);

        var seiten = new StackPanel { Margin = new Thickness(0, 0, 10, 24) };
        seiten.Children.Add(BaueZielseite());
        seiten.Children.Add(BaueAuswahlseite());
        seiten.Children.Add(BauePruefseite());
        bildlauf.Content = seiten;

        return bildlauf;
    }

    private Control BaueZielseite()
    {
        var seite = new StackPanel();
        seite.Bind(IsVisibleProperty, new Binding("IstSchrittZiel"));

        var hinweis = new TextBlock
        {
            Theme = Thema("PsMessname"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 12)
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Zielhinweis"));
        seite.Children.Add(hinweis);

        var suchzeile = new Grid
        {
            Margin = new Thickness(0, 0, 0, 12),
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        var suchfeld = new TextBox { Theme = Thema("PsTextBox") };
        // Two-way, so typed text flows back into Suchtext before SuchenCommand reads it.
        suchfeld.Bind(TextBox.TextProperty, new Binding("Suchtext") { Mode = BindingMode.TwoWay });
        var suchTaste = new KeyBinding { Gesture = KeyGesture.Parse("Enter") };
        // Same trick as the Escape binding: Enter in the search box runs SuchenCommand through
        // this view's DataContext.
        suchTaste.Bind(KeyBinding.CommandProperty, new Binding("DataContext.SuchenCommand") { Source = this });
        suchfeld.KeyBindings.Add(suchTaste);
        suchzeile.Children.Add(suchfeld);

        var suchen = new Button
        {
            Theme = Thema("PsPrimaryButton"),
            Margin = new Thickness(10, 0, 0, 0),
            Padding = new Thickness(22, 8, 22, 8)
        };
        Grid.SetColumn(suchen, 1);
        SetzeText(suchen, ContentControl.ContentProperty, "Suchen");
        suchen.Bind(Button.CommandProperty, new Binding("SuchenCommand"));
        suchzeile.Children.Add(suchen);
        seite.Children.Add(suchzeile);

        var keineTreffer = new TextBlock { Theme = Thema("PsMessname") };
        SetzeText(keineTreffer, TextBlock.TextProperty, "Keine Firma gefunden.");
        // Shown only while KeineTreffer is true.
        keineTreffer.Bind(IsVisibleProperty, new Binding("KeineTreffer"));
        seite.Children.Add(keineTreffer);

        // MaxHeight caps the result list at 420. The template ignores its item and namespace
        // arguments and builds a fresh control from ErzeugeZielvorlage for each Uebertragungsziel,
        // which then binds against the item as its DataContext.
        var treffer = new ListBox
        {
            Theme = Thema("PsPlainList"),
            MaxHeight = 420,
            ItemTemplate = new FuncDataTemplate<Uebertragungsziel>((_, _) => ErzeugeZielvorlage())
        };
        treffer.Bind(ItemsControl.ItemsSourceProperty, new Binding("Treffer"));
        // Two-way, so clicking a result sets GewaehltesZiel, and a selection set in code shows up
        // highlighted.
        treffer.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehltesZiel") { Mode = BindingMode.TwoWay });
        seite.Children.Add(treffer);

        return seite;
    }

    private Control BaueAuswahlseite()
    {
        var seite = new StackPanel();
        seite.Bind(IsVisibleProperty, new Binding("IstSchrittAuswahl"));

        var hinweis = new TextBlock
        {
            Theme = Thema("PsMessname"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 14)
        };
        SetzeText(hinweis, TextBlock.TextProperty, "Kreuze an, was mitgehen soll. Alles, was nicht angekreuzt ist, wird nach der Übertragung gelöscht.");
        seite.Children.Add(hinweis);

        // The areas list uses the UeBereich template registered in BaueOberflaeche.
        seite.Children.Add(Liste("Bereiche", "UeBereich"));

        // The fixed-items card with its explanation text, 10px below the list.
        var festeKarte = BaueFesteKarte(new Thickness(0, 10, 0, 0), true);
        seite.Children.Add(festeKarte);

        var fehler = new TextBlock
        {
            Theme = Thema("PsError"),
            Margin = new Thickness(0, 12, 0, 0),
            TextWrapping = TextWrapping.Wrap
        };
        // AuswahlFehler holds the validation message for this page.
        fehler.Bind(TextBlock.TextProperty, new Binding("AuswahlFehler"));
        seite.Children.Add(fehler);

        return seite;
    }

    private Control BauePruefseite()
    {
        var seite = new StackPanel();
        seite.Bind(IsVisibleProperty, new Binding("IstSchrittPruefen"));

        var anfrageTitel = new TextBlock
        {
            Margin = new Thickness(0, 0, 0, 6),
            FontFamily = Ressource("PsFontDisplay") as FontFamily ?? FontFamily.Default,
            FontSize = 17,
            FontWeight = FontWeight.SemiBold,
            Foreground = Ressource("PsBrushTextPrimary") as IBrush,
            TextWrapping = TextWrapping.Wrap
        };
        // The format string is TextExtension's result cast to string. For example, with the format
        // "Anfrage an {0}" and Zielname "Muster", the title reads "Anfrage an Muster".
        anfrageTitel.Bind(TextBlock.TextProperty, new Binding("Zielname")
        {
            StringFormat = (string?)new TextExtension("Anfrage an {0}").ProvideValue(null!)
        });
        seite.Children.Add(anfrageTitel);

        var pruefhinweis = new TextBlock
        {
            Theme = Thema("PsMessname"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 14)
        };
        pruefhinweis.Bind(TextBlock.TextProperty, new Binding("Pruefhinweis"));
        seite.Children.Add(pruefhinweis);

        // Two equal columns. The 8px inner margins of the two cards add up to a 16px gap between
        // them.
        var gegenueberstellung = new UniformGrid { Columns = 2 };

        var gehtMit = new StackPanel();
        gehtMit.Children.Add(Ueberschrift("Geht mit", false));
        gehtMit.Children.Add(Liste("Mitgehend", "UeText"));
        gegenueberstellung.Children.Add(Karte(new Thickness(0, 0, 8, 0), "PsBrushBorder", gehtMit));

        var wirdGeloescht = new StackPanel();
        wirdGeloescht.Children.Add(Ueberschrift("Wird endgültig gelöscht", true));
        wirdGeloescht.Children.Add(Liste("Geloescht", "UeText"));
        // The card listing what gets deleted uses the PsBrushDangerRand border instead of the
        // normal one.
        gegenueberstellung.Children.Add(Karte(new Thickness(8, 0, 0, 0), "PsBrushDangerRand", wirdGeloescht));

        seite.Children.Add(gegenueberstellung);

        seite.Children.Add(BaueFesteKarte(new Thickness(0, 12, 0, 0), false));

        var pruefvermerk = new TextBlock
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0, 12, 0, 0),
            TextWrapping = TextWrapping.Wrap
        };
        pruefvermerk.Bind(TextBlock.TextProperty, new Binding("Pruefvermerk"));
        // The note shows only while HatPruefvermerk is true. Its text and visibility are separate
        // bindings.
        pruefvermerk.Bind(IsVisibleProperty, new Binding("HatPruefvermerk"));
        seite.Children.Add(pruefvermerk);

        var hindernisse = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
        // The whole blockers section, heading included, is hidden while HatHindernisse is false.
        hindernisse.Bind(IsVisibleProperty, new Binding("HatHindernisse"));
        hindernisse.Children.Add(Ueberschrift("Das hindert die Übertragung", true));
        hindernisse.Children.Add(Liste("Hindernisse", "UeFehlertext"));
        seite.Children.Add(hindernisse);

        var verluste = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
        verluste.Bind(IsVisibleProperty, new Binding("HatVerluste"));
        verluste.Children.Add(Ueberschrift("Das wird beim Übertragen gelöscht oder abgebrochen", true));
        verluste.Children.Add(Liste("Verluste", "UeHindernis"));
        var verlustFehler = new TextBlock
        {
            Theme = Thema("PsError"),
            TextWrapping = TextWrapping.Wrap
        };
        // Bestaetigungsfehler appears right under the list of losses.
        verlustFehler.Bind(TextBlock.TextProperty, new Binding("Bestaetigungsfehler"));
        verluste.Children.Add(verlustFehler);
        seite.Children.Add(verluste);

        var bestaetigungshinweis = new TextBlock
        {
            Theme = Thema("PsMessname"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 18, 0, 8)
        };
        bestaetigungshinweis.Bind(TextBlock.TextProperty, new Binding("Bestaetigungshinweis"));
        seite.Children.Add(bestaetigungshinweis);

        var bestaetigung = new TextBox { Theme = Thema("PsTextBox") };
        // Two-way, so what the user types reaches Bestaetigungstext.
        bestaetigung.Bind(TextBox.TextProperty, new Binding("Bestaetigungstext") { Mode = BindingMode.TwoWay });
        seite.Children.Add(bestaetigung);

        return seite;
    }

    /// <summary>
    /// Used by both the selection page and the check page. mitErklaerung adds the note that these
    /// parts cannot be deselected, and only the selection page passes true. rand is the outer
    /// margin of the card.
    /// </summary>
    private Control BaueFesteKarte(Thickness rand, bool mitErklaerung)
    {
        var inhalt = new StackPanel();
        inhalt.Children.Add(Ueberschrift("Geht immer mit", false));

        if (mitErklaerung)
        {
            var erklaerung = new TextBlock
            {
                Theme = Thema("PsMessname"),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 8)
            };
            SetzeText(erklaerung, TextBlock.TextProperty, "Schulden, Steuer und Raten kommen immer mit und lassen sich nicht abwählen.");
            inhalt.Children.Add(erklaerung);
        }

        var feste = Liste("FesteBestandteile", "UeText");
        // The list and the "Keine Schulden." text have separate visibility flags,
        // HatFesteBestandteile and KeineFestenBestandteile. This code does not tie them together.
        feste.Bind(IsVisibleProperty, new Binding("HatFesteBestandteile"));
        inhalt.Children.Add(feste);

        var keineSchulden = new TextBlock { Theme = Thema("PsMessname") };
        SetzeText(keineSchulden, TextBlock.TextProperty, "Keine Schulden.");
        keineSchulden.Bind(IsVisibleProperty, new Binding("KeineFestenBestandteile"));
        inhalt.Children.Add(keineSchulden);

        return Karte(rand, "PsBrushBorder", inhalt);
    }

    private Control BaueFuss()
    {
        var fuss = new Border
        {
            Padding = new Thickness(0, 12, 0, 16),
            BorderThickness = new Thickness(0, 1, 0, 0),
            BorderBrush = Ressource("PsBrushBorder") as IBrush
        };
        // Row 2, the auto-sized bottom row of the sheet grid.
        Grid.SetRow(fuss, 2);

        var fussraster = new Grid();

        // The message shares the single cell with the right-aligned buttons. The 260px right
        // margin keeps wrapped text from running underneath them.
        var fehlermeldung = new TextBlock
        {
            Theme = Thema("PsError"),
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 260, 0)
        };
        fehlermeldung.Bind(TextBlock.TextProperty, new Binding("Fehlermeldung"));
        fussraster.Children.Add(fehlermeldung);

        var knoepfe = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right
        };

        var zurueck = new Button
        {
            Theme = Thema("PsQuietButton"),
            Padding = new Thickness(22, 8, 22, 8)
        };
        SetzeText(zurueck, ContentControl.ContentProperty, "Zurück");
        // Each button's visibility and enablement come from separate flags. Weiter can be shown
        // but disabled while KannWeiter is false.
        zurueck.Bind(IsVisibleProperty, new Binding("KannZurueck"));
        zurueck.Bind(Button.CommandProperty, new Binding("ZurueckCommand"));
        knoepfe.Children.Add(zurueck);

        var weiter = new Button
        {
            Theme = Thema("PsPrimaryButton"),
            Margin = new Thickness(10, 0, 0, 0),
            Padding = new Thickness(26, 8, 26, 8)
        };
        SetzeText(weiter, ContentControl.ContentProperty, "Weiter");
        weiter.Bind(IsVisibleProperty, new Binding("ZeigtWeiter"));
        weiter.Bind(IsEnabledProperty, new Binding("KannWeiter"));
        weiter.Bind(Button.CommandProperty, new Binding("WeiterCommand"));
        knoepfe.Children.Add(weiter);

        var senden = new Button
        {
            Theme = Thema("PsPrimaryButton"),
            Margin = new Thickness(10, 0, 0, 0),
            Padding = new Thickness(26, 8, 26, 8)
        };
        SetzeText(senden, ContentControl.ContentProperty, "Anfrage senden");
        // Anfrage senden appears only on the check step and is enabled only while KannSenden is
        // true.
        senden.Bind(IsVisibleProperty, new Binding("IstSchrittPruefen"));
        senden.Bind(IsEnabledProperty, new Binding("KannSenden"));
        senden.Bind(Button.CommandProperty, new Binding("SendenCommand"));
        knoepfe.Children.Add(senden);

        fussraster.Children.Add(knoepfe);
        fuss.Child = fussraster;

        return fuss;
    }

    /// <summary>
    /// aktivPfad is a binding path on the DataContext. While it is true the label gets the "aktiv"
    /// class and the highlight style from BaueOberflaeche.
    /// </summary>
    private TextBlock Schritt(string text, string aktivPfad)
    {
        var schritt = new TextBlock { Theme = Thema("PsMessname") };
        schritt.Classes.Add("schritt");
        schritt.BindClass("aktiv", new Binding(aktivPfad), null);
        SetzeText(schritt, TextBlock.TextProperty, text);
        return schritt;
    }

    private TextBlock Ueberschrift(string text, bool warnend)
    {
        var ueberschrift = new TextBlock
        {
            Theme = Thema("PsLabel"),
            Margin = new Thickness(0, 0, 0, 8)
        };
        // A locally set Foreground outranks the value from the PsLabel theme, so warning headings
        // turn red. The brush is null if the key is missing.
        if (warnend)
            ueberschrift.Foreground = Ressource("PsBrushDanger") as IBrush;
        SetzeText(ueberschrift, TextBlock.TextProperty, text);
        return ueberschrift;
    }

    private ItemsControl Liste(string quellPfad, string vorlage)
    {
        // The template is looked up by resource key. If the key is missing or not an
        // IDataTemplate, the cast gives null. quellPfad names the collection on the DataContext.
        var liste = new ItemsControl { ItemTemplate = Ressource(vorlage) as IDataTemplate };
        liste.Bind(ItemsControl.ItemsSourceProperty, new Binding(quellPfad));
        return liste;
    }

    private Border Karte(Thickness rand, string randfarbe, Control inhalt)
    {
        // The standard card: 12px rounded corners, input background, 1px border whose brush is
        // looked up by the key in randfarbe.
        return new Border
        {
            Margin = rand,
            Padding = new Thickness(14, 12, 14, 12),
            CornerRadius = new CornerRadius(12),
            Background = Ressource("PsBrushInputBg") as IBrush,
            BorderThickness = new Thickness(1),
            BorderBrush = Ressource(randfarbe) as IBrush,
            Child = inhalt
        };
    }

    private object? Ressource(string schluessel)
    {
        // Searches this control's resources and its tree first. If nothing is found, it asks the
        // application's resources. The result is null when neither has the key or no application
        // exists.
        if (this.TryFindResource(schluessel, out var wert))
            return wert;
        return Application.Current?.FindResource(schluessel);
    }

    /// <summary>
    /// Null when the key is missing or the resource is not a ControlTheme. The control then keeps
    /// its default theme.
    /// </summary>
    private ControlTheme? Thema(string schluessel) => Ressource(schluessel) as ControlTheme;

    private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string text)
    {
        // TextExtension is called without a service provider. If it returns a binding, the
        // property is bound so the text can follow later changes. Any other value is set once as a
        // fixed value.
        object? wert = new TextExtension(text).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
