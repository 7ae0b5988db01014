/*
 * Builds the phone workshop view in code rather than markup. InitializeComponent registers
 * deferred resources and style rules, then stacks four blocks in a vertically scrolling container:
 * the area tabs, the game tabs, the workshop area and the store area. Every visible value comes
 * from a binding to a property name on the DataContext. The store area rebinds its own DataContext
 * to Lager, so its bindings resolve against that object. Themes and brushes are looked up first in
 * this control's resources and then in the application's.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Handy-Werkstatt: Aufträge sehen, Werkstattplätze kaufen.</summary>
public partial class HandyWerkstattAnsicht : UserControl
{
    /// <summary>
    /// The deferred resources are registered before any content is built, because the builders
    /// below look up keys such as Klein, Handykarte, Kartenzeile and Untereinander right away
    /// through Thema and Ressource. Each factory runs only when its key is first looked up.
    /// </summary>
    private void InitializeComponent()
    {
        var ressourcen = (ResourceDictionary)Resources;
        ressourcen.AddDeferred("HwTeilebild", _ => ErstelleTeilebild());
        ressourcen.AddDeferred("Handykarte", _ => ErstelleHandykarte());
        ressourcen.AddDeferred("Klein", _ => ErstelleKlein());
        ressourcen.AddDeferred("Feldname", _ => ErstelleFeldname());
        ressourcen.AddDeferred("Kartenzeile", _ => ErstelleKartenzeile());
        ressourcen.AddDeferred("Untereinander", _ => ErstelleUntereinander());

        Styles.Add(Mindesthoehe<Button>());
        Styles.Add(Mindesthoehe<ComboBox>());
        Styles.Add(Mindesthoehe<TextBox>());
        Styles.Add(Mindesthoehe<RadioButton>());
        Styles.Add(Mindesthoehe<Slider>());
        Styles.Add(Statusfarbe("Offen", "PsBrushPause"));
        Styles.Add(Statusfarbe("InArbeit", "PsBrushAccent"));

        var inhalt = new StackPanel { Margin = new Thickness(0, 4, 0, 16) };
        inhalt.Children.Add(Bereichswahl());
        inhalt.Children.Add(Spielwahl());
        inhalt.Children.Add(Werkstattbereich());
        inhalt.Children.Add(Lagerbereich());

        Content = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = inhalt
        };
    }

    private Control Bereichswahl()
    {
        // Each button has its own group name, so checking one does not uncheck the other through
        // grouping. Their checked states follow IstWerkstatt and IstLager through the two-way
        // bindings.
        var werkstatt = new RadioButton { Theme = Thema("PsSegment"), GroupName = "HandyWerkstattWerkstatt" };
        SetzeText(werkstatt, ContentControl.ContentProperty, "Werkstatt");
        werkstatt.Bind(ToggleButton.IsCheckedProperty, new Binding("IstWerkstatt") { Mode = BindingMode.TwoWay });

        var lager = new RadioButton { Theme = Thema("PsSegment"), GroupName = "HandyWerkstattLager" };
        SetzeText(lager, ContentControl.ContentProperty, "Lager");
        // The store tab is shown only while Lager.DarfSehen is true.
        lager.Bind(Visual.IsVisibleProperty, new Binding("Lager.DarfSehen"));
        lager.Bind(ToggleButton.IsCheckedProperty, new Binding("IstLager") { Mode = BindingMode.TwoWay });

        // The workshop and store tabs get a smaller bottom margin (4) than the game tabs below
        // them (8).
        return Reiterleiste(new Thickness(0, 0, 0, 4), werkstatt, lager);
    }

    private Control Spielwahl()
    {
        // The game labels are fixed strings set as Content directly, while the area labels go
        // through SetzeText.
        var ets2 = new RadioButton { Theme = Thema("PsSegment"), GroupName = "HandyWerkstattEts2", Content = "ETS2" };
        ets2.Bind(ToggleButton.IsCheckedProperty, new Binding("IstEts2") { Mode = BindingMode.TwoWay });

        var ats = new RadioButton { Theme = Thema("PsSegment"), GroupName = "HandyWerkstattAts", Content = "ATS" };
        ats.Bind(ToggleButton.IsCheckedProperty, new Binding("IstAts") { Mode = BindingMode.TwoWay });

        return Reiterleiste(new Thickness(0, 0, 0, 8), ets2, ats);
    }

    private Control Werkstattbereich()
    {
        var kopf = new StackPanel();
        kopf.Children.Add(Textzeile("PsLabel", new Thickness(0, 0, 0, 6), "Niederlassung"));
        // The picker is shown only while a branch exists. The hint added just after it binds to
        // the same property un-negated, so only one of the two is visible at a time.
        kopf.Children.Add(Niederlassungsauswahl("WerkstattNiederlassungen", "WerkstattZiel", new Binding("!KeineWerkstattNiederlassung"),
            new FuncDataTemplate<Niederlassungszeile>((_, _) => ErstelleNiederlassungsvorlage())));

        var ohneNiederlassung = Textzeile("Klein", null,
            "In diesem Spiel steht noch keine Niederlassung. Kauf zuerst eine, dort steht die Werkstatt.");
        ohneNiederlassung.Bind(Visual.IsVisibleProperty, new Binding("KeineWerkstattNiederlassung"));
        kopf.Children.Add(ohneNiederlassung);

        // The name takes the remaining width, and the count from Werkstattplatztext sits in the
        // Auto column at the right.
        var plaetze = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 10, 0, 0) };
        plaetze.Bind(Visual.IsVisibleProperty, new Binding("!KeineWerkstattNiederlassung"));
        var plaetzeName = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        SetzeText(plaetzeName, TextBlock.TextProperty, "Werkstattplätze");
        var plaetzeWert = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Ressource("PsBrushAccent") as IBrush
        };
        Grid.SetColumn(plaetzeWert, 1);
        plaetzeWert.Bind(TextBlock.TextProperty, new Binding("Werkstattplatztext"));
        plaetze.Children.Add(plaetzeName);
        plaetze.Children.Add(plaetzeWert);
        kopf.Children.Add(plaetze);

        var kaufen = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
        // The whole buy block, including its explanatory line, disappears when WerkstattAusbaubar is
        // false.
        kaufen.Bind(Visual.IsVisibleProperty, new Binding("WerkstattAusbaubar"));
        // The button's caption is a wrapping, centred TextBlock rather than a plain string, so a
        // long Werkstattausbautext breaks into lines inside the stretched button.
        var kaufText = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
        kaufText.Bind(TextBlock.TextProperty, new Binding("Werkstattausbautext"));
        var kaufKnopf = new Button
        {
            Theme = Thema("PsQuietButton"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Padding = new Thickness(12, 10, 12, 10),
            Content = kaufText
        };
        // The buy button is disabled while Laedt is true. Its action comes entirely from
        // BaueWerkstattplatzCommand.
        kaufKnopf.Bind(InputElement.IsEnabledProperty, new Binding("!Laedt"));
        kaufKnopf.Bind(Button.CommandProperty, new Binding("BaueWerkstattplatzCommand"));
        kaufen.Children.Add(kaufKnopf);
        kaufen.Children.Add(Textzeile("Klein", new Thickness(4, 6, 0, 0), "Ein Werkstattplatz mehr, bezahlt aus der Speditionskasse."));
        kopf.Children.Add(kaufen);

        // The title takes the remaining width and the count from Zaehlertext sits
        // at the right edge.
        var auftragskopf = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(4, 6, 4, 8) };
        var auftragsTitel = Textzeile("PsLabel", new Thickness(0), "Werkstattaufträge");
        auftragsTitel.VerticalAlignment = VerticalAlignment.Center;
        var auftragsZahl = Textzeile("Klein", null);
        Grid.SetColumn(auftragsZahl, 1);
        auftragsZahl.VerticalAlignment = VerticalAlignment.Center;
        auftragsZahl.Bind(TextBlock.TextProperty, new Binding("Zaehlertext"));
        auftragskopf.Children.Add(auftragsTitel);
        auftragskopf.Children.Add(auftragsZahl);

        // The empty-state card is shown while KeineAuftraege is true. The tap hint below binds to
        // the negation, so the two never show together.
        var keinAuftrag = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        SetzeText(keinAuftrag, TextBlock.TextProperty, "Kein Werkstattauftrag");
        var keinAuftragInhalt = new StackPanel();
        keinAuftragInhalt.Children.Add(keinAuftrag);
        var keinAuftragKarte = Karte(keinAuftragInhalt);
        keinAuftragKarte.Bind(Visual.IsVisibleProperty, new Binding("KeineAuftraege"));

        var auftragsHinweis = Textzeile("Klein", new Thickness(4, 0, 0, 8),
            "Tippe einen Auftrag an, dann siehst du die Posten und kannst ihn bearbeiten.");
        auftragsHinweis.Bind(Visual.IsVisibleProperty, new Binding("!KeineAuftraege"));

        var bereich = new StackPanel();
        // The whole workshop area, with its loading line and error line, is visible only while
        // IstWerkstatt is true.
        bereich.Bind(Visual.IsVisibleProperty, new Binding("IstWerkstatt"));
        // Ladehinweis and Fehleranzeige bind Laedt and Fehler against the data context in effect
        // where they are inserted. Here that is the view's own context; in Lagerbereich it is
        // Lager.
        bereich.Children.Add(Ladehinweis());
        bereich.Children.Add(Fehleranzeige());
        bereich.Children.Add(Karte(kopf));
        bereich.Children.Add(auftragskopf);
        bereich.Children.Add(keinAuftragKarte);
        bereich.Children.Add(auftragsHinweis);
        // The selection is bound two-way to Gewaehlt, so the view model sees each tap on
        // an order card.
        bereich.Children.Add(Kartenliste("Auftraege", "Gewaehlt",
            new FuncDataTemplate<Werkstattauftragszeile>((_, _) => ErstelleAuftragsvorlage())));
        return bereich;
    }

    private Control Lagerbereich()
    {
        var kopf = new StackPanel();
        kopf.Children.Add(Textzeile("PsLabel", new Thickness(0, 0, 0, 6), "Niederlassung"));
        // Here KeineNiederlassung is read from Lager, because this picker sits inside the Lager
        // data context.
        kopf.Children.Add(Niederlassungsauswahl("Niederlassungen", "Ziel", new Binding("!KeineNiederlassung"),
            new FuncDataTemplate<Niederlassungszeile>((_, _) => ErstelleLagerNiederlassungsvorlage())));

        // The summary line binds Kartentext and is hidden together with the picker when there is
        // no branch.
        var zusammenfassung = Textzeile("Klein", new Thickness(0, 8, 0, 0));
        zusammenfassung.Bind(Visual.IsVisibleProperty, new Binding("!KeineNiederlassung"));
        zusammenfassung.Bind(TextBlock.TextProperty, new Binding("Kartentext"));
        kopf.Children.Add(zusammenfassung);

        var lagerHinweis = Textzeile("Klein", new Thickness(0, 2, 0, 0));
        lagerHinweis.Bind(TextBlock.TextProperty, new Binding("Guthabentext"));
        lagerHinweis.Bind(Visual.IsVisibleProperty, new Binding("ZeigeLager"));
        kopf.Children.Add(lagerHinweis);

        var ohneNiederlassung = Textzeile("Klein", new Thickness(0, 4, 0, 0),
            "In diesem Spiel steht noch keine Niederlassung. Kauf zuerst eine, dort hinein kommt das Lager.");
        ohneNiederlassung.Bind(Visual.IsVisibleProperty, new Binding("KeineNiederlassung"));
        kopf.Children.Add(ohneNiederlassung);

        // The text comes from Werkstattregeln.Hinweis and is set once at build time, not bound.
        var ohneLagerText = Textzeile("Klein", null, Werkstattregeln.Hinweis);
        var ohneLager = Karte(ohneLagerText);
        // This card is the counterpart of lagerHinweis and the parts hint, which show only when
        // ZeigeLager is true.
        ohneLager.Bind(Visual.IsVisibleProperty, new Binding("!ZeigeLager"));

        var keineBestellung = Karte(Textzeile("Klein", null, "Es läuft gerade keine Bestellung."));
        keineBestellung.Bind(Visual.IsVisibleProperty, new Binding("KeineBestellungen"));

        // Orders are shown in a plain ItemsControl, so unlike the card lists they can't be
        // selected.
        var bestellungen = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Bestellzeile>((_, _) => ErstelleBestellvorlage())
        };
        bestellungen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Bestellungen"));

        var teileHinweis = Textzeile("Klein", new Thickness(4, 0, 0, 8), "Tippe ein Teil an, dann kannst du es bestellen.");
        teileHinweis.Bind(Visual.IsVisibleProperty, new Binding("ZeigeLager"));

        var inhalt = new StackPanel();
        // From here on, every binding inside inhalt, including the loading and error lines,
        // resolves against the Lager object rather than the view's context.
        inhalt.Bind(DataContextProperty, new Binding("Lager"));
        inhalt.Children.Add(Ladehinweis());
        inhalt.Children.Add(Fehleranzeige());
        inhalt.Children.Add(Karte(kopf));
        inhalt.Children.Add(ohneLager);
        inhalt.Children.Add(Textzeile("PsLabel", new Thickness(4, 6, 0, 8), "Bestellungen"));
        inhalt.Children.Add(keineBestellung);
        inhalt.Children.Add(bestellungen);
        inhalt.Children.Add(Textzeile("PsLabel", new Thickness(4, 6, 0, 4), "Teile"));
        inhalt.Children.Add(teileHinweis);
        inhalt.Children.Add(Kartenliste("Teile", "GewaehltesTeil",
            new FuncDataTemplate<Teilewahl>((_, _) => ErstelleTeilevorlage())));

        // The outer panel keeps the view's own data context. That lets its IstLager visibility
        // binding resolve on the same object as the tab buttons, which would not work on inhalt
        // after the rebinding to Lager.
        var bereich = new Panel();
        bereich.Bind(Visual.IsVisibleProperty, new Binding("IstLager"));
        bereich.Children.Add(inhalt);
        return bereich;
    }

    private TextBlock Ladehinweis()
    {
        // The loading line is shown only while Laedt is true on the current data context.
        var hinweis = Textzeile("Klein", new Thickness(4, 0, 0, 8), "Wird geladen.");
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("Laedt"));
        return hinweis;
    }

    private TextBlock Fehleranzeige()
    {
        var fehler = Textzeile("PsError", new Thickness(4, 0, 0, 8));
        fehler.TextWrapping = TextWrapping.Wrap;
        // The error line is shown only while Fehler is neither null nor empty. The same property
        // also supplies its text.
        fehler.Bind(Visual.IsVisibleProperty, new Binding("Fehler") { Converter = StringConverters.IsNotNullOrEmpty });
        fehler.Bind(TextBlock.TextProperty, new Binding("Fehler"));
        return fehler;
    }

    /// <summary>
    /// The visibility binding is passed in whole, so each caller chooses the property and whether
    /// it is negated.
    /// </summary>
    private ComboBox Niederlassungsauswahl(string quelle, string auswahl, Binding sichtbar, IDataTemplate vorlage)
    {
        var feld = new ComboBox
        {
            Theme = Thema("PsComboBox"),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            MaxDropDownHeight = 320d,
            ItemTemplate = vorlage
        };
        feld.Bind(ItemsControl.ItemsSourceProperty, new Binding(quelle));
        // Two-way selection writes the chosen branch back to the named property and also shows a
        // branch the view model sets.
        feld.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(auswahl) { Mode = BindingMode.TwoWay });
        feld.Bind(Visual.IsVisibleProperty, sichtbar);
        return feld;
    }

    private ListBox Kartenliste(string quelle, string auswahl, IDataTemplate vorlage)
    {
        // The container theme, items panel and item template all come from resources or the
        // caller. The panel is looked up under Untereinander when the list is built.
        var liste = new ListBox
        {
            Theme = Thema("PsPlainList"),
            ItemContainerTheme = Thema("Kartenzeile"),
            ItemsPanel = (ITemplate<Panel?>)Ressource("Untereinander")!,
            ItemTemplate = vorlage
        };
        liste.Bind(ItemsControl.ItemsSourceProperty, new Binding(quelle));
        liste.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(auswahl) { Mode = BindingMode.TwoWay });
        // With both scroll bars disabled, the list does not scroll on its own. Inside the outer
        // vertical ScrollViewer it grows to the height of all its cards, and the page scrolls as a
        // whole.
        ScrollViewer.SetHorizontalScrollBarVisibility(liste, ScrollBarVisibility.Disabled);
        ScrollViewer.SetVerticalScrollBarVisibility(liste, ScrollBarVisibility.Disabled);
        return liste;
    }

    /// <summary>
    /// Wraps any control in a Border styled by the Handykarte theme. This gives the empty-state
    /// messages and headers the same card look as the list items.
    /// </summary>
    private Border Karte(Control kind) => new() { Theme = Thema("Handykarte"), Child = kind };

    /// <summary>
    /// The buttons sit side by side in a horizontal scroller with a hidden scroll bar. A row wider
    /// than the screen can then be swiped instead of wrapping.
    /// </summary>
    private static ScrollViewer Reiterleiste(Thickness abstand, params Control[] knoepfe)
    {
        var leiste = new StackPanel { Orientation = Orientation.Horizontal };
        leiste.Children.AddRange(knoepfe);
        return new ScrollViewer
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Margin = abstand,
            Content = leiste
        };
    }

    /// <summary>
    /// A null margin leaves the default margin in place. A null text leaves the text unset so the
    /// caller can bind it afterwards, as the error and counter lines do.
    /// </summary>
    private TextBlock Textzeile(string thema, Thickness? abstand, string? text = null)
    {
        var zeile = new TextBlock { Theme = Thema(thema) };
        if (abstand is { } wert)
            zeile.Margin = wert;
        if (text != null)
            SetzeText(zeile, TextBlock.TextProperty, text);
        return zeile;
    }

    /// <summary>
    /// Every control of type T inside this view gets a minimum height of 44, applied through a type
    /// selector rather than per instance.
    /// </summary>
    private static Style Mindesthoehe<T>() where T : Control =>
        new(x => x.OfType<T>()) { Setters = { new Setter(Layoutable.MinHeightProperty, 44d) } };

    /// <summary>
    /// A TextBlock carrying the class klasse gets the brush found under pinsel. The brush is looked
    /// up once, when the style is created, and the setter holds null if no resource is found.
    /// </summary>
    private Style Statusfarbe(string klasse, string pinsel) =>
        new(x => x.OfType<TextBlock>().Class(klasse)) { Setters = { new Setter(TextBlock.ForegroundProperty, Ressource(pinsel)) } };

    /// <summary>
    /// The TextExtension result can be either a binding or a plain value. A binding is attached
    /// with Bind so the text can update later; anything else is set once with SetValue.
    /// </summary>
    private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string text)
    {
        var wert = new TextExtension(text).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }

    /// <summary>
    /// Returns null when the key is missing or the resource found is not a ControlTheme, so the
    /// control keeps its default theme.
    /// </summary>
    private ControlTheme? Thema(string schluessel) => Ressource(schluessel) as ControlTheme;

    /// <summary>
    /// The lookup searches this control and its logical ancestors first and falls back to the
    /// application resources. It yields null when neither has the key or no Application is running.
    /// </summary>
    private object? Ressource(string schluessel) =>
        this.TryFindResource(schluessel, out var wert) ? wert : Application.Current?.FindResource(schluessel);
}
