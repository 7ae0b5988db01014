using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil
{
    /// <summary>Der Fahrzeugbalken einer Spedition: graue Spur, darüber die Segmente bis zu ihren Bis-Anteilen.</summary>
    private Control BaueFlottenbalken()
    {
        var balken = new Grid { Height = 8d, Margin = new Thickness(0d, 10d, 0d, 0d) };
        balken.Bind(Visual.IsVisibleProperty, new Binding("HatFahrzeuge"));
        balken.Bind(ToolTip.TipProperty, new Binding("Zeile"));
        balken.Children.Add(new Border { CornerRadius = new CornerRadius(2d), Background = Pinsel("PsBrushBorder") });
        // The Bis shares are running totals, so the longest segment goes underneath.
        balken.Children.Add(BaueSegment("PsBrushDanger", "BisPanne"));
        balken.Children.Add(BaueSegment("PsBrushPause", "BisWerkstatt"));
        balken.Children.Add(BaueSegment("Amber", "BisMiete"));
        balken.Children.Add(BaueSegment("Silberbalken", "BisFrei"));
        balken.Children.Add(BaueSegment("PsBrushFahrt", "BisFahrt"));
        return balken;
    }

    /// <summary>Eine Kassenart als Knopf: Name, Balken nach Anteil (grün bei Plus, rot sonst) und Betrag; wählt die Kategorie.</summary>
    private Control ErstelleKassenbalkenZeile()
    {
        var knopf = new Button
        {
            Theme = this.FindResource("PsHuelle") as ControlTheme,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 0, 0, 4),
            [!Button.CommandProperty] = new Binding("DataContext.WaehleKassenkategorieCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            },
            [!Button.CommandParameterProperty] = new Binding()
        };
        knopf.BindClass("gewaehlt", new Binding("Gewaehlt"), null);

        var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("140,*,110") };
        var name = new TextBlock { Theme = ErzeugeZeilenText(), [!TextBlock.TextProperty] = new Binding("Name") };
        zeile.Children.Add(name);

        var spur = new Grid { Height = 8d, Margin = new Thickness(0, 0, 10, 0) };
        Grid.SetColumn(spur, 1);
        spur.Children.Add(new Border { CornerRadius = new CornerRadius(2d), Background = Pinsel("PsBrushBorder") });
        foreach (var (pinsel, sichtbar) in new[] { ("PsBrushFahrt", "Plus"), ("PsBrushDanger", "!Plus") })
        {
            var fuellung = BaueSegment(pinsel, "Anteil");
            fuellung.Bind(Visual.IsVisibleProperty, new Binding(sichtbar));
            spur.Children.Add(fuellung);
        }
        zeile.Children.Add(spur);

        var betrag = new TextBlock { Theme = ErzeugeZeilenText(), HorizontalAlignment = HorizontalAlignment.Right, [!TextBlock.TextProperty] = new Binding("Betrag") };
        Grid.SetColumn(betrag, 2);
        zeile.Children.Add(betrag);

        knopf.Content = zeile;
        return knopf;
    }

    /// <summary>Ein Firmenhinweis: farbiger Punkt nach seiner Art, Titel und Text.</summary>
    private static object BaueHinweisZeile(IServiceProvider dienste)
    {
        var zeile = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };

        var punkte = new Grid { Width = 8, Height = 8, Margin = new Thickness(0, 5, 10, 0), VerticalAlignment = VerticalAlignment.Top };
        foreach (var (pinsel, sichtbar) in new[] { ("PsBrushDanger", "Rot"), ("PsBrushPause", "Gelb"), ("PsBrushFahrt", "Gruen") })
        {
            var punkt = new Ellipse { [!Visual.IsVisibleProperty] = new Binding(sichtbar) };
            punkt.Bind(Shape.FillProperty, punkt.GetResourceObservable(pinsel));
            punkte.Children.Add(punkt);
        }
        DockPanel.SetDock(punkte, Dock.Left);
        zeile.Children.Add(punkte);

        var texte = new StackPanel();
        var titel = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold, [!TextBlock.TextProperty] = new Binding("Titel") };
        titel.Bind(TextBlock.FontFamilyProperty, titel.GetResourceObservable("PsFont"));
        titel.Bind(TextBlock.ForegroundProperty, titel.GetResourceObservable("PsBrushTextPrimary"));
        texte.Children.Add(titel);
        var text = new TextBlock { FontSize = 12.5, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Text") };
        text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("PsFont"));
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("PsBrushTextQuiet"));
        texte.Children.Add(text);
        zeile.Children.Add(texte);

        return new TemplateResult<Control>(zeile, new NameScope());
    }
}
