using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Bausteine, die die Teile der Handy-Dispo rufen: Angebot, Planungszeile, Kettenglied, Ziel-, Leerziel- und Zuladeknopf.</summary>
public partial class HandyDispoAnsicht
{
    /// <summary>Die Vorlagen, die die Anhängerkarte unter ihrem Schlüssel sucht.</summary>
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Resources["Kettenglied"] = BaueKettengliedVorlage();
        Resources["Zielwahl"] = ErstelleZielknopfVorlage();
    }

    private partial class Vorlagen
    {
        /// <summary>Ein Frachtangebot: Fracht, Von, Nach, darunter Kilometer, Tonnen und Frist, rechts der Preis.</summary>
        public static object BaueAngebotskarte(IServiceProvider _)
        {
            var karte = new Border();
            BindeRessource(karte, StyledElement.ThemeProperty, "Handykarte");
            var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            karte.Child = raster;

            var fracht = new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
            BindeRessource(fracht, StyledElement.ThemeProperty, "PsBody");
            fracht.Bind(TextBlock.TextProperty, new Binding("Fracht"));
            raster.Children.Add(new StackPanel { Children = { fracht, Angabenzeile("Von"), Angabenzeile("Nach"), Angabenzeile("Kmtext", "Tonnentext", "Fristtext") } });

            var preis = new TextBlock { FontWeight = FontWeight.SemiBold };
            BindeRessource(preis, StyledElement.ThemeProperty, "PsBody");
            preis.Bind(TextBlock.TextProperty, new Binding("Preistext"));
            Grid.SetColumn(preis, 1);
            raster.Children.Add(preis);
            return karte;
        }
    }

    /// <summary>Ein Auftrag der Planung: Fracht, Strecke, darunter Planstand, Fälligkeit und Preis.</summary>
    private static object ErstelleZeile(IServiceProvider _)
    {
        var titel = MitThema(new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap }, "PsBody");
        titel.Bind(TextBlock.TextProperty, new Binding("Frachttext"));
        var inhalt = new StackPanel { Children = { titel, Angabenzeile("Strecke"), Angabenzeile("Planstandtext", "Faelligtext", "Preistext") } };
        return MitThema(new Border { Child = inhalt }, "Handykarte");
    }

    /// <summary>Ein Glied der Kette: ein Ort, oder eine Fahrt mit Fracht, Fahrer, Zuladungen und dem Bearbeiten.</summary>
    private Control BaueKettengliedZeile(INameScope bereich)
    {
        var ort = new TextBlock { Theme = Thema("PsBody"), FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        var stadt = new Run();
        stadt.Bind(Run.TextProperty, new Binding("Stadt") { Mode = BindingMode.OneWay, Converter = Anzeige.Stadt });
        var firma = new Run();
        firma.Bind(Run.TextProperty, new Binding("Firmatext") { Mode = BindingMode.OneWay });
        ort.Inlines!.Add(stadt);
        ort.Inlines.Add(new Run(" "));
        ort.Inlines.Add(firma);
        ort.Bind(Visual.IsVisibleProperty, new Binding("IstOrt"));

        var fahrt = new StackPanel { Margin = new Thickness(16, 2, 0, 6) };
        fahrt.Bind(Visual.IsVisibleProperty, new Binding("IstFahrt"));

        var bild = new FrachtBild { Width = 36, Height = 27, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        bild.Bind(FrachtBild.FrachtProperty, new Binding("Frachtname"));
        var fracht = new TextBlock { Theme = Thema("Klein"), FontWeight = FontWeight.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        fracht.Bind(TextBlock.TextProperty, new Binding("Frachtname"));
        var kopf = new StackPanel { Orientation = Orientation.Horizontal, Children = { bild, fracht } };
        fahrt.Children.Add(kopf);

        fahrt.Children.Add(Kleinzeile("Oben", null));
        fahrt.Children.Add(Kleinzeile("Fahrertext", null));
        fahrt.Children.Add(Kleinzeile("Vermerk", "HatVermerk"));

        var sammelladung = new TextBlock { Theme = Thema("Klein"), FontWeight = FontWeight.SemiBold, Foreground = Pinsel("PsBrushAccentBright"), Text = Text("Sammelladung, eine Fahrt") };
        sammelladung.Bind(Visual.IsVisibleProperty, new Binding("IstSammelladung"));
        fahrt.Children.Add(sammelladung);

        var zuladungen = new ItemsControl { Margin = new Thickness(0, 6, 0, 0), ItemTemplate = new FuncDataTemplate<Zuladeknopf>((_, _) => BaueZuladeknopf()) };
        zuladungen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Zuladungen"));
        zuladungen.Bind(Visual.IsVisibleProperty, new Binding("HatZuladungen"));
        fahrt.Children.Add(zuladungen);

        var bearbeiten = new ToggleButton
        {
            Theme = Thema("PsAufklappknopf"),
            Margin = new Thickness(0, 6, 0, 0),
            MinHeight = 44,
            Padding = new Thickness(14, 8, 14, 8),
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = Text("Fahrt bearbeiten"),
        };
        bearbeiten.Bind(Visual.IsVisibleProperty, new Binding("KannLoeschen"));
        bearbeiten.Bind(ToggleButton.IsCheckedProperty, new Binding("Offen") { Mode = BindingMode.TwoWay });
        fahrt.Children.Add(bearbeiten);

        var offen = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        offen.Bind(Visual.IsVisibleProperty, new Binding("Offen"));
        fahrt.Children.Add(offen);

        var fahrerWahl = new ComboBox { Theme = Thema("PsComboBox"), MaxDropDownHeight = 320, DisplayMemberBinding = new Binding("Name") };
        fahrerWahl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Fahrerwahl"));
        fahrerWahl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("GewaehlterFahrer") { Mode = BindingMode.TwoWay });
        var zuweisen = Aktionsknopf("Fahrer zuweisen", "FahrerZuweisenCommand", null);
        var fahrerBereich = new StackPanel { Children = { fahrerWahl, zuweisen } };
        fahrerBereich.Bind(Visual.IsVisibleProperty, new Binding("KannFahrerWaehlen"));
        offen.Children.Add(fahrerBereich);

        offen.Children.Add(Aktionsknopf("Fahrt löschen", "FahrtLoeschenCommand", Pinsel("PsBrushDanger")));
        offen.Children.Add(new TextBlock { Theme = Thema("Klein"), Margin = new Thickness(0, 6, 0, 0), Text = Text("Löschen nimmt alle Fahrten dahinter mit.") });

        return new StackPanel { Children = { ort, fahrt } };
    }

    /// <summary>Eine Zuladung zur Fahrt: tippen lädt die Fracht dazu.</summary>
    private Control BaueZuladeknopf()
    {
        var knopf = new Button { Theme = Thema("PsQuietButton"), Margin = new Thickness(0, 2, 0, 0), MinHeight = 44, HorizontalAlignment = HorizontalAlignment.Left };
        knopf.Bind(ContentControl.ContentProperty, new Binding("Text"));
        knopf.Bind(ToolTip.TipProperty, new Binding("Hinweis"));
        knopf.Bind(Button.CommandProperty, Befehl("ZuladenCommand"));
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    /// <summary>Ein Ziel am Ende der Kette: Fracht, Ziel, Ladung und Preis; tippen plant die Fahrt ein.</summary>
    private Control ErstelleZielknopfInhalt()
    {
        var knopf = new Button
        {
            Theme = Thema("PsQuietButton"),
            Margin = new Thickness(0, 0, 0, 6),
            MinHeight = 44,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        knopf.Bind(ToolTip.TipProperty, new Binding("Hinweis"));
        knopf.Bind(Button.CommandProperty, Befehl("ZielWaehlenCommand"));
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var bild = new FrachtBild { Width = 44, Height = 33, VerticalAlignment = VerticalAlignment.Center };
        bild.Bind(FrachtBild.FrachtProperty, new Binding("Fracht"));

        var ziel = new TextBlock { Theme = Thema("PsBody"), FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        var stadt = new Run();
        stadt.Bind(Run.TextProperty, new Binding("Stadt") { Mode = BindingMode.OneWay, Converter = Anzeige.Stadt });
        var firma = new Run();
        firma.Bind(Run.TextProperty, new Binding("Firmatext") { Mode = BindingMode.OneWay });
        ziel.Inlines!.Add(stadt);
        ziel.Inlines.Add(new Run(" "));
        ziel.Inlines.Add(firma);

        var marke = new TextBlock { Theme = Thema("Klein"), FontWeight = FontWeight.SemiBold, Foreground = Pinsel("PsBrushAccentBright") };
        marke.Bind(TextBlock.TextProperty, new Binding("Marke"));
        marke.Bind(Visual.IsVisibleProperty, new Binding("HatMarke"));

        var angaben = new StackPanel
        {
            Margin = new Thickness(10, 0, 0, 0),
            Children = { ziel, Kleinzeile("Ladungstext", null), Kleinzeile("Wahlinfo", null), Kleinzeile("Auftragstext", "ZeigeAuftrag"), marke },
        };
        Grid.SetColumn(angaben, 1);
        knopf.Content = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Children = { bild, angaben } };
        return knopf;
    }

    /// <summary>Eine Leerfahrt aus der Zielliste: Ort, Art und der Hinweis, warum sie nicht geht.</summary>
    private static Control ErstelleLeerzielInhalt()
    {
        var knopf = MitThema(new Button
        {
            Margin = new Thickness(0, 0, 0, 6),
            MinHeight = 44,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        }, "PsQuietButton");
        knopf.Bind(Button.CommandProperty, Befehl("LeerfahrtWaehlenCommand"));
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var ort = MitThema(new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap }, "PsBody");
        var stadt = new Run();
        stadt.Bind(Run.TextProperty, new Binding("Stadt") { Mode = BindingMode.OneWay, Converter = Anzeige.Stadt });
        var firma = new Run();
        firma.Bind(Run.TextProperty, new Binding("Firmatext") { Mode = BindingMode.OneWay });
        ort.Inlines!.Add(new Run(Text("Leerfahrt") + " " + Text("nach") + " "));
        ort.Inlines.Add(stadt);
        ort.Inlines.Add(new Run(" "));
        ort.Inlines.Add(firma);

        var art = Angabenzeile("Art");
        var hinweis = Angabenzeile("Hinweis");
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("Hinweis") { Converter = StringConverters.IsNotNullOrEmpty });
        knopf.Content = new StackPanel { Children = { ort, art, hinweis } };
        return knopf;
    }

    /// <summary>Ein Knopf am Glied, der den Befehl der Ansicht mit dem Glied ruft.</summary>
    private Button Aktionsknopf(string text, string befehl, IBrush? farbe)
    {
        var knopf = new Button
        {
            Theme = Thema("PsQuietButton"),
            Margin = new Thickness(0, 8, 0, 0),
            MinHeight = 44,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = Text(text),
        };
        if (farbe != null)
            knopf.Foreground = farbe;
        knopf.Bind(Button.CommandProperty, Befehl(befehl));
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    /// <summary>Eine kleine Zeile mit dem Wert des Pfades, nur sichtbar, wenn der Sichtbar-Pfad es sagt.</summary>
    private TextBlock Kleinzeile(string pfad, string? sichtbar)
    {
        var zeile = new TextBlock { Theme = Thema("Klein") };
        zeile.Bind(TextBlock.TextProperty, new Binding(pfad));
        if (sichtbar != null)
            zeile.Bind(Visual.IsVisibleProperty, new Binding(sichtbar));
        return zeile;
    }

    /// <summary>Eine kleine Zeile aus den Werten der Pfade, mit „ · “ dazwischen; das Thema folgt dem Baum.</summary>
    private static TextBlock Angabenzeile(params string[] pfade)
    {
        var zeile = MitThema(new TextBlock(), "Klein");
        foreach (var pfad in pfade)
        {
            if (zeile.Inlines!.Count > 0)
                zeile.Inlines.Add(new Run(" · "));
            var lauf = new Run();
            lauf.Bind(Run.TextProperty, new Binding(pfad) { Mode = BindingMode.OneWay });
            zeile.Inlines.Add(lauf);
        }
        return zeile;
    }

    /// <summary>Das Thema kommt aus den Ressourcen, sobald das Element im Baum hängt.</summary>
    private static T MitThema<T>(T element, string schluessel) where T : StyledElement
    {
        element.Bind(ThemeProperty, element.GetResourceObservable(schluessel));
        return element;
    }
}
