using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class BewerbungenAnsicht
{
    /// <summary>Die zweite Karte einer Bewerbung: Name, Eingang, Fahrstil und Nachricht.</summary>
    private static Control BaueZweiteKarte()
    {
        var inhalt = new StackPanel { Spacing = 2 };
        foreach (var (pfad, thema) in new[] { ("Name", "PsBody"), ("Eingegangen", "PsMessname"), ("Fahrstiltext", "PsMessname"), ("Nachricht", "PsMessname") })
        {
            inhalt.Children.Add(new TextBlock
            {
                Theme = Application.Current?.FindResource(thema) as Avalonia.Styling.ControlTheme,
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding(pfad),
            });
        }
        return new Border
        {
            Padding = new Thickness(12),
            CornerRadius = new CornerRadius(14),
            Background = Application.Current?.FindResource("PsBrushInputBg") as IBrush,
            Child = inhalt,
        };
    }
}
