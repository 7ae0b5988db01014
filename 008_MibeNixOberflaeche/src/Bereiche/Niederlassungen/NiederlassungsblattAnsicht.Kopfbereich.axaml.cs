/*
 * Builds the branch sheet's header row in code: a 240-wide horizontal row with a rounded 38×38
 * badge holding an 18×18 house icon, followed by a vertically centred column showing the branch
 * name and city. All brushes, themes, geometry and the font are looked up by resource key, and the
 * as casts give null when a key is missing or holds another type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Kopfbereich des Niederlassungsblatts: eigene Logo-Plakette plus
/// Niederlassungsname/Stadt.
/// </summary>
public partial class NiederlassungsblattAnsicht : UserControl
{
    private Control BaueKopfbereich()
    {
        var kopf = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Width = 240,
        };

        var plakette = new Border
        {
            Width = 38,
            Height = 38,
            CornerRadius = new CornerRadius(11),
            Background = this.FindResource("PsBrushSurface") as IBrush,
        };
        kopf.Children.Add(plakette);

        plakette.Child = new Path
        {
            Theme = this.FindResource("NlStrich") as ControlTheme,
            Width = 18,
            Height = 18,
            Data = this.FindResource("NlBildHaus") as Geometry,
        };

        var texte = new StackPanel
        {
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        kopf.Children.Add(texte);

        var name = new TextBlock();
        texte.Children.Add(name);
        // Binds to the inherited DataContext's Name, so the text follows any change of that
        // context.
        name[!TextBlock.TextProperty] = new Binding("Name");
        // The font is set only when the resource really is a FontFamily; otherwise the inherited
        // font stays.
        if (this.FindResource("PsFont") is FontFamily schrift)
        {
            name.FontFamily = schrift;
        }
        name.FontSize = 14;
        name.FontWeight = FontWeight.SemiBold;
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        name.Foreground = this.FindResource("PsBrushTextPrimary") as IBrush;

        var stadt = new TextBlock();
        texte.Children.Add(stadt);
        stadt[!TextBlock.TextProperty] = new Binding("Stadt");
        stadt.Theme = this.FindResource("PsMessname") as ControlTheme;
        // This local value takes precedence over any font size the theme sets.
        stadt.FontSize = 11.5;

        return kopf;
    }
}
