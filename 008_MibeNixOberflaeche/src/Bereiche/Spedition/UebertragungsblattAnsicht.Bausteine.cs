using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht
{
    /// <summary>Ein Posten zum Ankreuzen: Titel, Zusatz und, wenn gesperrt, warum.</summary>
    private Control ErstelleWahlAnsicht(Uebertragungswahl wahl)
    {
        var haken = new CheckBox { Theme = this.FindResource("PsCheckBox") as Avalonia.Styling.ControlTheme };
        haken.Bind(Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("Gewaehlt") { Mode = BindingMode.TwoWay });
        haken.Bind(IsEnabledProperty, new Binding("KannWaehlen"));
        var texte = new StackPanel();
        texte.Children.Add(new TextBlock { [!TextBlock.TextProperty] = new Binding("Titel") });
        texte.Children.Add(new TextBlock { Opacity = 0.7, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Zusatz"), [!IsVisibleProperty] = new Binding("HatZusatz") });
        texte.Children.Add(new TextBlock { Opacity = 0.7, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Gesperrt"), [!IsVisibleProperty] = new Binding("IstGesperrt") });
        haken.Content = texte;
        var betrag = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(28, 4, 0, 0), [!IsVisibleProperty] = new Binding("ZeigeBetragsfeld") };
        betrag.Children.Add(new TextBlock { Text = Uebersetzung.Text("Teilbetrag"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
        betrag.Children.Add(new TextBox { Width = 150, Theme = this.FindResource("PsTextBox") as Avalonia.Styling.ControlTheme, [!TextBox.TextProperty] = new Binding("BetragText") { Mode = BindingMode.TwoWay } });
        betrag.Children.Add(new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0), [!TextBlock.TextProperty] = new Binding("Waehrungszeichen") });
        var fehler = new TextBlock { Theme = this.FindResource("PsError") as Avalonia.Styling.ControlTheme, Margin = new Thickness(28, 4, 0, 0), [!TextBlock.TextProperty] = new Binding("BetragFehler"), [!IsVisibleProperty] = new Binding("ZeigeBetragFehler") };
        return new StackPanel { Margin = new Thickness(0, 0, 0, 6), Children = { haken, betrag, fehler } };
    }

    /// <summary>Ein Übertragungsbereich: Klappzeile mit Zähler, Alle/Keine, darunter seine Posten (oder der eine Schalter).</summary>
    private static Control ErstelleUebertragungsbereichInhalt() => (Control)XamlClosure_56.Build_12(null);

    /// <summary>Ein Treffer der Zielsuche: Name und Kürzel.</summary>
    private static Control ErzeugeZielvorlage() => new TextBlock
    {
        Inlines = new InlineCollection
        {
            new Run { [!Run.TextProperty] = new Binding("Name") },
            new Run(" ["),
            new Run { [!Run.TextProperty] = new Binding("Tag") },
            new Run("]"),
        },
    };

    /// <summary>Trägt die Vorlagen wie BaueOberflaeche unter ihren Schlüsseln ein; das Markup holt sie als DynamicResource.</summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Resources["UeZeile"] = ErzeugeUeZeile();
        Resources["UeText"] = ErzeugeUeText();
        Resources["UeFehlertext"] = ErzeugeUeFehlertext();
        Resources["UeHindernis"] = ErzeugeUeHindernis();
        Resources["UeWahlzeile"] = ErzeugeUeWahlzeile();
        Resources["UeBereich"] = ErzeugeUeBereich();
    }

    /// <summary>Die Vorlagen des Blatts, unter ihren Schlüsseln in den Ressourcen.</summary>
    private static ControlTheme ErzeugeUeZeile() => ErstelleListeneintragThema();

    private IDataTemplate ErzeugeUeText() => ErstelleTextVorlage();

    private IDataTemplate ErzeugeUeFehlertext() => ErstelleFehlertextVorlage();

    private IDataTemplate ErzeugeUeHindernis() => ErstelleHinderniszeilenVorlage();

    private IDataTemplate ErzeugeUeWahlzeile() => ErstelleWahlVorlage();

    private static IDataTemplate ErzeugeUeBereich() => ErstelleUebertragungsbereichVorlage();
}
