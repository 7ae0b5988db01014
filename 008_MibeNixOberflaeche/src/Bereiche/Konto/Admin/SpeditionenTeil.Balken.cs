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
    /// <summary>Eine Kassenart als Knopf (XamlClosure_28.BaueKassenbalkenknopf): Name, Balken nach Anteil (grün bei Plus, rot sonst) und Betrag; wählt die Kategorie.</summary>
    private Control ErstelleKassenbalkenZeile()
    {
        var dienste = new global::CompiledAvaloniaXaml.XamlIlContext.Context<SpeditionenTeil>(null) { RootObject = this };
        dienste.PushParent(this);
        return (Control)XamlClosure_28.BaueKassenbalkenknopf(dienste);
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
