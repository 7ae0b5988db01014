using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    /// <summary>Eine Kachel der Ansicht nach ihrem Namen.</summary>
    internal Control? BaueTeil(string teil) => teil switch
    {
        "Tempo" => BaueTempoKachel(),
        "Tank" => new Tankkachel(),
        "Zustand" => BaueZustandsKachel(),
        "Fahrzeug" => BaueFahrzeugKachel(new Bauort(this)),
        "Auftrag" => BaueAuftragsKachel(),
        "Dispo" => BaueDispoPlanKachel(),
        _ => null,
    };

    /// <summary>Der Inhalt einer Fahrt: ihre Kacheln untereinander.</summary>
    private object ErstelleFahrtInhalt(IServiceProvider dienste) => BaueFahrtInhalt();

    private Control BaueFahrtInhalt()
    {
        var stapel = new StackPanel();
        foreach (var teil in new[] { "Tempo", "Tank", "Zustand", "Fahrzeug", "Auftrag", "Dispo" })
            stapel.Children.Add(BaueTeil(teil)!);
        return stapel;
    }

    /// <summary>Eine Zeile des Dispo-Plans: Planlinie mit Haltepunkt, Frachtbild, Fracht und Strecke, Merke als Pille.</summary>
    private Control BaueAbschnittZeile()
    {
        var zeile = new Grid { Margin = new Thickness(0, 0, 0, 10), ColumnDefinitions = new ColumnDefinitions("22,Auto,*,Auto") };

        var planlinie = new Line { StartPoint = new Point(11, 8) };
        planlinie.Classes.Add("planlinie");
        planlinie.BindClass("beladen", new Binding("Beladen"), null!);
        planlinie.BindClass("faehrt", new Binding("Faehrt"), null!);
        planlinie.Bind(Line.EndPointProperty, new Binding("Bounds.Height") { Source = zeile, Converter = new Linienende() });
        zeile.Children.Add(planlinie);

        zeile.Children.Add(new Ellipse
        {
            Width = 14,
            Height = 14,
            Margin = new Thickness(4, 2, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Fill = Ressource("PsBrushSurface") as IBrush,
            Stroke = Ressource("PsBrushAccentBright") as IBrush,
            StrokeThickness = 3,
        });

        var bild = new FrachtBild { Width = 44, Height = 33, Margin = new Thickness(6, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
        Grid.SetColumn(bild, 1);
        bild.Bind(FrachtBild.FrachtProperty, new Binding("Fracht"));
        zeile.Children.Add(bild);

        var angaben = new StackPanel();
        Grid.SetColumn(angaben, 2);
        zeile.Children.Add(angaben);

        var fracht = new TextBlock { Theme = Thema("Planfracht"), FontSize = 14, TextTrimming = TextTrimming.CharacterEllipsis };
        fracht.BindClass("beladen", new Binding("Beladen"), null!);
        fracht.BindClass("faehrt", new Binding("Faehrt"), null!);
        fracht.Bind(TextBlock.TextProperty, new Binding("Kopf"));
        angaben.Children.Add(fracht);

        var strecke = new TextBlock { Theme = Thema("PsBody"), FontSize = 14, Margin = new Thickness(0, 2, 0, 0), TextWrapping = TextWrapping.Wrap };
        var von = new Run();
        von.Bind(Run.TextProperty, new Binding("Von"));
        var nach = new Run();
        nach.Bind(Run.TextProperty, new Binding("Nach"));
        var zusatz = new Run { Foreground = Ressource("PsBrushTextMuted") as IBrush };
        zusatz.Bind(Run.TextProperty, new Binding("Kmzusatz"));
        strecke.Inlines!.Add(von);
        strecke.Inlines.Add(new Run(" "));
        strecke.Inlines.Add(new Run("→") { Foreground = Ressource("PsBrushAccentBright") as IBrush });
        strecke.Inlines.Add(new Run(" "));
        strecke.Inlines.Add(nach);
        strecke.Inlines.Add(new Run(" "));
        strecke.Inlines.Add(zusatz);
        angaben.Children.Add(strecke);

        var pillentext = new TextBlock { Theme = Thema("Cockpitpillentext") };
        pillentext.Bind(TextBlock.TextProperty, new Binding("Merke"));
        var pille = new Border { Theme = Thema("Cockpitpille"), Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Top, Child = pillentext };
        Grid.SetColumn(pille, 3);
        zeile.Children.Add(pille);

        return zeile;
    }

    /// <summary>Die Kachel des geführten Auftrags: Fracht, Strecke, Fortschritt, Erlös und die Steuerung.</summary>
    private Control BaueAuftragsKachel()
    {
        var stapel = new StackPanel();
        var kachel = new Border { Theme = Thema("RuhigKachel"), Child = stapel };

        var titel = new TextBlock { Theme = Thema("PsLabel"), Margin = new Thickness(0, 0, 0, 4) };
        SetzeText(titel, TextBlock.TextProperty, "Auftrag");
        stapel.Children.Add(titel);

        var keiner = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
        SetzeText(keiner, TextBlock.TextProperty, "Kein Auftrag");
        keiner.Bind(IsVisibleProperty, new Binding("ZeigeKeinAuftrag"));
        stapel.Children.Add(keiner);

        var auftrag = new StackPanel();
        auftrag.Bind(IsVisibleProperty, new Binding("ZeigeAuftrag"));
        stapel.Children.Add(auftrag);

        var fracht = new TextBlock { Theme = Thema("PsBody"), FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis };
        fracht.Bind(TextBlock.TextProperty, new Binding("Frachtname"));
        auftrag.Children.Add(fracht);

        var ladung = new TextBlock { Theme = Thema("PsMessname") };
        ladung.Bind(TextBlock.TextProperty, new Binding("Ladungszusatz"));
        auftrag.Children.Add(ladung);

        var strecke = new TextBlock { Theme = Thema("PsBody"), Margin = new Thickness(0, 6, 0, 0), TextWrapping = TextWrapping.Wrap };
        var von = new Run();
        von.Bind(Run.TextProperty, new Binding("Vonstadt"));
        var nach = new Run();
        nach.Bind(Run.TextProperty, new Binding("Nachstadt"));
        strecke.Inlines!.Add(von);
        strecke.Inlines.Add(new Run(" → ") { Foreground = Ressource("PsBrushAccentBright") as IBrush });
        strecke.Inlines.Add(nach);
        auftrag.Children.Add(strecke);

        var vonzeile = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
        vonzeile.Bind(TextBlock.TextProperty, new Binding("Vonzeile"));
        auftrag.Children.Add(vonzeile);

        var nachzeile = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
        nachzeile.Bind(TextBlock.TextProperty, new Binding("Nachzeile"));
        auftrag.Children.Add(nachzeile);

        var balken = new ProgressBar { Minimum = 0, Maximum = 1, Margin = new Thickness(0, 8, 0, 8) };
        balken.Bind(ProgressBar.ValueProperty, new Binding("Fortschritt") { Mode = BindingMode.OneWay });
        auftrag.Children.Add(balken);

        var erloes = new TextBlock { Theme = Thema("PsBody") };
        erloes.Bind(TextBlock.TextProperty, new Binding("Erloestext"));
        auftrag.Children.Add(erloes);

        var steuerung = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        steuerung.Bind(IsVisibleProperty, new Binding("ZeigeSteuerung"));
        auftrag.Children.Add(steuerung);

        var steuertext = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
        steuertext.Bind(TextBlock.TextProperty, new Binding("Steuerungstext"));
        steuerung.Children.Add(steuertext);

        var knoepfe = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        knoepfe.Bind(IsVisibleProperty, new Binding("KeineAbbruchfrage"));
        knoepfe.Children.Add(Steuerknopf("Pausieren", "PausiereCommand", "AuftragLaeuftWeiter"));
        knoepfe.Children.Add(Steuerknopf("Fortsetzen", "SetzeFortCommand", "AuftragPausiert"));
        knoepfe.Children.Add(Steuerknopf("Abbrechen", "FrageAbbruchCommand", null));
        steuerung.Children.Add(knoepfe);

        var frage = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        frage.Bind(IsVisibleProperty, new Binding("Abbruchfrage"));
        var fragetext = new TextBlock { Theme = Thema("PsMessname"), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 6) };
        SetzeText(fragetext, TextBlock.TextProperty, "Auftrag wirklich abbrechen?");
        frage.Children.Add(fragetext);
        frage.Children.Add(Steuerknopf("Abbrechen", "BrichAbCommand", null));
        frage.Children.Add(Steuerknopf("Behalten", "BehalteAuftragCommand", null));
        steuerung.Children.Add(frage);

        return kachel;
    }

    private Button Steuerknopf(string text, string befehl, string? sichtbar)
    {
        var knopf = new Button { Theme = Thema("Cockpitknopf"), Margin = new Thickness(0, 0, 8, 6), Padding = new Thickness(12, 6, 12, 6) };
        SetzeText(knopf, ContentControl.ContentProperty, text);
        knopf.Bind(Button.CommandProperty, new Binding(befehl));
        if (sichtbar is not null)
            knopf.Bind(IsVisibleProperty, new Binding(sichtbar));
        return knopf;
    }
}
