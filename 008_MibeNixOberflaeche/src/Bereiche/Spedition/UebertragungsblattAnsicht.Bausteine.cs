using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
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
        return haken;
    }

    /// <summary>Ein Übertragungsbereich: Titel und Zähler, darunter seine Posten.</summary>
    private static Control ErstelleUebertragungsbereichInhalt()
    {
        var kopf = new DockPanel();
        var zaehler = new TextBlock { Opacity = 0.7, [!TextBlock.TextProperty] = new Binding("Zaehler") };
        DockPanel.SetDock(zaehler, Dock.Right);
        kopf.Children.Add(zaehler);
        kopf.Children.Add(new TextBlock { FontWeight = FontWeight.SemiBold, [!TextBlock.TextProperty] = new Binding("Titel") });
        var posten = new ItemsControl
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding("Posten"),
            ItemTemplate = new FuncDataTemplate<Uebertragungswahl>((_, _) => new TextBlock { [!TextBlock.TextProperty] = new Binding("Titel") }),
        };
        return new StackPanel { Margin = new Thickness(0, 0, 0, 10), Children = { kopf, posten } };
    }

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

    /// <summary>Die Vorlagen des Blatts, unter ihren Schlüsseln in den Ressourcen.</summary>
    private static ControlTheme ErzeugeUeZeile() => ErstelleListeneintragThema();

    private IDataTemplate ErzeugeUeText() => ErstelleTextVorlage();

    private IDataTemplate ErzeugeUeFehlertext() => ErstelleFehlertextVorlage();

    private IDataTemplate ErzeugeUeHindernis() => ErstelleHinderniszeilenVorlage();

    private IDataTemplate ErzeugeUeWahlzeile() => ErstelleWahlVorlage();

    private static IDataTemplate ErzeugeUeBereich() => ErstelleUebertragungsbereichVorlage();
}
