using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    /// <summary>Unter dem Zustand die Meldung der Pannenhilfe (FahrtViewModel.Pannenhilfe) mit dem Knopf, den Pannendienst zu rufen.</summary>
    private Control BauePannenhilfe()
    {
        var stapel = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        stapel.Bind(IsVisibleProperty, new Binding("Pannenhilfe.Zeigen") { FallbackValue = false });

        var titel = new TextBlock { Theme = Thema("PsBody"), FontWeight = FontWeight.SemiBold, Foreground = Ressource("PsBrushDanger") as IBrush };
        titel.Bind(TextBlock.TextProperty, new Binding("Pannenhilfe.Titel"));
        stapel.Children.Add(titel);

        var text = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding("Pannenhilfe.Text"));
        stapel.Children.Add(text);

        var rufen = new Button { Theme = Thema("Cockpitknopf"), Margin = new Thickness(0, 6, 0, 0), Padding = new Thickness(12, 6, 12, 6) };
        rufen.Bind(ContentControl.ContentProperty, new Binding("Pannenhilfe.Knopftext"));
        rufen.Bind(Button.CommandProperty, new Binding("Pannenhilfe.Rufen"));
        rufen.Bind(IsVisibleProperty, new Binding("Pannenhilfe.KannRufen"));
        stapel.Children.Add(rufen);

        return stapel;
    }
}
