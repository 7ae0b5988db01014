/*
 * Builds a header row in code: a horizontal panel whose two text blocks show the data context's
 * Nummer and Absender, styled from looked-up resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class UebertragungsblattAnsicht : UserControl
{
    private Control BaueKopfzeile()
    {
        var zeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
        };

        var nummer = new TextBlock();
        zeile.Children.Add(nummer);
        // The "as" cast leaves the theme or brush null when the resource is missing or of another
        // type.
        nummer.Theme = this.FindResource("PsBody") as ControlTheme;
        nummer.Foreground = this.FindResource("PsBrushAccentBright") as IBrush;
        // The 8-unit right margin spaces the number from the sender.
        nummer.Margin = new Thickness(0, 0, 8, 0);
        // Resolves against the DataContext inherited once the panel is attached.
        nummer.Bind(TextBlock.TextProperty, new Binding("Nummer"));

        var absender = new TextBlock();
        zeile.Children.Add(absender);
        absender.Theme = this.FindResource("PsBody") as ControlTheme;
        absender.Bind(TextBlock.TextProperty, new Binding("Absender"));

        return zeile;
    }
}
