/*
 * Builds data templates for Abokarte items that show a small status chip. Each template places
 * several badges in a single Grid cell with no row or column definitions, so they overlap, and
 * each badge's visibility is bound to its own path on the item. ErstelleStatusmarke builds each
 * badge as a bordered TextBlock, taking brushes and the font from resources found when the
 * template runs.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Admin-Abo-Uebersicht als User-Control.
/// </summary>
public partial class AbosTeil : UserControl
{
    /// <summary>
    /// Four badges here; each uses the default text path "Overlaytext".
    /// </summary>
    private IDataTemplate OverlaychipVorlage() =>
        new FuncDataTemplate<Abokarte>((_, _) =>
        {
            var raster = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Badge order is also stacking order, so if more than one visibility path is true at
            // once, the later badge is drawn over the earlier one.
            raster.Children.Add(ErstelleStatusmarke("PsBrushFahrtRand", "PsBrushFahrt", "OverlayGruen"));
            raster.Children.Add(ErstelleStatusmarke("PsBrushAccent", "PsBrushAccentBright", "OverlayCyan"));
            raster.Children.Add(ErstelleStatusmarke("PsBrushPauseRand", "PsBrushPause", "OverlayGelb"));
            raster.Children.Add(ErstelleStatusmarke("PsBrushBorder", "PsBrushTextQuiet", "OverlayGrau"));
            return raster;
        });

    /// <summary>Der Handychip: fünf Marken in einer Zelle, je nach Handyart leuchtet eine.</summary>
    private IDataTemplate HandychipVorlage() =>
        new FuncDataTemplate<Abokarte>((_, _) => new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Children =
            {
                ErstelleStatusmarke("PsBrushFahrtRand", "PsBrushFahrt", "HandyGruen", "Handytext"),
                ErstelleStatusmarke("PsBrushAccent", "PsBrushAccentBright", "HandyCyan", "Handytext"),
                ErstelleStatusmarke("PsBrushPauseRand", "PsBrushPause", "HandyGelb", "Handytext"),
                ErstelleStatusmarke("PsBrushDangerRand", "PsBrushDanger", "HandyRot", "Handytext"),
                ErstelleStatusmarke("PsBrushBorder", "PsBrushTextQuiet", "HandyGrau", "Handytext")
            }
        });

    private Border ErstelleStatusmarke(string randSchluessel, string textSchluessel, string sichtbarPfad, string textPfad = "Overlaytext")
    {
        var marke = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1, 8, 1),
            BorderThickness = new Thickness(1)
        };
        // FindResource searches from this control, so the keys must be reachable from it; a
        // missing key or a non-brush value leaves the border brush unset.
        if (this.FindResource(randSchluessel) is IBrush rand)
            marke.BorderBrush = rand;
        // The path is resolved against the badge's DataContext, which inside the template is the
        // Abokarte item.
        marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarPfad));

        var text = new TextBlock();
        if (this.FindResource("PsFont") is FontFamily schrift)
            text.FontFamily = schrift;
        // The size is fixed here, unlike the font, which comes from the "PsFont" resource when
        // present.
        text.FontSize = 11;
        if (this.FindResource(textSchluessel) is IBrush vordergrund)
            text.Foreground = vordergrund;
        // Every badge of a chip binds the same text path, so the visible badge differs only by colour, not
        // by text.
        text.Bind(TextBlock.TextProperty, new Binding(textPfad));

        marke.Child = text;
        return marke;
    }
}
