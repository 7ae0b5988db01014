/*
 * Builds the carrier view's status hints in code as three colored, bordered boxes sharing one grid
 * cell. Each box is shown only while its bound flag is true, and all three show the same bound
 * status title and text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Gemeinsam;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil : UserControl
{
    private Grid ErstelleStatusHinweise()
    {
        // With no rows or columns defined, all three boxes overlap in one cell. If several flags
        // are true, the box added later draws on top.
        var raster = new Grid { Margin = new Thickness(0, 8, 0, 0) };
        raster.Children.Add(ErstelleHinweis("PsBrushDangerRand", "PsBrushDangerZart", "IstWarnung"));
        raster.Children.Add(ErstelleHinweis("PsBrushPauseRand", "PsBrushPauseZart", "IstPause"));
        raster.Children.Add(ErstelleHinweis("PsBrushFahrtRand", "PsBrushFahrtZart", "IstFahrt"));
        return raster;
    }

    private Border ErstelleHinweis(string randSchluessel, string hintergrundSchluessel, string sichtbarPfad)
    {
        var rahmen = new Border
        {
            Padding = new Thickness(12, 10, 12, 10),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            BorderBrush = (IBrush?)this.FindResource(randSchluessel),
            Background = (IBrush?)this.FindResource(hintergrundSchluessel)
        };
        // These bindings name no source, so they resolve against the inherited DataContext.
        rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var leiste = new DockPanel();

        var titel = ErstelleText();
        DockPanel.SetDock(titel, Dock.Left);
        titel.Margin = new Thickness(0, 0, 10, 0);
        titel.FontWeight = FontWeight.SemiBold;
        titel.Bind(TextBlock.TextProperty, new Binding("StatusTitel"));
        leiste.Children.Add(titel);

        var text = ErstelleText();
        text.TextWrapping = TextWrapping.Wrap;
        text.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        // Added last, the text fills the space the DockPanel leaves beside the left-docked title,
        // so long messages wrap there.
        leiste.Children.Add(text);

        rahmen.Child = leiste;
        return rahmen;
    }

    private TextBlock ErstelleText()
    {
        return new TextBlock
        {
            FontFamily = (FontFamily)this.FindResource("PsFont")!,
            FontSize = 13,
            Foreground = (IBrush?)this.FindResource("PsBrushTextPrimary")
        };
    }
}
