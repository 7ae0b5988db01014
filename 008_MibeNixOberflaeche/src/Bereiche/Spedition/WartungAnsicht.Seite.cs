using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Der Aufbau des Reiters Wartung aus seinen Bausteinen: Werkstatt (Aufträge nach Status, der gewählte
/// Auftrag, Werkstattplätze) und Lager, beide vom <see cref="MibeNix.Spedition.WartungViewModel"/>.
/// </summary>
public partial class WartungAnsicht
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Resources["WaWahl"] = Resources["HintergrundItemStil"];
        Resources["WaChipwahl"] = BuildChipItemTheme();
        Resources["WaKartenknopf"] = BuildCardButtonTheme();
        Resources["WaTeilebild"] = XamlVorlagen.ErstelleTeilebild();
        Resources["WaFuellbreite"] = XamlVorlagen.ErstelleFuellbreite();
        Content = BaueSeite();
    }

    private Control BaueSeite()
    {
        // Rechts bleibt Platz für die Bildlaufleiste, die über dem Inhalt liegt: sonst deckt sie die Karte rechts und die Knöpfe am Rand.
        var seite = new StackPanel { Spacing = 12, Margin = new Thickness(0, 0, 16, 0) };

        var reiter = new WrapPanel();
        reiter.Children.Add(Reiter("Werkstatt", "IstWerkstatt", XamlVorlagen.ErstelleWerkzeugSymbol()));
        reiter.Children.Add(Reiter("Lager", "IstLager", XamlVorlagen.ErstelleTabellenSymbol()));
        var spiele = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        spiele.Bind(IsVisibleProperty, new Binding("ZeigeSpielwahl"));
        spiele.Children.Add(Wahl("ETS 2", "IstEts2"));
        spiele.Children.Add(Wahl("ATS", "IstAts"));
        reiter.Children.Add(spiele);
        seite.Children.Add(reiter);

        seite.Children.Add(Zeile("Fehler", "PsError", sichtbar: new Binding("Fehler") { Converter = StringConverters.IsNotNullOrEmpty }));

        var werkstatt = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,360") };
        werkstatt.Bind(IsVisibleProperty, new Binding("IstWerkstatt"));
        werkstatt.Children.Add(BaueAuftragsliste());
        var rechts = BaueAuftragsdetail();
        Grid.SetColumn(rechts, 2);
        werkstatt.Children.Add(rechts);
        seite.Children.Add(werkstatt);

        seite.Children.Add(BaueLager());
        return new ScrollViewer { Content = seite };
    }

    private Control BaueAuftragsliste()
    {
        var liste = new StackPanel();
        liste.Children.Add(Zeile("Zaehlertext", "PsMessname"));
        var filter = new WrapPanel { Margin = new Thickness(0, 8, 0, 4) };
        filter.Children.Add(Wahl("Alle", "FilterAlle"));
        filter.Children.Add(Wahl("Wartet", "FilterWartet"));
        filter.Children.Add(Wahl("In Arbeit", "FilterInArbeit"));
        filter.Children.Add(Wahl("Abholbereit", "FilterFertig"));
        liste.Children.Add(filter);
        liste.Children.Add(Hinweis("Keine Werkstattaufträge.", "KeineAuftraege"));
        liste.Children.Add(Hinweis("Kein Auftrag in diesem Status.", "FilterLeer"));

        var zeilenvorlage = BuildOrderLineTemplate();
        var abschnitt = BuildSectionLabelTheme();
        foreach (var (titel, quelle, sichtbar) in new[] { ("Wartendetitel", "Wartende", "ZeigeWartende"), ("Laufendetitel", "Laufende", "ZeigeLaufende"), ("Erledigtetitel", "Erledigte", "ZeigeErledigte") })
        {
            var gruppe = new StackPanel();
            gruppe.Bind(IsVisibleProperty, new Binding(sichtbar));
            var kopf = new TextBlock { Theme = abschnitt };
            kopf.Bind(TextBlock.TextProperty, new Binding(titel));
            gruppe.Children.Add(kopf);
            var zeilen = new ItemsControl { ItemTemplate = zeilenvorlage };
            zeilen.Bind(ItemsControl.ItemsSourceProperty, new Binding(quelle));
            gruppe.Children.Add(zeilen);
            liste.Children.Add(gruppe);
        }
        return liste;
    }

    private Control BaueAuftragsdetail()
    {
        var spalte = new StackPanel { Spacing = 12 };

        var auftrag = new StackPanel { Spacing = 4 };
        auftrag.Children.Add(Zeile("Gewaehlt.Fahrzeug", "PsHeading"));
        foreach (var pfad in new[] { "Gewaehlt.Kennzeichen", "Gewaehlt.Niederlassung", "Gewaehlt.Werkstatttext", "Gewaehlt.Postentext", "Gewaehlt.Stundentext", "Gewaehlt.Kostentext", "Gewaehlt.Mechanikertext", "Gewaehlt.Erteilttext" })
        {
            auftrag.Children.Add(Zeile(pfad, "PsMessname"));
        }
        auftrag.Children.Add(Zeile("Uebernehmenhinweis", "PsBody", new Binding("ZeigeUebernehmenhinweis")));
        var knoepfe = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        knoepfe.Bind(IsVisibleProperty, new Binding("KeineFrage"));
        knoepfe.Children.Add(Knopf("Übernehmen", "PsPrimaryButton", "UebernimmAuftragCommand", "ZeigeUebernehmen", "KannUebernehmen"));
        knoepfe.Children.Add(Knopf("Auf den Hof", "PsPrimaryButton", "HoleAufDenHofCommand", "ZeigeAufDenHof", "KannAufDenHof"));
        knoepfe.Children.Add(Knopf("Abbrechen", "PsQuietButton", "FrageAbbruchCommand", "ZeigeAbbrechen", "KannAbbrechen"));
        auftrag.Children.Add(knoepfe);
        var frage = new WrapPanel();
        frage.Bind(IsVisibleProperty, new Binding("FrageAbbrechen"));
        frage.Children.Add(new TextBlock { Text = Uebersetzung.Text("Auftrag wirklich abbrechen?"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
        frage.Children.Add(Knopf("Ja, abbrechen", "PsGefahrButton", "BrichAbCommand", null, null));
        frage.Children.Add(Knopf("Lassen", "PsQuietButton", "LassenCommand", null, null));
        auftrag.Children.Add(frage);
        spalte.Children.Add(Karte(auftrag, "ZeigeAuftrag"));

        var plaetze = new StackPanel { Spacing = 6 };
        plaetze.Children.Add(new TextBlock { Theme = BuildSectionLabelTheme(), Text = Uebersetzung.Text("Werkstattplätze") });
        var orte = new ItemsControl();
        orte.Bind(ItemsControl.ItemsSourceProperty, new Binding("Plaetze"));
        orte.ItemTemplate = new FuncDataTemplate<MibeNix.Spedition.Werkstattplatzzeile>((_, _) =>
        {
            var ort = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
            ort.Children.Add(Zeile("Stadt", "PsBody", konverter: Anzeige.Stadt));
            ort.Children.Add(Zeile("Belegttext", "PsMessname"));
            return ort;
        });
        plaetze.Children.Add(orte);
        var ziel = new ListBox { Theme = BuildChipListTheme() };
        ziel.Bind(ItemsControl.ItemsSourceProperty, new Binding("WerkstattNiederlassungen"));
        ziel.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("WerkstattZiel") { Mode = BindingMode.TwoWay });
        ziel.ItemTemplate = new FuncDataTemplate<object>((_, _) => Zeile("Anzeige", "PsBody"));
        plaetze.Children.Add(ziel);
        plaetze.Children.Add(Zeile("Werkstattplatztext", "PsMessname"));
        var ausbau = Knopf(null, "PsQuietButton", "BaueWerkstattplatzCommand", "DarfWerkstattAusbauen", "WerkstattAusbaubar");
        ausbau.Bind(ContentControl.ContentProperty, new Binding("Werkstattausbautext"));
        plaetze.Children.Add(ausbau);
        spalte.Children.Add(Karte(plaetze, null));
        return spalte;
    }

    private Control BaueLager()
    {
        var lager = new StackPanel { Spacing = 8 };
        lager.Bind(DataContextProperty, new Binding("Lager"));
        lager.Bind(IsVisibleProperty, new Binding("DataContext.IstLager")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(WartungAnsicht) }
        });
        var ziel = new ComboBox { MinWidth = 240 };
        SetzeRessource(ziel, StyledElement.ThemeProperty, "PsComboBox");
        ziel.Bind(ItemsControl.ItemsSourceProperty, new Binding("Niederlassungen"));
        ziel.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("Ziel") { Mode = BindingMode.TwoWay });
        ziel.ItemTemplate = new FuncDataTemplate<object>((_, _) => Zeile("Anzeige", "PsBody"));
        lager.Children.Add(ziel);
        lager.Children.Add(Zeile("Guthabentext", "PsMessname"));
        lager.Children.Add(Zeile("Kartentext", "PsMessname"));
        lager.Children.Add(Zeile("Fehler", "PsError", new Binding("Fehler") { Converter = StringConverters.IsNotNullOrEmpty }));

        // Ein Klick auf ein Teil wählt es für die Bestellung daneben.
        var teile = new ListBox { Background = Brushes.Transparent };
        teile.Bind(ItemsControl.ItemsSourceProperty, new Binding("Teile"));
        teile.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehltesTeil") { Mode = BindingMode.TwoWay });
        var kontext = new XamlIlContext.Context<WartungAnsicht>(null) { RootObject = this };
        kontext.PushParent(this);
        teile.ItemTemplate = new FuncDataTemplate<MibeNix.Spedition.Teilewahl>((_, _) => (Control)XamlClosure_59.Build_42(kontext));
        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,16,360") };
        raster.Children.Add(Karte(teile, "ZeigeLager"));
        var bestellung = BaueBestellung();
        Grid.SetColumn(bestellung, 2);
        raster.Children.Add(bestellung);
        lager.Children.Add(raster);

        lager.Children.Add(new TextBlock { Theme = BuildSectionLabelTheme(), Text = Uebersetzung.Text("Bestellungen") });
        lager.Children.Add(Hinweis("Keine Bestellungen.", "KeineBestellungen"));
        var bestellungen = new ItemsControl();
        bestellungen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Bestellungen"));
        bestellungen.ItemTemplate = new FuncDataTemplate<object>((_, _) =>
        {
            // Eine offene Bestellung bricht ihr Knopf ab: der Befehl gehört dem Lager, die Zeile geht als Parameter mit.
            var zeile = new DockPanel();
            var abbrechen = new Button { Content = Uebersetzung.Text("Abbrechen"), Margin = new Thickness(8, 0, 0, 6), VerticalAlignment = VerticalAlignment.Center };
            SetzeRessource(abbrechen, StyledElement.ThemeProperty, "PsQuietButton");
            abbrechen.Bind(IsVisibleProperty, new Binding("ZeigeAbbrechen"));
            abbrechen.Bind(Button.CommandProperty, new Binding("DataContext.BrichAbCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            abbrechen.Bind(Button.CommandParameterProperty, new Binding());
            DockPanel.SetDock(abbrechen, Dock.Right);
            zeile.Children.Add(abbrechen);
            zeile.Children.Add(Eintrag("Mengentext", "Niederlassung", "Kostentext"));
            return zeile;
        });
        lager.Children.Add(bestellungen);
        return lager;
    }

    /// <summary>Die Bestellung des gewählten Teils: Menge, liefern lassen oder selbst holen, mit Preis und Hinweis.</summary>
    private Control BaueBestellung()
    {
        var form = new StackPanel { Spacing = 6 };
        form.Children.Add(Zeile("GewaehltesTeil.Name", "PsHeading"));
        form.Children.Add(Zeile("GewaehltesTeil.Bestandstext", "PsMessname"));
        form.Children.Add(new TextBlock { Theme = BuildSectionLabelTheme(), Text = Uebersetzung.Text("Menge") });
        var menge = new NumericUpDown { Minimum = 1, Increment = 1, FormatString = "0", HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 140 };
        menge.Bind(NumericUpDown.MaximumProperty, new Binding("Hoechstmenge"));
        // Ein geleertes Feld hat keine Zahl (null), die int-Menge aber eine: dann gilt die kleinste Menge, statt dass die
        // Bindung mit einer InvalidCastException scheitert und die alte Menge bestellbar bleibt.
        menge.Bind(NumericUpDown.ValueProperty, new Binding("Menge")
        {
            Mode = BindingMode.TwoWay,
            Converter = new FuncValueConverter<int, decimal?>(wert => wert, feld => feld is { } zahl ? (int)zahl : 1),
        });
        // Leer verlassen zeigt das Feld wieder die Menge, die gilt.
        menge.LostFocus += (_, _) => { if (menge.Value is null) menge.SetCurrentValue(NumericUpDown.ValueProperty, menge.Minimum); };
        form.Children.Add(menge);
        form.Children.Add(Zeile("Ladungshinweis", "PsMessname"));
        form.Children.Add(Zeile("Hinweis", "PsBody"));
        var liefern = Knopf(null, "PsPrimaryButton", "LiefernCommand", null, "KannLiefern");
        liefern.Bind(ContentControl.ContentProperty, new Binding("Lieferpreis"));
        form.Children.Add(liefern);

        form.Children.Add(new TextBlock { Theme = BuildSectionLabelTheme(), Text = Uebersetzung.Text("Selbst holen") });
        form.Children.Add(Auswahl("Laender", "GewaehltesLand", null));
        form.Children.Add(Auswahl("Abholstaedte", "Abholstadt", "Stadt"));
        form.Children.Add(Auswahl("Abholfirmen", "Abholfirma", "Name"));
        form.Children.Add(Zeile("Abholtext", "PsMessname"));
        var holen = Knopf(null, "PsQuietButton", "HolenCommand", null, "KannHolen");
        holen.Bind(ContentControl.ContentProperty, new Binding("Holpreis"));
        form.Children.Add(holen);

        // Umlagern aus einer anderen Niederlassung: per KI liefern lassen oder selbst fahren.
        var umlagern = new StackPanel { Spacing = 6 };
        umlagern.Bind(IsVisibleProperty, new Binding("HatQuellen"));
        umlagern.Children.Add(new TextBlock { Theme = BuildSectionLabelTheme(), Text = Uebersetzung.Text("Umlagern") });
        umlagern.Children.Add(Auswahl("Quellen", "Quelle", "Anzeige"));
        umlagern.Children.Add(Zeile("Umlagerhinweis", "PsBody"));
        var umlagernLiefern = Knopf(null, "PsQuietButton", "UmlagernLiefernCommand", null, "KannUmlagernLiefern");
        umlagernLiefern.Bind(ContentControl.ContentProperty, new Binding("Umlagerpreis"));
        umlagern.Children.Add(umlagernLiefern);
        umlagern.Children.Add(Knopf("Selbst fahren", "PsQuietButton", "UmlagernFahrenCommand", "KannSelbstFahren", "KannUmlagernFahren"));
        form.Children.Add(umlagern);
        return Karte(form, "ZeigeLager");
    }

    private ComboBox Auswahl(string liste, string gewaehlt, string? anzeige)
    {
        var wahl = new ComboBox { MinWidth = 240 };
        SetzeRessource(wahl, StyledElement.ThemeProperty, "PsComboBox");
        wahl.Bind(ItemsControl.ItemsSourceProperty, new Binding(liste));
        wahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(gewaehlt) { Mode = BindingMode.TwoWay });
        if (anzeige is not null)
        {
            wahl.ItemTemplate = new FuncDataTemplate<object>((_, _) => Zeile(anzeige, "PsBody", konverter: anzeige == "Stadt" ? Anzeige.Stadt : null));
        }
        return wahl;
    }

    private Control Eintrag(string titel, string mitte, string rechts)
    {
        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 6) };
        var texte = new StackPanel();
        texte.Children.Add(Zeile(titel, "PsBody"));
        texte.Children.Add(Zeile(mitte, "PsMessname"));
        raster.Children.Add(texte);
        var wert = Zeile(rechts, "PsMessname");
        Grid.SetColumn(wert, 1);
        raster.Children.Add(wert);
        return raster;
    }

    private TextBlock Zeile(string pfad, string thema, BindingBase? sichtbar = null, IValueConverter? konverter = null)
    {
        var text = new TextBlock { TextWrapping = TextWrapping.Wrap };
        SetzeRessource(text, StyledElement.ThemeProperty, thema);
        text.Bind(TextBlock.TextProperty, new Binding(pfad) { Converter = konverter });
        if (sichtbar is not null)
        {
            text.Bind(IsVisibleProperty, sichtbar);
        }
        return text;
    }

    private TextBlock Hinweis(string text, string sichtbar)
    {
        var hinweis = new TextBlock { Text = Uebersetzung.Text(text), Margin = new Thickness(0, 6, 0, 0) };
        SetzeRessource(hinweis, StyledElement.ThemeProperty, "PsMessname");
        hinweis.Bind(IsVisibleProperty, new Binding(sichtbar));
        return hinweis;
    }

    private Button Knopf(string? text, string thema, string befehl, string? sichtbar, string? moeglich)
    {
        var knopf = new Button { Content = text is null ? null : Uebersetzung.Text(text), Margin = new Thickness(0, 0, 8, 6) };
        SetzeRessource(knopf, StyledElement.ThemeProperty, thema);
        knopf.Bind(Button.CommandProperty, new Binding(befehl));
        if (sichtbar is not null)
        {
            knopf.Bind(IsVisibleProperty, new Binding(sichtbar));
        }
        if (moeglich is not null)
        {
            knopf.Bind(IsEnabledProperty, new Binding(moeglich));
        }
        return knopf;
    }

    private Border Karte(Control inhalt, string? sichtbar)
    {
        var karte = new Border { Theme = XamlVorlagen.ErstelleKartenThema(), Child = inhalt };
        if (sichtbar is not null)
        {
            karte.Bind(IsVisibleProperty, new Binding(sichtbar));
        }
        return karte;
    }

    private RadioButton Reiter(string text, string pfad, Geometry symbol)
    {
        var reiter = new RadioButton { Theme = XamlVorlagen.ErstelleReiterThema() };
        var inhalt = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        inhalt.Children.Add(new Avalonia.Controls.Shapes.Path { Data = symbol, Theme = XamlVorlagen.ErstelleSymbolThema() });
        inhalt.Children.Add(new TextBlock { Text = Uebersetzung.Text(text), VerticalAlignment = VerticalAlignment.Center });
        reiter.Content = inhalt;
        reiter.Bind(ToggleButton.IsCheckedProperty, new Binding(pfad) { Mode = BindingMode.TwoWay });
        return reiter;
    }

    private RadioButton Wahl(string text, string pfad)
    {
        var wahl = new RadioButton { Content = Uebersetzung.Text(text), Theme = Resources["WartungTab"] as ControlTheme };
        wahl.Bind(ToggleButton.IsCheckedProperty, new Binding(pfad) { Mode = BindingMode.TwoWay });
        return wahl;
    }

    private partial class XamlClosure_59
    {
        private static XamlIlContext.Context<WartungAnsicht> CreateContext(IServiceProvider dienste) => new(dienste);
    }
}
