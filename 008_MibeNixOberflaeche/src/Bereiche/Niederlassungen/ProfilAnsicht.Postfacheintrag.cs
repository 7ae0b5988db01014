/*
 * Builds one mailbox entry in code as a two-row grid: a type tile spanning both rows on the left,
 * with title and time above a one-line preview. Every value comes from a binding by property name,
 * so the entry shows its inherited data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class ProfilAnsicht : UserControl
{
    private Control BauePostfachEintrag()
    {
        var eintrag = new Grid();
        // The star column takes the space left after the tile and the time, so a long title
        // narrows before the time does.
        eintrag.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");
        eintrag.RowDefinitions = new RowDefinitions("Auto,Auto");
        {
            var kachel = new Border();
            eintrag.Children.Add(kachel);
            Grid.SetRowSpan(kachel, 2);
            kachel.Theme = this.FindResource("PfArtkachel") as ControlTheme;
            {
                var symbol = new Avalonia.Controls.Shapes.Path();
                kachel.Child = symbol;
                symbol.Theme = this.FindResource("PfArtsymbol") as ControlTheme;
                symbol.Width = 15;
                symbol.Height = 15;
                // The item's Art value is set on the symbol as the attached Postfachart.Art
                // property.
                symbol.Bind(Postfachart.ArtProperty, new Binding("Art"));
            }
        }
        {
            var titel = new TextBlock();
            eintrag.Children.Add(titel);
            Grid.SetColumn(titel, 1);
            titel.Margin = new Thickness(12, 0, 10, 0);
            titel.Theme = this.FindResource("PfPostfachtitel") as ControlTheme;
            // The "ungelesen" style class is set while Ungelesen is true.
            titel.BindClass("ungelesen", new Binding("Ungelesen"), null);
            titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        }
        {
            var zeitangabe = new TextBlock();
            eintrag.Children.Add(zeitangabe);
            Grid.SetColumn(zeitangabe, 2);
            zeitangabe.Theme = this.FindResource("PsMessname") as ControlTheme;
            zeitangabe.FontSize = 11.5;
            zeitangabe.Bind(TextBlock.TextProperty, new Binding("Zeitangabe"));
        }
        {
            var vorschau = new TextBlock();
            eintrag.Children.Add(vorschau);
            Grid.SetRow(vorschau, 1);
            Grid.SetColumn(vorschau, 1);
            // Starting in column 1 and spanning two columns, the preview runs under both title and
            // time but not under the tile.
            Grid.SetColumnSpan(vorschau, 2);
            vorschau.Margin = new Thickness(12, 3, 0, 0);
            vorschau.Theme = this.FindResource("PsMessname") as ControlTheme;
            // Long previews are cut with an ellipsis.
            vorschau.TextTrimming = TextTrimming.CharacterEllipsis;
            vorschau.Bind(TextBlock.TextProperty, new Binding("Vorschau"));
        }
        return eintrag;
    }
}
