using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Finanzen;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>Die Bausteine der Finanzen, die die Teile rufen, und das Einhängen der Vorlagen in die Ansicht.</summary>
public partial class FinanzenAnsicht
{
    public IServiceProvider? Dienstanbieter { get => GetValue(DienstanbieterProperty); set => SetValue(DienstanbieterProperty, value); }

    public object? LogistikOberflaeche { get => GetValue(LogistikOberflaecheProperty); set => SetValue(LogistikOberflaecheProperty, value); }

    protected override void OnInitialized()
    {
        base.OnInitialized();
        var kontext = new Baukontext(this);
        Kartenliste.ItemTemplate = new FuncDataTemplate<Kontokarte>((_, _) =>
        {
            var karte = BaueKontokarte();
            karte.Tapped += (_, _) => (DataContext as FinanzenViewModel)?.WaehleKarteCommand.Execute(karte.DataContext as Kontokarte);
            return karte;
        });
        Tagesliste.ItemTemplate = new FuncDataTemplate<Buchungstag>((_, _) => ErstelleTagesgruppe(kontext));
        Abzugsliste.ItemTemplate = new FuncDataTemplate<Abzugsgruppenzeile>((_, _) => ErstelleAbzugsgruppe());
        Bescheidliste.ItemTemplate = new FuncDataTemplate<Steuerbescheidzeile>((_, _) => ErstelleFinanzZeile());
        Versicherungsliste.ItemTemplate = new FuncDataTemplate<Versicherungsbereichszeile>((_, _) => ErstelleVersicherungseintrag());
        Schadensliste.ItemTemplate = MeldbarerEintragVorlage();
        Antragsliste.ItemTemplate = WertEintragVorlage();
        Werbeliste.ItemTemplate = new FuncDataTemplate<Werbeangebot>((_, _) => (Control)XamlClosure_62.BaueWerbekarte(kontext));
    }

    private static Control ErstelleTarifzeile() => ErstelleTarifKarte();

    private Control ErstelleBuchungszeile(IServiceProvider dienste) => (Control)XamlClosure_62.BaueBuchungseintrag(dienste);

    private static object BaueAbzugszeile(IServiceProvider dienste) => Postenzeile(new Binding("Name"), new Binding("Betrag"), new Binding("Wofuer"));

    private Control ErstelleAbzugsposten() => Postenzeile(new Binding("Was"), new Binding("Betragtext"), new Binding("Zeittext"));

    /// <summary>Eine Zeile: Bezeichnung links, Betrag rechts, darunter ein leiser Zusatz.</summary>
    private static Control Postenzeile(Binding bezeichnung, Binding betrag, Binding zusatz)
    {
        var links = new TextBlock();
        links.Bind(TextBlock.TextProperty, bezeichnung);
        var rechts = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        rechts.Bind(TextBlock.TextProperty, betrag);
        var unten = new TextBlock { FontSize = 11, Opacity = 0.7 };
        unten.Bind(TextBlock.TextProperty, zusatz);
        Grid.SetRow(unten, 1);
        return new Grid { RowDefinitions = new RowDefinitions("Auto,Auto"), Margin = new Thickness(0, 4), Children = { links, rechts, unten } };
    }
}
