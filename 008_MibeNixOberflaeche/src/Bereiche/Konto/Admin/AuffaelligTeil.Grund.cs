using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AuffaelligTeil
{
    /// <summary>Ein Grund der Karte: der Titel (rot bei Rot), darunter seine Erklärung.</summary>
    private Control BaueGrund()
    {
        var grund = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };

        var titel = new TextBlock { FontSize = 13, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
        titel.Classes.Add("grund");
        titel.BindClass("rot", Wert("Rot"), null);
        Ressource(titel, TextBlock.FontFamilyProperty, "PsFont");
        titel.Bind(TextBlock.TextProperty, Wert("Titel"));
        grund.Children.Add(titel);

        var erklaerung = Schrift(12.5, "PsBrushTextQuiet");
        erklaerung.TextWrapping = TextWrapping.Wrap;
        erklaerung.Bind(TextBlock.TextProperty, Wert("Erklaerung"));
        grund.Children.Add(erklaerung);

        return grund;
    }
}
