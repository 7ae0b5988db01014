/*
 * Builds, in code, the button that shows one admin section in a list, taking that section item as
 * its DataContext. Its content is a three-column grid: a vector icon, the section name, and an
 * area of counter badges. A click runs the window view model's WaehleBereichCommand with the item
 * itself as the argument. The icon stroke and the title colour both follow the button's
 * Foreground, so any state change in the theme recolours them together.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AdminpanelFenster : Window
{
    private Button BaueBereichsknopf()
    {
        var knopf = new Button
        {
            Theme = (ControlTheme)this.FindResource("Bereichsknopf")!
        };
        // The "gewaehlt" class follows the item's Gewaehlt value, which lets the Bereichsknopf
        // theme style the selected section.
        knopf.BindClass("gewaehlt", new Binding("Gewaehlt"), null);
        knopf.Bind(ToolTip.TipProperty, new Binding("Erklaerung"));
        // The button's DataContext is the section item, so the command is looked up on the
        // DataContext of the nearest ancestor Window instead.
        knopf.Bind(Button.CommandProperty, new Binding($"DataContext.{nameof(AdminpanelViewModel.WaehleBereichCommand)}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // A binding with no path passes the section item itself as the command parameter.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        // Columns are: icon sized to content, title taking the remaining width, counter sized to
        // content.
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        knopf.Content = raster;

        var symbol = new Avalonia.Controls.Shapes.Path
        {
            StrokeThickness = 1.5,
            StrokeJoin = PenLineJoin.Round,
            StrokeLineCap = PenLineCap.Round,
            Width = 16,
            Height = 16,
            Stretch = Stretch.Uniform,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(symbol, 0);
        // The AdminbereichZuSymbol converter turns the Bereich value into path geometry, and
        // Stretch.Uniform fits it into the 16x16 box.
        symbol.Bind(Avalonia.Controls.Shapes.Path.DataProperty, new Binding("Bereich")
        {
            Converter = (IValueConverter)this.FindResource("AdminbereichZuSymbol")!
        });
        symbol.Bind(Avalonia.Controls.Shapes.Shape.StrokeProperty, KnopfVordergrund());
        raster.Children.Add(symbol);

        // The title sits in the star column, so it is the part that shrinks and gets an ellipsis
        // when space runs out.
        var titel = new TextBlock
        {
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(titel, 1);
        titel.Bind(TextBlock.TextProperty, new Binding("Name"));
        titel.Bind(TextBlock.ForegroundProperty, KnopfVordergrund());
        raster.Children.Add(titel);

        // A Panel stacks all three badges in the same cell, and each badge's own bound flag
        // decides whether it is visible.
        var zaehlerFeld = new Panel
        {
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(zaehlerFeld, 2);
        zaehlerFeld.Children.Add(BaueZaehler("PsBrushDangerZart", "PsBrushDanger", "ZeigeRot"));
        zaehlerFeld.Children.Add(BaueZaehler("PsBrushPauseZart", "PsBrushPause", "ZeigeGelb"));
        zaehlerFeld.Children.Add(BaueZaehler("PsBrushInputBg", "PsBrushTextQuiet", "ZeigeGrau"));
        raster.Children.Add(zaehlerFeld);

        return knopf;
    }

    /// <summary>
    /// The brushes are looked up by resource key once, when the badge is built. All badges show the
    /// same Wartetext and differ only in colours and their visibility flag.
    /// </summary>
    private Border BaueZaehler(string hintergrund, string vordergrund, string sichtbarkeit)
    {
        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(7, 1, 7, 1),
            MinWidth = 20,
            Background = (IBrush?)this.FindResource(hintergrund)
        };
        rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));

        var anzahl = new TextBlock
        {
            FontFamily = (FontFamily)this.FindResource("PsFont")!,
            FontSize = 11,
            HorizontalAlignment = HorizontalAlignment.Center,
            Foreground = (IBrush?)this.FindResource(vordergrund)
        };
        anzahl.Bind(TextBlock.TextProperty, new Binding("Wartetext"));
        rahmen.Child = anzahl;

        return rahmen;
    }

    /// <summary>
    /// Walks up to the nearest enclosing Button and reads its Foreground, so the icon and title
    /// take the colour the theme sets for the current state.
    /// </summary>
    private static Binding KnopfVordergrund()
    {
        return new Binding("Foreground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Button) }
        };
    }
}
