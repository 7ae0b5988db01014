/*
 * Builds, in code, the card that shows one dispatch job in a list. The card has a header with the
 * freight image, title, route, badges, figures and action buttons. Below it, a details area shows
 * penalty warnings and two inline question bars, one for deleting and one for postponing. Almost
 * every value binds by path to the card's DataContext, the job item. The exceptions are the
 * confirming delete and postpone commands, which come from the DataContext of the nearest
 * enclosing UserControl and get the job itself as parameter. Themes and brushes are looked up by
 * resource key from this view when a card is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    /// <summary>
    /// Each read returns a new template. Its build function ignores the item and parent arguments,
    /// because the card only binds by path and the item reaches it as DataContext once the list
    /// applies the template.
    /// </summary>
    internal IDataTemplate DispoEintragVorlage => new FuncDataTemplate<object>((_, _) => BaueDispoEintrag());

    /// <summary>
    /// Padding is set to 0, overriding whatever the Karte theme may give, so the spacing comes from
    /// the header and the details' own margins.
    /// </summary>
    private Control BaueDispoEintrag()
    {
        var inhalt = new StackPanel();
        inhalt.Children.Add(BaueKopfzeile());
        inhalt.Children.Add(BaueDetails());

        return new Border
        {
            Theme = Thema("Karte"),
            Padding = new Thickness(0),
            Child = inhalt
        };
    }

    /// <summary>
    /// Uses a grid with two columns and three rows. Row 0 holds the freight image in the Auto
    /// column and the title with the route in the star column. Rows 1 and 2 span both columns for
    /// the badge panel and the footer.
    /// </summary>
    private Border BaueKopfzeile()
    {
        var kopfzeile = new Border { Theme = Thema("Kopfzeile") };
        BindePlanstandKlassen(kopfzeile);

        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
        };

        var frachtBild = new FrachtBild
        {
            Width = 48,
            Height = 36,
            Margin = new Thickness(0, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(frachtBild, 0);
        // The image is bound rather than set once, so it follows the item's Fracht value.
        frachtBild.Bind(FrachtBild.FrachtProperty, Bindung("Fracht"));
        raster.Children.Add(frachtBild);

        var titel = new TextBlock
        {
            Theme = Thema("PsHeading"),
            FontSize = 16,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // TextBlock does not wrap by default, so the title stays on one line and is cut with an
        // ellipsis. The route below wraps and can make the header taller instead.
        titel.Bind(TextBlock.TextProperty, Bindung("Frachttext"));

        var beschreibung = new TextBlock
        {
            Theme = Thema("PsBody"),
            Margin = new Thickness(0, 2, 0, 0),
            TextWrapping = TextWrapping.Wrap
        };
        beschreibung.Bind(TextBlock.TextProperty, Bindung("Strecke"));

        var titelBereich = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(titelBereich, 1);
        titelBereich.Children.Add(titel);
        titelBereich.Children.Add(beschreibung);
        raster.Children.Add(titelBereich);

        var merkmale = new WrapPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 8, 0, 0)
        };
        Grid.SetRow(merkmale, 1);
        Grid.SetColumnSpan(merkmale, 2);
        // Badges are bordered chips. The plain figures after them come from BaueMerkmal, mostly
        // with the Messname theme.
        merkmale.Children.Add(BaueAbzeichen("SpielKurz"));
        merkmale.Children.Add(BaueAbzeichen("Zustandstext"));
        // The trailer badge says "noch kein Trailer" while the job has none.
        merkmale.Children.Add(BaueAbzeichen("Trailertext"));
        merkmale.Children.Add(BaueMerkmal("Messname", "Kmtext"));
        merkmale.Children.Add(BaueMerkmal("Messname", "Preistext"));
        var gewicht = BaueMerkmal("Messname", "Fortschrittstext");
        // The progress in tonnes is hidden for jobs without a weight or an assignment.
        gewicht.Bind(IsVisibleProperty, Bindung("ZeigeFortschritt"));
        merkmale.Children.Add(gewicht);
        // Planstandtext serves here as both the theme resource key and the binding path. This text
        // also gets the same plan status classes as the header.
        var planstand = BaueMerkmal("Planstandtext", "Planstandtext");
        BindePlanstandKlassen(planstand);
        merkmale.Children.Add(planstand);
        merkmale.Children.Add(BaueMerkmal("Messname", "Faelligtext"));
        merkmale.Children.Add(BaueMerkmal("Messname", "Rueckfrachttext"));
        raster.Children.Add(merkmale);

        // The footer relies on the DockPanel filling the leftover space with its last child. Both
        // buttons dock right: the first one added, Löschen, sits at the far right and Termin
        // verschieben to its left. The job number takes the remaining space on the left.
        var fussleiste = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
        Grid.SetRow(fussleiste, 2);
        Grid.SetColumnSpan(fussleiste, 2);
        // These buttons bind their commands on the item itself. They only open the question bars
        // in the details, whose confirm buttons then call the view model.
        fussleiste.Children.Add(BaueKopfzeilenKnopf("Löschen", "PsBrushDanger", "ZeigeLoeschknopf", "FrageLoeschenCommand"));
        fussleiste.Children.Add(BaueKopfzeilenKnopf("Termin verschieben", "PsBrushAccentBright", "ZeigeAufschubknopf", "FrageAufschubCommand"));
        var nummer = new TextBlock
        {
            Theme = Thema("Zahl"),
            FontSize = 18,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Pinsel("PsBrushPause")
        };
        // StringFormat prefixes the value, so an Id of 42 shows as "#42".
        nummer.Bind(TextBlock.TextProperty, new Binding("Id") { StringFormat = "#{0}" });
        fussleiste.Children.Add(nummer);
        raster.Children.Add(fussleiste);

        kopfzeile.Child = raster;
        return kopfzeile;
    }

    private StackPanel BaueDetails()
    {
        var details = new StackPanel { Margin = new Thickness(14, 0, 14, 0) };

        var warnungen = new StackPanel { Orientation = Orientation.Horizontal };
        // Only the first warning has no left margin, so the penalty sum keeps a 12 px gap when
        // both are shown.
        warnungen.Children.Add(BaueWarnung("Strafetext", "ZeigeStrafe", new Thickness(0)));
        warnungen.Children.Add(BaueWarnung("Strafesummetext", "HatStrafe", new Thickness(12, 0, 0, 0)));
        details.Children.Add(warnungen);

        // The confirm button takes its command from the enclosing view's DataContext through
        // ViewModelBefehl.
        var loeschKnoepfe = BaueKnopfleiste();
        var loeschen = new Button { Theme = Thema("PsGefahrButton") };
        SetzeInhalt(loeschen, "Ja, löschen");
        loeschen.Bind(Button.CommandProperty, ViewModelBefehl("LoeschenCommand"));
        // A Binding with no path yields the DataContext itself, so the command receives the job
        // item as its parameter.
        loeschen.Bind(Button.CommandParameterProperty, new Binding());
        loeschKnoepfe.Children.Add(loeschen);
        loeschKnoepfe.Children.Add(BaueAbbruchKnopf("Behalten", "BehalteAuftragCommand"));
        // The delete question bar is only visible while Loeschfrage is true; "Behalten"
        // closes it without deleting.
        details.Children.Add(BaueAbfrageRahmen("PsBrushDangerZart", "PsBrushDangerRand", "Loeschfrage", loeschKnoepfe, "Loeschfragetext"));

        var verschiebeKnoepfe = BaueKnopfleiste();
        var auswahl = new ComboBox
        {
            Theme = Thema("PsComboBox"),
            Width = 110,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The entries come from the item's Aufschubwahl. The fixed width of 110 keeps the bar's
        // layout stable whatever the entry lengths are.
        auswahl.Bind(ItemsControl.ItemsSourceProperty, Bindung("Aufschubwahl"));
        // Two-way on the index, so the picked entry of Aufschubwahl is written back as a
        // position, not as the option value.
        auswahl.Bind(ComboBox.SelectedIndexProperty, new Binding("AufschubIndex") { Mode = BindingMode.TwoWay });
        verschiebeKnoepfe.Children.Add(auswahl);
        var verschieben = new Button
        {
            Theme = Thema("PsPrimaryButton"),
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(14, 8, 14, 8)
        };
        SetzeInhalt(verschieben, "Verschieben");
        // Like the delete confirmation, postponing runs on the view model and gets the job item as
        // parameter, set on the next line.
        verschieben.Bind(Button.CommandProperty, ViewModelBefehl("AufschiebenCommand"));
        verschieben.Bind(Button.CommandParameterProperty, new Binding());
        verschiebeKnoepfe.Children.Add(verschieben);
        verschiebeKnoepfe.Children.Add(BaueAbbruchKnopf("Abbrechen", "BehalteTerminCommand"));
        // The date picker bar appears only while Aufschubfrage is true.
        details.Children.Add(BaueAbfrageRahmen("PsBrushInputBg", "PsBrushBorder", "Aufschubfrage", verschiebeKnoepfe, "Aufschubfragetext"));

        return details;
    }

    /// <summary>
    /// Wraps one bound text in an Abzeichen-themed border. The right and bottom margins keep the
    /// gaps between chips when the WrapPanel breaks them onto new lines.
    /// </summary>
    private Border BaueAbzeichen(string pfad)
    {
        var text = new TextBlock { Theme = Thema("Messname") };
        text.Bind(TextBlock.TextProperty, Bindung(pfad));

        return new Border
        {
            Theme = Thema("Abzeichen"),
            Margin = new Thickness(0, 0, 8, 4),
            Child = text
        };
    }

    /// <summary>
    /// The first argument is a resource key for the text theme, the second the binding path on the
    /// item.
    /// </summary>
    private TextBlock BaueMerkmal(string thema, string pfad)
    {
        var text = new TextBlock
        {
            Theme = Thema(thema),
            Margin = new Thickness(0, 0, 12, 4),
            VerticalAlignment = VerticalAlignment.Center
        };
        text.Bind(TextBlock.TextProperty, Bindung(pfad));
        return text;
    }

    /// <summary>
    /// The label key goes through SetzeInhalt, not onto the button directly. Because the button
    /// docks right, the order of the calls decides its place. Its foreground brush is resolved
    /// once, at build time.
    /// </summary>
    private Button BaueKopfzeilenKnopf(string schluessel, string pinsel, string sichtbarPfad, string befehlPfad)
    {
        var knopf = new Button
        {
            Theme = Thema("PsQuietButton"),
            VerticalAlignment = VerticalAlignment.Center,
            Padding = new Thickness(12, 6, 12, 6)
        };
        DockPanel.SetDock(knopf, Dock.Right);
        SetzeInhalt(knopf, schluessel);
        knopf.Foreground = Pinsel(pinsel);
        knopf.Bind(IsVisibleProperty, Bindung(sichtbarPfad));
        knopf.Bind(Button.CommandProperty, Bindung(befehlPfad));
        return knopf;
    }

    /// <summary>
    /// The warning text and its visibility bind to separate item paths, so a text can be present
    /// but still hidden.
    /// </summary>
    private TextBlock BaueWarnung(string textPfad, string sichtbarPfad, Thickness abstand)
    {
        var text = new TextBlock
        {
            Theme = Thema("Messname"),
            Margin = abstand,
            Foreground = Pinsel("PsBrushDanger")
        };
        text.Bind(TextBlock.TextProperty, Bindung(textPfad));
        text.Bind(IsVisibleProperty, Bindung(sichtbarPfad));
        return text;
    }

    /// <summary>
    /// Static because it needs no resources. Docking the bar right puts the buttons at the right
    /// end of a question bar, with the question text filling the rest.
    /// </summary>
    private static StackPanel BaueKnopfleiste()
    {
        var leiste = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(16, 0, 0, 0)
        };
        DockPanel.SetDock(leiste, Dock.Right);
        return leiste;
    }

    /// <summary>
    /// Binds to a command on the item, not on the view model, so cancelling stays with the job.
    /// </summary>
    private Button BaueAbbruchKnopf(string schluessel, string befehlPfad)
    {
        var knopf = new Button
        {
            Theme = Thema("PsQuietButton"),
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(12, 8, 12, 8)
        };
        SetzeInhalt(knopf, schluessel);
        knopf.Bind(Button.CommandProperty, Bindung(befehlPfad));
        return knopf;
    }

    /// <summary>
    /// The buttons are added before the text because the DockPanel's last child fills the space
    /// left after docking. Swapped, the text would dock left by default and the buttons would fill.
    /// </summary>
    private Border BaueAbfrageRahmen(string hintergrund, string rand, string sichtbarPfad, StackPanel knoepfe, string textPfad)
    {
        var rahmen = new Border
        {
            Margin = new Thickness(0, 8, 0, 10),
            Padding = new Thickness(12, 10, 12, 10),
            CornerRadius = new CornerRadius(10),
            Background = Pinsel(hintergrund),
            BorderThickness = new Thickness(1),
            BorderBrush = Pinsel(rand)
        };
        // The whole bar, question text and buttons, is shown or hidden by one boolean path on the
        // item.
        rahmen.Bind(IsVisibleProperty, Bindung(sichtbarPfad));

        var text = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap
        };
        text.Bind(TextBlock.TextProperty, Bindung(textPfad));

        var anordnung = new DockPanel();
        anordnung.Children.Add(knoepfe);
        anordnung.Children.Add(text);
        rahmen.Child = anordnung;
        return rahmen;
    }

    /// <summary>
    /// The header and the plan status text share these classes, so styles for "geplant" and
    /// "ueberfaellig" colour both in step with the job's Stand.
    /// </summary>
    private static void BindePlanstandKlassen(StyledElement ziel)
    {
        ziel.BindClass("geplant", PlanstandVergleich(Planstand.Geplant), null);
        ziel.BindClass("ueberfaellig", PlanstandVergleich(Planstand.Ueberfaellig), null);
    }

    /// <summary>
    /// ObjectConverters.Equal yields true only when Stand equals the given value. A job whose Stand
    /// is Geplant carries the geplant class and loses it when Stand changes.
    /// </summary>
    private static Binding PlanstandVergleich(Planstand stand) => new("Stand")
    {
        Converter = ObjectConverters.Equal,
        ConverterParameter = stand
    };

    private static Binding Bindung(string pfad) => new(pfad);

    /// <summary>
    /// Searches upward from the card for the nearest UserControl and reads the named command from
    /// that control's DataContext rather than from the job item.
    /// </summary>
    private static Binding ViewModelBefehl(string name) => new($"DataContext.{name}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    private static void SetzeInhalt(ContentControl ziel, string schluessel)
    {
        // The key is resolved by TextExtension. A binding result is bound, so the content can
        // follow later changes; any other value is set once.
        object? wert = new TextExtension(schluessel).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(ContentControl.ContentProperty, bindung);
        else
            ziel.Content = wert;
    }

    /// <summary>
    /// FindResource searches from this view, not from the card, through its ancestors and the
    /// application resources. A missing key or a resource of another type gives null, which leaves
    /// Theme unset.
    /// </summary>
    private ControlTheme? Thema(string schluessel) => this.FindResource(schluessel) as ControlTheme;

    /// <summary>
    /// As with Thema, a missing key or a resource that is not a brush gives null, and the property
    /// is then set to null.
    /// </summary>
    private IBrush? Pinsel(string schluessel) => this.FindResource(schluessel) as IBrush;
}
