using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Statistik;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>Die Ressourcen und Vorlagen, die der Aufbau des Dashboards in Code nimmt.</summary>
public partial class DashboardAnsicht : UserControl
{
    /// <summary>Die Kacheln und Pillen der Fahrt, die das Dashboard mit der Fahrtansicht teilt.</summary>
    private static IResourceProvider ErstesEingebundenesWoerterbuch()
    {
        var quelle = new Uri("avares://MibeNix.Oberflaeche/Fahrtkacheln.axaml");
        return new ResourceInclude(quelle) { Source = quelle };
    }

    /// <summary>Die Messringe der Fahrerkarten: Ring, Symbol und Zahl je Schadensteil.</summary>
    private IResourceProvider ZweitesEingebundenesWoerterbuch()
    {
        var ring = new ControlTheme(typeof(Ringbogen));
        ring.Setters.Add(new Setter(Avalonia.Controls.Shapes.Shape.StrokeThicknessProperty, 2.5));
        ring.Setters.Add(new Setter(Avalonia.Controls.Shapes.Shape.StrokeProperty, Ressource("PsBrushFahrt")));
        ring.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(1.25)));
        ring.Children.Add(Klassenstil("Mittel", Avalonia.Controls.Shapes.Shape.StrokeProperty, Ressource("PsBrushPause")));
        ring.Children.Add(Klassenstil("Schlecht", Avalonia.Controls.Shapes.Shape.StrokeProperty, Ressource("PsBrushDanger")));
        ring.Children.Add(Klassenstil("unbekannt", Visual.OpacityProperty, 0.35));

        var symbol = new ControlTheme(typeof(Path));
        symbol.Setters.Add(new Setter(Layoutable.WidthProperty, 14d));
        symbol.Setters.Add(new Setter(Layoutable.HeightProperty, 14d));
        symbol.Setters.Add(new Setter(Avalonia.Controls.Shapes.Shape.StretchProperty, Stretch.Uniform));
        symbol.Setters.Add(new Setter(Avalonia.Controls.Shapes.Shape.StrokeThicknessProperty, 1.2));
        symbol.Setters.Add(new Setter(Avalonia.Controls.Shapes.Shape.StrokeProperty, Ressource("PsBrushTextMuted")));
        symbol.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center));
        symbol.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        symbol.Children.Add(Klassenstil("Tank", Path.DataProperty, Ressource("PsIconTank")));
        symbol.Children.Add(Klassenstil("Lkw", Path.DataProperty, Ressource("PsIconLkw")));
        symbol.Children.Add(Klassenstil("Anhaenger", Path.DataProperty, Ressource("PsIconLkw")));
        symbol.Children.Add(Klassenstil("unbekannt", Visual.OpacityProperty, 0.35));

        var zahl = new ControlTheme(typeof(TextBlock)) { BasedOn = Ressource("PsMessname") as ControlTheme };
        zahl.Setters.Add(new Setter(TextBlock.FontSizeProperty, 11d));
        zahl.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center));
        zahl.Children.Add(Klassenstil("unbekannt", Visual.OpacityProperty, 0.35));

        return new ResourceDictionary { ["Messring"] = ring, ["Messsymbol"] = symbol, ["Messwertzahl"] = zahl };
    }

    private static Style Klassenstil(string klasse, AvaloniaProperty eigenschaft, object? wert) =>
        new(x => x.Nesting().Class(klasse)) { Setters = { new Setter(eigenschaft, wert) } };

    private static object ErstelleFahrtMass() => new Fahrtmass();

    /// <summary>Kennzahlkasten: Karte mit verstärktem unterem Rand.</summary>
    private ControlTheme ErstelleKachel()
    {
        var thema = new ControlTheme(typeof(Border));
        thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(18, 14)));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 14, 12)));
        thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(10)));
        thema.Setters.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushSidebar")));
        thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 3)));
        thema.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushBorder")));
        return thema;
    }

    /// <summary>Große Kennzahl in der Anzeigeschrift.</summary>
    private ControlTheme ErstelleKachelwert()
    {
        var thema = new ControlTheme(typeof(TextBlock));
        thema.Setters.Add(new Setter(Visual.EffectProperty, Ressource("PsSchriftschatten")));
        thema.Setters.Add(new Setter(TextBlock.FontFamilyProperty, Ressource("PsFontDisplay")));
        thema.Setters.Add(new Setter(TextBlock.FontSizeProperty, 28d));
        thema.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 4, 0, 0)));
        thema.Setters.Add(new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushTextPrimary")));
        return thema;
    }

    /// <summary>Die Kacheln der gewählten Firma: Fahrten, Kilometer, Erlös heute und das Gehalt.</summary>
    private IDataTemplate ErstelleFirmenkacheln() =>
        new FuncDataTemplate<object>((_, _) => (Control)XamlClosure_7.BaueFirmenkacheln(new Bauort(this)));

    /// <summary>Die Kopfzeile einer Fahrerkarte als Knopf: ein Rahmen namens Zeile um den Inhalt.</summary>
    private static Control ErstelleFahrerkopfVorlage(INameScope bereich)
    {
        var zeile = new Border
        {
            Name = "Zeile",
            Padding = new Thickness(18, 13),
            [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
            Child = new ContentPresenter
            {
                Name = "PART_ContentPresenter",
                [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                [!ContentPresenter.HorizontalContentAlignmentProperty] = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty),
            },
        };
        bereich.Register(zeile.Name, zeile);
        return zeile;
    }

    /// <summary>Eine der letzten Touren: Fracht und Strecke, darunter Kilometer, Erlös und Ende.</summary>
    private Control ErstelleFahrtzeile(INameScope bereich)
    {
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 8),
        };
        var links = new StackPanel();
        var fracht = new TextBlock { Theme = Ressource("PsBody") as ControlTheme, TextTrimming = TextTrimming.CharacterEllipsis };
        fracht.Bind(TextBlock.TextProperty, new Binding(nameof(Fahrtzeile.Fracht)));
        var strecke = new TextBlock { Theme = Ressource("PsMessname") as ControlTheme, TextTrimming = TextTrimming.CharacterEllipsis };
        strecke.Bind(TextBlock.TextProperty, new Binding(nameof(Fahrtzeile.Strecke)));
        links.Children.Add(fracht);
        links.Children.Add(strecke);
        zeile.Children.Add(links);

        var rechts = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(12, 0, 0, 0) };
        Grid.SetColumn(rechts, 1);
        var erloes = new TextBlock { Theme = Ressource("PsBody") as ControlTheme, Foreground = Ressource("PsBrushFahrt") as IBrush, HorizontalAlignment = HorizontalAlignment.Right };
        erloes.Bind(TextBlock.TextProperty, new Binding(nameof(Fahrtzeile.ErloesText)));
        var km = new TextBlock { Theme = Ressource("PsMessname") as ControlTheme, HorizontalAlignment = HorizontalAlignment.Right };
        km.Bind(TextBlock.TextProperty, new Binding(nameof(Fahrtzeile.KmText)));
        var ende = new TextBlock { Theme = Ressource("PsMessname") as ControlTheme, HorizontalAlignment = HorizontalAlignment.Right };
        ende.Bind(TextBlock.TextProperty, new Binding(nameof(Fahrtzeile.BeendetText)));
        rechts.Children.Add(erloes);
        rechts.Children.Add(km);
        rechts.Children.Add(ende);
        zeile.Children.Add(rechts);
        return zeile;
    }

    private static Panel ErstelleKartenPanel() => new StackPanel();

    private Control ErstelleFahrerkarte(INameScope bereich) => BaueFahrerkarte(new Bauort(this));

    private static Panel? BaueSchadenLeiste(IServiceProvider dienste) => (Panel)XamlClosure_7.BaueSchadensraster(dienste);

    private static Control BaueMesswert(IServiceProvider dienste) => (Control)XamlClosure_7.BaueMessring(dienste);
}
