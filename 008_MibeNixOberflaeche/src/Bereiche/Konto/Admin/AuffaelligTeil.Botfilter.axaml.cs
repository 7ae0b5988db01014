using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AuffaelligTeil : UserControl
{
    // Filterknopf: inaktiv mit schlichtem Rahmen, aktiv mit Akzentfarbe hinterlegt
    private Button BaueFilterKnopf()
    {
        // Each button's DataContext is one filter entry; the command is looked up on the enclosing
        // UserControl's DataContext, so the entry itself needs no command.
        var knopf = new Button
        {
            Padding = new Thickness(0, 0, 0, 0),
            Margin = new Thickness(0, 0, 6, 6),
        };
        // Without the PsHuelle theme the button keeps its default look and draws its own chrome
        // around the borders.
        if (this.FindResource("PsHuelle") is ControlTheme huelle)
        {
            knopf.Theme = huelle;
        }
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.Bot.WaehleFilterCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // An empty binding passes the whole entry as the parameter, so Bot.WaehleFilterCommand
        // receives the entry, not its title.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        // Both borders sit in the same grid cell and overlap; only one should be visible, driven
        // by Ungewaehlt and Gewaehlt.
        var raster = new Grid();
        knopf.Content = raster;
        raster.Children.Add(BaueRahmen("PsBrushBorder", null, "Ungewaehlt", "PsBrushTextQuiet"));
        raster.Children.Add(BaueRahmen("PsBrushAccent", "PsBrushReiterAktiv", "Gewaehlt", "PsBrushAccentBright"));
        return knopf;
    }

    private Border BaueRahmen(string randPinsel, string? hintergrundPinsel, string sichtbarkeit, string textPinsel)
    {
        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(12, 5, 12, 5),
            BorderThickness = new Thickness(1, 1, 1, 1),
        };
        // A missing resource leaves the brush null, so that border or text is drawn without it
        // instead of failing.
        rahmen.BorderBrush = this.FindResource(randPinsel) as IBrush;
        if (hintergrundPinsel != null)
        {
            rahmen.Background = this.FindResource(hintergrundPinsel) as IBrush;
        }
        rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));

        var text = new TextBlock();
        rahmen.Child = text;
        if (this.FindResource("PsFont") is FontFamily schrift)
        {
            text.FontFamily = schrift;
        }
        text.FontSize = 12;
        text.Foreground = this.FindResource(textPinsel) as IBrush;
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        return rahmen;
    }
}
