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
        "Dispo" => BaueDispoPlanKachel(),
        _ => null,
    };

    /// <summary>Der Inhalt einer Fahrt: ihre Kacheln untereinander.</summary>
    private object ErstelleFahrtInhalt(IServiceProvider dienste) => BaueFahrtInhalt();

    private Control BaueFahrtInhalt()
    {
        var stapel = new StackPanel();
        foreach (var teil in new[] { "Tempo", "Tank", "Zustand", "Fahrzeug", "Dispo" })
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
}
