using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Styling;
using MibeNix.Contracts.Dispo;
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>Die Bausteine der Dispo, die die Teile rufen, und das Einhängen der Vorlagen in die Ansicht.</summary>
public partial class DispoAnsicht
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        var kontext = new Baukontext(this);
        Resources["Messname"] = this.FindResource("PsMessname");
        Resources["KartZahl"] = this.FindResource("PsWert");
        Resources["KartNeben"] = this.FindResource("PsMessname");
        Resources["KartZelle"] = this.FindResource("PsBody");
        Resources["Abzeichen"] = this.FindResource("PsFirmenschild");
        Resources["Streckenlinie"] = XamlClosure_60.BaueStreckenlinie(kontext);
        Resources["Streckenfracht"] = XamlClosure_60.BaueStreckenfracht(kontext);
        Resources["Marktchip"] = KnopfThema();
        Resources["Wahlkarte"] = KnopfThema();
        Resources["Kachelknopf"] = ErstelleFeldKnopfThema();
        Resources["Zielknopf"] = ErstelleFeldKnopfThema();
        Resources["Karte"] = Vorlagen.Karte(this);
        Resources["Kopfzeile"] = ErstelleKartenThema();
        Resources["Zahl"] = this.FindResource("PsWert");
        Resources["Planstandtext"] = ErstelleStatusTextThema();
        Resources["Frachtkarte"] = MarktkartenVorlage();
        Planungsliste.ItemTemplate = ErzeugePlanungszeilenVorlage();
        Gruppenliste.ItemTemplate = new FuncDataTemplate<Marktgruppe>((_, _) => BaueFrachtGruppe());
        Trailerliste.ItemTemplate = new FuncDataTemplate<Trailerzeile>((_, _) => BaueTrailerzeile(kontext));
        Marktknopfliste.ItemsPanel = new FuncTemplate<Panel?>(BaueUmbruchPanel);
        Marktknopfliste.ItemTemplate = new FuncDataTemplate<Marktknopf>((_, _) => ErstelleMarktchip());
        Eigenladungswahl.ItemTemplate = ErstelleFrachtwahlVorlage();
        Rueckladungswahl.ItemTemplate = ErstelleRueckfrachtVorlage();
        foreach (var wahl in Wahlleiste.GetLogicalDescendants().OfType<ComboBox>())
        {
            // Die Wahlen der Seitenleiste hängen aneinander: die Zeile stellt die nächste auf den ersten Eintrag, ehe deren Liste
            // wechselt, und die Wahl verliert ihn dabei; steht sie danach leer, nimmt sie wie die Zeile den ersten ihrer neuen Liste.
            wahl.PropertyChanged += (_, e) => { if (e.Property == ItemsControl.ItemsSourceProperty && wahl.SelectedIndex < 0 && wahl.ItemCount > 0) wahl.SelectedIndex = 0; };
        }
        Vonwahl.ItemTemplate = new FuncDataTemplate<string>((_, _) => BaueStadtText());
        Nachwahl.ItemTemplate = new FuncDataTemplate<string>((_, _) => BaueStadtTextZwei());
        foreach (var wahl in new[] { Vonwahl, Nachwahl, Frachtwahl })
        {
            // Die Dispo leert und füllt ihre Filterlisten bei jeder Antwort; die Wahl sucht danach ihren Wert wieder.
            wahl.Items.CollectionChanged += (_, _) => { if (wahl.SelectedIndex < 0 && wahl.Items.Contains(wahl.SelectedValue)) wahl.SelectedItem = wahl.SelectedValue; };
        }
        Linienliste.ItemContainerTheme = Vorlagen.Listenzeile(this);
        Linienliste.ItemTemplate = new FuncDataTemplate<Buslinienplan>((_, _) => ErstelleBereichsEintrag());
        Halteliste.ItemsPanel = ErzeugeWaagerechtesZeilenPanel();
        Halteliste.ItemTemplate = new FuncDataTemplate<string>((_, _) => (Control)XamlClosure_60.BaueHalteknopf(kontext));
    }

    /// <summary>Eine Zeile je Anhänger: Kennzeichen, Fahrer, Stand und die Kette seiner Fahrten.</summary>
    private Control BaueTrailerzeile(IServiceProvider kontext)
    {
        var kopf = new TextBlock { Theme = Thema("PsBody"), FontWeight = Avalonia.Media.FontWeight.SemiBold };
        kopf.Bind(TextBlock.TextProperty, new Binding("Anhaengertext"));
        var stand = new TextBlock { Theme = Thema("Messname") };
        stand.Bind(TextBlock.TextProperty, new Binding("Standtext"));
        // Der feste Fahrer: der Disponent klappt die Wahl auf und speichert sie für den Anhänger.
        var fest = new TextBlock { Theme = Thema("Messname"), VerticalAlignment = VerticalAlignment.Center };
        fest.Bind(TextBlock.TextProperty, new Binding("Festtext"));
        var festKnopf = new ToggleButton { Theme = Thema("Kachelknopf") };
        SetzeInhalt(festKnopf, "ändern ⌄");
        festKnopf.Bind(IsVisibleProperty, new Binding("KannFestenFahrerAendern"));
        festKnopf.Bind(ToggleButton.IsCheckedProperty, new Binding("FestOffen") { Mode = BindingMode.TwoWay });
        var festwahl = new ComboBox { Theme = Thema("PsComboBox"), Width = 220, DisplayMemberBinding = new Binding("Name") };
        festwahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Festwahl"));
        festwahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("FesterFahrer") { Mode = BindingMode.TwoWay });
        var festSetzen = new Button { Theme = Thema("PsQuietButton"), Margin = new Thickness(6, 0, 0, 0) };
        SetzeInhalt(festSetzen, "Speichern");
        festSetzen.Bind(Button.CommandProperty, ViewModelBefehl("FestenFahrerSetzenCommand"));
        festSetzen.Bind(Button.CommandParameterProperty, new Binding());
        var festOffen = new StackPanel { Orientation = Orientation.Horizontal, Children = { festwahl, festSetzen } };
        festOffen.Bind(IsVisibleProperty, new Binding("FestOffen"));
        var festzeile = new StackPanel { Orientation = Orientation.Horizontal, Children = { fest, festKnopf, festOffen } };
        // Fahrer für die nächste Fahrt eines freien Anhängers, ehe ein Ziel gewählt wird.
        var fahrerwahl = new ComboBox { Theme = Thema("PsComboBox"), Width = 220, Margin = new Thickness(0, 4, 0, 0), DisplayMemberBinding = new Binding("Name") };
        fahrerwahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fahrerwahl"));
        fahrerwahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehlterFahrer") { Mode = BindingMode.TwoWay });
        fahrerwahl.Bind(IsVisibleProperty, new Binding("KannFahrerWaehlen"));
        var kette = new ItemsControl { ItemsPanel = ErzeugeWaagerechtesZeilenPanel(), ItemTemplate = (IDataTemplate)XamlClosure_60.BaueKettengliedvorlage(kontext) };
        kette.Bind(ItemsControl.ItemsSourceProperty, new Binding("Kette"));
        var rolle = new ScrollViewer { Content = kette, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto };
        rolle.Classes.Add("kette");
        rolle.ScrollChanged += KetteGewachsen;
        var ziele = new ItemsControl { ItemsPanel = ErzeugeWaagerechtesZeilenPanel(), ItemTemplate = ZielknopfVorlage() };
        ziele.Bind(ItemsControl.ItemsSourceProperty, new Binding("Ziele"));
        var leer = new ItemsControl { ItemsPanel = ErzeugeWaagerechtesZeilenPanel(), ItemTemplate = LeerzielknopfVorlage() };
        leer.Bind(ItemsControl.ItemsSourceProperty, new Binding("Leerziele"));
        // Die Wahlen der Seitenleiste: eigene Fracht ab dem Ende der Kette, Rückfracht zur Hinfracht.
        var eigen = new Button { Theme = Thema("PsQuietButton"), Margin = new Thickness(0, 4, 6, 0) };
        SetzeInhalt(eigen, "Eigene Fracht");
        eigen.Bind(IsVisibleProperty, new Binding("KannPlanen"));
        eigen.Bind(Button.CommandProperty, ViewModelBefehl("FrachtAbHierCommand"));
        eigen.Bind(Button.CommandParameterProperty, new Binding());
        var rueck = new Button { Theme = Thema("PsQuietButton"), Margin = new Thickness(0, 4, 0, 0) };
        rueck.Bind(ContentControl.ContentProperty, new Binding("Rueckfrachtknopftext"));
        rueck.Bind(IsVisibleProperty, new Binding("HatRueckfrachtknopf"));
        rueck.Bind(Button.CommandProperty, ViewModelBefehl("RueckfrachtWaehlenCommand"));
        rueck.Bind(Button.CommandParameterProperty, new Binding());
        // Die Angebote ab dem Ort, an dem der Anhänger dann steht, und die Zuteilung wieder abziehen.
        var angebote = new Button { Theme = Thema("PsQuietButton"), Margin = new Thickness(6, 4, 0, 0) };
        angebote.Bind(ContentControl.ContentProperty, new Binding("Angebotetext"));
        angebote.Bind(IsVisibleProperty, new Binding("ZeigeAngebote"));
        angebote.Bind(Button.CommandProperty, ViewModelBefehl("ZeigeAngeboteAbAnhaengerCommand"));
        angebote.Bind(Button.CommandParameterProperty, new Binding());
        var entfernen = new Button { Theme = Thema("PsQuietButton"), Margin = new Thickness(6, 4, 0, 0) };
        SetzeInhalt(entfernen, "Zuteilung entfernen");
        entfernen.Bind(IsVisibleProperty, new Binding("KannEntfernen"));
        entfernen.Bind(Button.CommandProperty, ViewModelBefehl("ZuteilungEntfernenCommand"));
        entfernen.Bind(Button.CommandParameterProperty, new Binding());
        var wahlen = new StackPanel { Orientation = Orientation.Horizontal, Children = { eigen, rueck, angebote, entfernen } };
        return new Border { Theme = Thema("Karte"), Child = new StackPanel { Children = { kopf, stand, festzeile, rolle, fahrerwahl, ziele, leer, wahlen } } };
    }

    private Button BaueLeerzielknopf()
    {
        var knopf = new Button { Theme = Thema("Wahlkarte") };
        knopf.Bind(IsEnabledProperty, new Binding("Waehlbar"));
        knopf.Bind(ToolTip.TipProperty, new Binding("Hinweis"));
        ToolTip.SetShowOnDisabled(knopf, true);
        knopf.Bind(Button.CommandProperty, ViewModelBefehl("LeerfahrtWaehlenCommand"));
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        var stadt = new TextBlock { Theme = Thema("Messname") };
        stadt.Bind(TextBlock.TextProperty, new Binding("Stadt") { Converter = Bausteine.Anzeige.Stadt });
        var firma = new TextBlock { Theme = Thema("Messname"), FontSize = 12 };
        firma.Bind(TextBlock.TextProperty, new Binding("Firmatext"));
        knopf.Content = new StackPanel { Children = { stadt, firma } };
        return knopf;
    }

    /// <summary>Eine Zeile der Planung ist die Karte des Dispo-Eintrags, mit Löschen und Terminverschieben.</summary>
    private Control ErzeugePlanungszeilenInhalt(Planungszeile zeile) => BaueDispoEintrag();

    private Control MarktkarteAufbauen() => MarktkarteBauen();

    private static IControlTemplate ErstelleFeldKnopfVorlage() => new FuncControlTemplate<Button>((knopf, namensraum) =>
    {
        var inhalt = new Avalonia.Controls.Presenters.ContentPresenter { Name = "PART_ContentPresenter" };
        namensraum.Register("PART_ContentPresenter", inhalt);
        inhalt.Bind(Avalonia.Controls.Presenters.ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        inhalt.Bind(Avalonia.Controls.Presenters.ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        var feld = new Border { Name = "Feld", CornerRadius = new CornerRadius(6), Child = inhalt };
        namensraum.Register("Feld", feld);
        feld.Bind(Border.BackgroundProperty, new TemplateBinding(Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty));
        feld.Bind(Decorator.PaddingProperty, new TemplateBinding(Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty));
        return feld;
    });

    private static Control BaueZuladeknopf(IServiceProvider dienste)
    {
        var knopf = new Button();
        Setze(knopf, StyledElement.ThemeProperty, Ressource(dienste, "PsQuietButton"));
        knopf.Margin = new Thickness(0, 2, 0, 0);
        knopf.Bind(ContentControl.ContentProperty, new Binding("Text"));
        knopf.Bind(ToolTip.TipProperty, new Binding("Hinweis"));
        knopf.Bind(Button.CommandProperty, Ansichtsbefehl("ZuladenCommand"));
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    private static Control FrachtangebotZeile(IResourceHost ressourcen)
    {
        var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("2*,2*,*,*,*") };
        string[] pfade = ["Von", "Nach", "Fracht", "Kmtext", "Preistext"];
        for (var spalte = 0; spalte < pfade.Length; spalte++)
        {
            var zelle = new TextBlock { Theme = Vorlagen.ZeilenText(ressourcen) };
            Grid.SetColumn(zelle, spalte);
            zelle.Bind(TextBlock.TextProperty, new Binding(pfade[spalte]));
            zeile.Children.Add(zelle);
        }
        return zeile;
    }

    private static Bauzusammenhang CreateContext(IServiceProvider dienste) => new(dienste);

    private static object BaueKettenglied(IServiceProvider dienste) => BaueFirmenkachel(dienste);
}

/// <summary>Der Dienstanbieter, den die Bauteile sonst vom XAML-Lader bekämen: die Ansicht als Elter für die Ressourcen und als Wurzel.</summary>
internal sealed class Baukontext(Control ansicht) : IServiceProvider, IAvaloniaXamlIlParentStackProvider, IRootObjectProvider
{
    public IEnumerable<object> Parents => Application.Current is { } anwendung ? [ansicht, anwendung] : [ansicht];
    public object RootObject => ansicht;
    public object IntermediateRootObject => ansicht;
    public object? GetService(Type art) => art.IsInstanceOfType(this) ? this : null;
}
