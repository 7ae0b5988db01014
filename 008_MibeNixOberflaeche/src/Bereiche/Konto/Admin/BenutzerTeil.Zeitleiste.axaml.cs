/*
 * Builds one timeline entry in code as a two-column grid: the left column shows a thin vertical
 * line with a colored dot on it, and the right column shows a title above a wrapping text. Every
 * visible value is bound to the data context, and the font and brushes are looked up as resources
 * from this control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class BenutzerTeil : UserControl
{
    private Control BaueEintrag()
    {
        // Falls back to the default font if the resource is missing or is not a FontFamily.
        var schrift = this.FindResource("PsFont") as FontFamily ?? FontFamily.Default;

        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("20, *") };

        // With a left margin of 6 and a width of 2, the line spans x 6 to 8. The dot (margin 2,
        // width 10) spans 2 to 12, so its center at 7 lies on the line.
        var linie = new Border { Width = 2, HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(6, 0, 0, 0) };
        Grid.SetColumn(linie, 0);
        linie.Background = this.FindResource("PsBrushBorder") as IBrush;
        raster.Children.Add(linie);

        var punkt = new Ellipse();
        Grid.SetColumn(punkt, 0);
        punkt.Classes.Add("punkt");
        // Each color class is present only while its bound property is true, so the data context
        // decides the dot's color.
        punkt.BindClass("rot", new Binding("IstRotView"), null!);
        punkt.BindClass("gelb", new Binding("IstGelbView"), null!);
        punkt.BindClass("gruen", new Binding("IstGruenView"), null!);
        punkt.BindClass("cyan", new Binding("IstCyanView"), null!);
        punkt.Width = 10; punkt.Height = 10; punkt.Margin = new Thickness(2, 11, 0, 0); punkt.HorizontalAlignment = HorizontalAlignment.Left; punkt.VerticalAlignment = VerticalAlignment.Top;
        raster.Children.Add(punkt);

        var inhalt = new StackPanel { Margin = new Thickness(0, 6, 0, 10) };
        Grid.SetColumn(inhalt, 1);

        var titel = new TextBlock { FontFamily = schrift, FontSize = 11.5, Foreground = this.FindResource("PsBrushTextMuted") as IBrush };
        titel.Bind(TextBlock.TextProperty, new Binding("TitelView"));
        inhalt.Children.Add(titel);

        // Wrapping keeps long text inside the star-sized second column.
        var text = new TextBlock { FontFamily = schrift, FontSize = 13, Foreground = this.FindResource("PsBrushTextPrimary") as IBrush, TextWrapping = TextWrapping.Wrap };
        text.Bind(TextBlock.TextProperty, new Binding("TextView"));
        inhalt.Children.Add(text);

        raster.Children.Add(inhalt);
        return raster;
    }
}
