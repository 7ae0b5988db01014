/*
 * Builds the admin "Anträge" card entirely in code: a strip of request-kind tabs, a list of
 * requests, a detail pane for the selected request, and a rejection dialog over a veil. The view
 * holds no state beyond its control tree, because every value arrives through bindings. The panel
 * view model supplies the lists, flags and commands, and the selected request supplies the detail
 * texts. Subtrees whose DataContext is switched to a request reach back to the panel through
 * VomPanel. Knopf takes its command from the panel and its parameter from the request in scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

// Die Karte "Anträge" im Adminpanel: links die Anträge des gewählten Reiters, rechts der gewählte
// Antrag mit Vorher/Nachher, Prüfungen und früheren Änderungen, darüber der Dialog zum Ablehnen.
public partial class AntraegeTeil : UserControl
{
    /// <summary>
    /// The whole tree is built in code by OberflaecheAufbauen, so there is no markup for this
    /// control to load.
    /// </summary>
    private void InitializeComponent() => OberflaecheAufbauen();

    /// <summary>
    /// Builds the sections as local variables first (tabs, list, name, logo and image changes, open
    /// and decided parts), then nests them into the two columns and finally stacks veil and dialog
    /// over the content.
    /// </summary>
    private void OberflaecheAufbauen()
    {
        // This must come before any Ressource call. Ressource searches this control's own
        // dictionaries first, so keys supplied by AdminStile can only be found after it is merged
        // here.
        Resources = new ResourceDictionary { MergedDictionaries = { AdminStile.Laden() } };

        // Each resource is looked up once and reused by several sections. A key found nowhere, or
        // holding the wrong type, yields null, and that null reaches every setter that uses it.
        var schrift = Ressource<FontFamily>("PsFont");
        var leise = Ressource<IBrush>("PsBrushTextQuiet");
        var akzent = Ressource<IBrush>("PsBrushAccent");
        var primaer = Ressource<IBrush>("PsBrushTextPrimary");
        var rahmen = Ressource<IBrush>("PsBrushBorder");
        var eingabe = Ressource<IBrush>("PsBrushInputBg");
        var flaeche = Ressource<IBrush>("PsBrushSurface");
        var tafel = Ressource<ControlTheme>("Tafel");
        var etikett = Ressource<ControlTheme>("PsLabel");

        // Row 0 of the outer grid, capped at 780 wide so the explanatory text wraps instead of
        // spanning the full card.
        var einleitung = new TextBlock
        {
            [Grid.RowProperty] = 0,
            Theme = Ressource<ControlTheme>("PsBody"),
            Margin = new Thickness(0, 0, 0, 16),
            MaxWidth = 780,
            HorizontalAlignment = HorizontalAlignment.Left,
            TextWrapping = TextWrapping.Wrap,
            Text = "Alle Anträge als Liste, getrennt nach Art. Ein Klick zeigt rechts den Antrag mit Prüfungen und Verlauf. Unter \"Erledigt\" stehen alle Entscheidungen mit Grund und wer entschieden hat."
        };

        // The tabs are chips from "Antragsreiterliste". The panel and the chip layout come from
        // FilterLeiste and ErzeugeFilterKnopf.
        var reiter = new ItemsControl
        {
            [Grid.RowProperty] = 1,
            Margin = new Thickness(0, 0, 0, 12),
            [!ItemsControl.ItemsSourceProperty] = new Binding("Antragsreiterliste"),
            ItemsPanel = FilterLeiste,
            ItemTemplate = new FuncDataTemplate<Antragsreiterchip>((_, _) => ErzeugeFilterKnopf())
        };

        // Hint text and list share one grid cell. "AntraegeLeer" decides whether the hint
        // appears, and the list stays in place beneath it.
        var links = new Border
        {
            [Grid.ColumnProperty] = 0,
            Theme = tafel,
            Padding = new Thickness(8),
            VerticalAlignment = VerticalAlignment.Top,
            Background = flaeche,
            Child = new Grid
            {
                Children =
                {
                    new TextBlock
                    {
                        // Lies in the same grid cell as the ListBox below. Declared first, it is
                        // drawn beneath the list.
                        FontFamily = schrift,
                        FontSize = 12.5,
                        Foreground = leise,
                        Margin = new Thickness(12),
                        [!TextBlock.TextProperty] = new Binding("AntraegeLeertext"),
                        [!Visual.IsVisibleProperty] = new Binding("AntraegeLeer")
                    },
                    new ListBox
                    {
                        Theme = Ressource<ControlTheme>("PsPlainList"),
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Antraegeliste"),
                        [!SelectingItemsControl.SelectedItemProperty] = new Binding("GewaehlterAntrag") { Mode = BindingMode.TwoWay },
                        Styles =
                        {
                            new Style(s => s.OfType<ListBoxItem>())
                            {
                                // The style is scoped to this ListBox, so only its rows get the
                                // 10-pixel padding and other lists keep their theme's padding.
                                Setters = { new Setter(TemplatedControl.PaddingProperty, new Thickness(10)) }
                            }
                        },
                        ItemTemplate = new FuncDataTemplate<Namensantrag>((_, _) => BaueAntragZeile())
                    }
                }
            }
        };

        // Shown for name requests. The old name is struck through and quieter, the arrow is in the
        // accent brush, and the new name is largest and semi-bold. The WrapPanel moves parts to a
        // new line when the names are too long for the 360-wide column.
        var namenswechsel = new WrapPanel
        {
            Margin = new Thickness(0, 14, 0, 14),
            [!Visual.IsVisibleProperty] = new Binding("IstNamensantrag"),
            Children =
            {
                new TextBlock
                {
                    // Size 18 against 24 for the new name, so the eye goes to the requested value.
                    FontFamily = schrift,
                    FontSize = 18,
                    Foreground = leise,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    TextDecorations = TextDecorations.Strikethrough,
                    Margin = new Thickness(0, 0, 16, 0),
                    [!TextBlock.TextProperty] = new Binding("AlterName")
                },
                new TextBlock
                {
                    FontFamily = schrift,
                    FontSize = 22,
                    Foreground = akzent,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 16, 0),
                    Text = "→"
                },
                new TextBlock
                {
                    FontFamily = schrift,
                    FontSize = 24,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = primaer,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new Binding("NeuerName")
                }
            }
        };

        // Shown only for logo requests: old logo (or a placeholder text), a down arrow, then the
        // new logo in a larger 280 by 280 frame. The HatAltesLogo and OhneAltesLogo flags each
        // pick one of the two alternatives above the arrow.
        var logowechsel = new StackPanel
        {
            Margin = new Thickness(0, 14, 0, 14),
            [!Visual.IsVisibleProperty] = new Binding("IstLogo"),
            Children =
            {
                new Border
                {
                    // The old logo is shown smaller and dimmed to 0.6. When there was none,
                    // "OhneAltesLogo" shows a text in its place.
                    Width = 130,
                    Height = 130,
                    CornerRadius = new CornerRadius(14),
                    BorderThickness = new Thickness(1),
                    Opacity = 0.6,
                    ClipToBounds = true,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    BorderBrush = rahmen,
                    Background = eingabe,
                    [!Visual.IsVisibleProperty] = new Binding("HatAltesLogo"),
                    Child = Logobild(new Thickness(4), 260, "AltesLogo")
                },
                new TextBlock
                {
                    FontFamily = schrift,
                    FontSize = 12.5,
                    Foreground = leise,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = "bisher kein Logo",
                    [!Visual.IsVisibleProperty] = new Binding("OhneAltesLogo")
                },
                new TextBlock
                {
                    FontFamily = schrift,
                    FontSize = 22,
                    Foreground = akzent,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 10, 0, 10),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Text = "↓"
                },
                new Border
                {
                    Width = 280,
                    Height = 280,
                    CornerRadius = new CornerRadius(18),
                    BorderThickness = new Thickness(1),
                    ClipToBounds = true,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    BorderBrush = rahmen,
                    Background = eingabe,
                    Child = Logobild(new Thickness(6), 560, "LogoUrl")
                }
            }
        };

        // The width passed to Logobild is twice the displayed box in each call here: 260 for the
        // 130 box, 560 for the 280 box, 600 for this image capped at 300.
        var grossbild = Logobild(default, 600, "LogoUrl");
        // With Stretch.Uniform inside a 300 by 200 cap, a square image ends at 200 by 200 and a
        // wide 3:1 image at 300 by 100.
        grossbild.MaxWidth = 300;
        grossbild.MaxHeight = 200;

        // Academy images reuse the "LogoUrl" path of the request but are framed differently and
        // shown only when IstAcademy is true.
        var bildwechsel = new Border
        {
            Margin = new Thickness(0, 14, 0, 14),
            Padding = new Thickness(6),
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            BorderBrush = rahmen,
            Background = eingabe,
            [!Visual.IsVisibleProperty] = new Binding("IstAcademy"),
            Child = grossbild
        };

        // The true flag makes the selected request the command parameter, so NimmAnCommand on the
        // panel learns which request to accept.
        var annehmen = Knopf("Adminknopf", new Thickness(12, 6, 12, 6), "Annehmen", "NimmAnCommand", true);
        annehmen.Margin = new Thickness(0, 0, 8, 0);
        // Set after Knopf so it overrides the foreground that the "Adminknopf" theme would give.
        annehmen.Foreground = Ressource<IBrush>("PsBrushFahrt");

        // Ablehnen does not reject directly. It calls FrageAblehnungCommand, which is expected to
        // open the dialog below through ZeigeAblehnung.
        var ablehnen = Knopf("PsGefahrButton", new Thickness(12, 6, 12, 6), "Ablehnen", "FrageAblehnungCommand", true);
        ablehnen.Margin = new Thickness(0, 0, 8, 0);
        ablehnen.FontSize = 13;

        // Part of the detail shown while the request is open: checks, earlier changes of the same
        // kind, and the decision buttons. Its own visibility comes from the request, but the
        // history and buttons read panel properties through VomPanel.
        var offen = new StackPanel
        {
            [!Visual.IsVisibleProperty] = new Binding("IstOffen"),
            Children =
            {
                new ItemsControl
                {
                    // This binding resolves against the selected request, the DataContext set on
                    // the enclosing detail StackPanel.
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Pruefpunkte"),
                    ItemTemplate = new FuncDataTemplate<Antragspruefpunkt>((_, _) => PruefpunktBauen())
                },
                new TextBlock
                {
                    Theme = etikett,
                    FontSize = 11,
                    Margin = new Thickness(0, 10, 0, 4),
                    Text = "FRÜHERE ÄNDERUNGEN"
                },
                new TextBlock
                {
                    FontFamily = schrift,
                    FontSize = 12.5,
                    Foreground = leise,
                    Text = "Noch nie geändert.",
                    [!Visual.IsVisibleProperty] = VomPanel("AntragsverlaufLeer")
                },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = VomPanel("Antragsverlauf"),
                    ItemTemplate = new FuncDataTemplate<Namensantrag>((_, _) => (Control)XamlClosure_15.BaueVerlaufszeile(null!))
                },
                new WrapPanel
                {
                    Margin = new Thickness(0, 16, 0, 0),
                    [!Visual.IsVisibleProperty] = VomPanel("DarfEntscheiden"),
                    Children =
                    {
                        annehmen,
                        ablehnen,
                        Knopf("Adminknopf", new Thickness(12, 6, 12, 6), "Benutzer öffnen", "OeffneAntragstellerCommand", true)
                    }
                }
            }
        };

        // Undo needs the request as parameter too, so NimmAntragZurueckCommand receives the
        // decided request.
        var rueckgaengig = Knopf("Adminknopf", new Thickness(12, 6, 12, 6), "Rückgängig", "NimmAntragZurueckCommand", true);
        // Gives an 8-pixel gap to the "Benutzer öffnen" button that follows in the same WrapPanel.
        rueckgaengig.Margin = new Thickness(0, 0, 8, 0);
        // The button itself follows the request's "KannRueckgaengig", while its wrapping panel
        // follows the panel's "DarfEntscheiden". Undo appears only when both are true.
        rueckgaengig[!Visual.IsVisibleProperty] = new Binding("KannRueckgaengig");

        // Part of the detail shown once the request is decided: who decided and why, undo, the
        // user link, and a note for kinds that cannot be undone.
        var erledigt = new StackPanel
        {
            [!Visual.IsVisibleProperty] = new Binding("IstErledigt"),
            Children =
            {
                new TextBlock
                {
                    // Entscheidungszeile comes from the request, since this StackPanel inherits
                    // its DataContext.
                    FontFamily = schrift,
                    FontSize = 12.5,
                    Foreground = leise,
                    TextWrapping = TextWrapping.Wrap,
                    [!TextBlock.TextProperty] = new Binding("Entscheidungszeile")
                },
                new WrapPanel
                {
                    Margin = new Thickness(0, 10, 0, 0),
                    Children =
                    {
                        new StackPanel
                        {
                            // Only undo is gated by DarfEntscheiden here. The "Benutzer öffnen"
                            // beside it stays visible, unlike the open state, where the whole
                            // button row, including the user link, follows DarfEntscheiden.
                            Orientation = Orientation.Horizontal,
                            [!Visual.IsVisibleProperty] = VomPanel("DarfEntscheiden"),
                            Children = { rueckgaengig }
                        },
                        Knopf("Adminknopf", new Thickness(12, 6, 12, 6), "Benutzer öffnen", "OeffneAntragstellerCommand", true)
                    }
                },
                new TextBlock
                {
                    FontFamily = schrift,
                    FontSize = 11.5,
                    Foreground = leise,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 8, 0, 0),
                    Text = "Logos und Academy-Bilder lassen sich nicht zurücknehmen, das Bild ist nach der Entscheidung gelöscht.",
                    [!Visual.IsVisibleProperty] = new Binding("OhneRueckgaengig")
                }
            }
        };

        // Column 2 of the inner grid, fixed at 360 wide. Column 1 is an empty 12-pixel gap.
        var rechts = new Border
        {
            [Grid.ColumnProperty] = 2,
            Theme = tafel,
            Padding = new Thickness(16),
            VerticalAlignment = VerticalAlignment.Top,
            Background = flaeche,
            Child = new Grid
            {
                Children =
                {
                    new TextBlock
                    {
                        // The hint and the ScrollViewer share one cell. KeinAntragGewaehlt and
                        // HatGewaehltenAntrag on the panel pick which one is visible.
                        FontFamily = schrift,
                        FontSize = 12.5,
                        Foreground = leise,
                        Text = "Nichts gewählt.",
                        [!Visual.IsVisibleProperty] = new Binding("KeinAntragGewaehlt")
                    },
                    new ScrollViewer
                    {
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        [!Visual.IsVisibleProperty] = new Binding("HatGewaehltenAntrag"),
                        Content = new StackPanel
                        {
                            [!StyledElement.DataContextProperty] = new Binding("GewaehlterAntrag"),
                            Children =
                            {
                                new TextBlock
                                {
                                    // From here on, paths resolve against GewaehlterAntrag,
                                    // because the StackPanel above rebinds its DataContext.
                                    // Artetikett heads the detail as a small label.
                                    Theme = etikett,
                                    FontSize = 11,
                                    Margin = new Thickness(0),
                                    [!TextBlock.TextProperty] = new Binding("Artetikett")
                                },
                                new TextBlock
                                {
                                    FontFamily = schrift,
                                    FontSize = 12.5,
                                    Foreground = leise,
                                    Margin = new Thickness(0, 4, 0, 0),
                                    TextWrapping = TextWrapping.Wrap,
                                    [!TextBlock.TextProperty] = new Binding("Detailzeile")
                                },
                                namenswechsel,
                                logowechsel,
                                bildwechsel,
                                offen,
                                erledigt
                            }
                        }
                    }
                }
            }
        };

        // Rows Auto,Auto,* give the intro and tabs their natural height, and the list and detail
        // take the rest. Columns *,12,360 on a 1000-pixel-wide card leave 628 for the list.
        var inhalt = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            Children =
            {
                einleitung,
                reiter,
                new Grid
                {
                    [Grid.RowProperty] = 2,
                    ColumnDefinitions = new ColumnDefinitions("*,12,360"),
                    Children = { links, rechts }
                }
            }
        };

        // Added after the content in the same cell, so it covers the content while visible and
        // catches clicks meant for it.
        var schleier = new Border
        {
            Background = Ressource<IBrush>("PsBrushSchleier"),
            [!Visual.IsVisibleProperty] = new Binding("ZeigeAblehnung")
        };
        // A press on the veil goes to AufSchleierGeklickt. The dialog lies above the veil, so
        // presses on the dialog itself do not reach it.
        schleier.PointerPressed += AufSchleierGeklickt;

        // The false flag leaves CommandParameter unbound. Inside the dialog, the scope is the
        // rejection rather than the selected request, and VerwirfAblehnungCommand gets no
        // parameter.
        var zurueck = Knopf("Adminknopf", new Thickness(16, 8, 16, 8), "Zurück", "VerwirfAblehnungCommand", false);
        // Gives an 8-pixel gap before the confirming Ablehnen button on its right.
        zurueck.Margin = new Thickness(0, 0, 8, 0);

        // The Border's visibility is bound against the panel. The StackPanel inside switches to
        // AbzulehnenderAntrag, so Grundhinweis and FertigeGruende come from the rejection, while
        // the free-text reason and both commands go back to the panel through VomPanel. The
        // TextBox limits the free reason to 300 characters and accepts line breaks.
        var dialog = new Border
        {
            Width = 460,
            Padding = new Thickness(20),
            CornerRadius = new CornerRadius(14),
            BorderThickness = new Thickness(1),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Background = Ressource<IBrush>("PsBrushSurfaceDicht"),
            BorderBrush = rahmen,
            [!Visual.IsVisibleProperty] = new Binding("ZeigeAblehnung"),
            Child = new StackPanel
            {
                [!StyledElement.DataContextProperty] = new Binding("AbzulehnenderAntrag"),
                Children =
                {
                    new TextBlock
                    {
                        // The only text here using the display font, marking the dialog title.
                        FontFamily = Ressource<FontFamily>("PsFontDisplay"),
                        FontSize = 17,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = primaer,
                        Text = "Ablehnen"
                    },
                    new TextBlock
                    {
                        FontFamily = schrift,
                        FontSize = 12.5,
                        Foreground = leise,
                        Margin = new Thickness(0, 4, 0, 0),
                        TextWrapping = TextWrapping.Wrap,
                        [!TextBlock.TextProperty] = new Binding("Grundhinweis")
                    },
                    new ItemsControl
                    {
                        Margin = new Thickness(0, 10, 0, 4),
                        [!ItemsControl.ItemsSourceProperty] = new Binding("FertigeGruende"),
                        ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)XamlClosure_15.BaueGruendeleiste(null!)),
                        ItemTemplate = new FuncDataTemplate<string>((_, _) => (Control)XamlClosure_15.BaueGrundknopf(null!))
                    },
                    new TextBlock
                    {
                        FontFamily = schrift,
                        FontSize = 12.5,
                        Foreground = leise,
                        Margin = new Thickness(0, 0, 0, 6),
                        Text = "Oder mit eigenen Worten:"
                    },
                    new TextBox
                    {
                        Theme = Ressource<ControlTheme>("PsTextBox"),
                        Padding = new Thickness(10, 8, 10, 8),
                        MinHeight = 60,
                        AcceptsReturn = true,
                        TextWrapping = TextWrapping.Wrap,
                        MaxLength = 300,
                        [!TextBox.TextProperty] = VomPanel("Antragsgrund", BindingMode.TwoWay)
                    },
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Margin = new Thickness(0, 12, 0, 0),
                        Children =
                        {
                            zurueck,
                            Knopf("PsGefahrButton", new Thickness(16, 8, 16, 8), "Ablehnen", "LehneAbCommand", false)
                        }
                    }
                }
            }
        };

        // Order in the shared cell sets the stacking: the veil covers the content, and the dialog
        // lies above the veil. Both are shown only while "ZeigeAblehnung" is true.
        Content = new Grid { Children = { inhalt, schleier, dialog } };
    }

    /// <summary>
    /// Looks up a resource by key and type. The control's own lookup comes first, then the
    /// application's. If the key is missing, or the value has the wrong type, it returns default,
    /// which is null for the brushes, fonts and themes used here.
    /// </summary>
    private T Ressource<T>(string schluessel)
    {
        // Besides ancestors, this reaches the dictionary merged in OberflaecheAufbauen. A value of
        // the wrong type is skipped, and the application is tried next.
        if (this.TryFindResource(schluessel, out var wert) && wert is T gefunden)
            return gefunden;
        // The explicit application lookup still finds global keys when the control has no parent
        // yet to walk up from.
        if (Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out wert) && wert is T ausAnwendung)
            return ausAnwendung;
        // No exception: callers get null and the affected property stays unstyled.
        return default!;
    }

    /// <summary>
    /// Binds to the UserControl's own DataContext, the panel, from inside subtrees whose
    /// DataContext was switched to the selected request or to the rejection. Without the ancestor
    /// lookup, paths like "DarfEntscheiden" or "Antragsverlauf" would resolve against the
    /// request and find nothing.
    /// </summary>
    private static Binding VomPanel(string pfad, BindingMode modus = BindingMode.Default) =>
        new Binding("DataContext." + pfad)
        {
            Mode = modus,
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        };

    /// <summary>
    /// Creates a uniformly scaled image whose source is set through Bildquelle. The path is bound
    /// relative to the current DataContext, the selected request in the detail pane.
    /// </summary>
    private static Image Logobild(Thickness rand, int breite, string pfad)
    {
        var bild = new Image { Stretch = Stretch.Uniform, Margin = rand };
        // The width value is attached to the image before the address binding is set.
        Bildquelle.SetBreite(bild, breite);
        // Logoadresse.Wert converts the bound path value into what Bildquelle.AdresseProperty
        // takes.
        bild.Bind(Bildquelle.AdresseProperty, new Binding(pfad) { Converter = Logoadresse.Wert });
        return bild;
    }

    /// <summary>
    /// Builds a themed button whose command is looked up on the panel's DataContext by name. For
    /// example, "NimmAnCommand" becomes the binding path "DataContext.NimmAnCommand" from the
    /// nearest UserControl ancestor.
    /// </summary>
    private Button Knopf(string thema, Thickness innen, string inhalt, string befehl, bool mitAntrag)
    {
        // The command binding goes through VomPanel, so it still works inside subtrees rebound to
        // a request or to the rejection.
        var knopf = new Button
        {
            Theme = Ressource<ControlTheme>(thema),
            Padding = innen,
            Content = inhalt,
            [!Button.CommandProperty] = VomPanel(befehl)
        };
        // An empty Binding passes the button's own DataContext. In the detail pane that is
        // GewaehlterAntrag, so the command receives the request the button sits under.
        if (mitAntrag)
            knopf[!Button.CommandParameterProperty] = new Binding();
        // Callers may still adjust Margin, Foreground, FontSize or visibility after this returns,
        // as the accept, reject and undo buttons do.
        return knopf;
    }
}
