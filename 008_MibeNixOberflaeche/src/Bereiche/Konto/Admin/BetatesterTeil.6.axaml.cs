/*
 * Builds the card template for a beta-tester entry in the admin account area: a thin status bar
 * above a line showing the remaining time. The bar is a six-pixel grid with a full-width track and
 * three coloured fills stacked on top of it. The item's IstAktiv, Pausiert and Abgelaufen flags
 * choose which fill is shown. Anteil sets how far that fill reaches across, and Restzeit fills the
 * text below.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Threading;
using MibeNix.Diagnose;
using MibeNix.Oberflaeche.Modale;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class BetatesterTeil : UserControl
{
    /// <summary>
    /// Being static, one template instance is shared by every BetatesterTeil. Its function still
    /// builds a fresh StackPanel for each Betatesterkarte, so no controls are shared between cards.
    /// </summary>
    private static readonly IDataTemplate Karte = new FuncDataTemplate<Betatesterkarte>(
        (k, _) => new StackPanel
        {
            Spacing = 6,
            Children =
            {
                new Grid
                {
                    // All four borders share this grid cell and stretch to its full width. If more
                    // than one flag is true, the later border in the list is drawn over the
                    // earlier ones.
                    Height = 6,
                    Margin = new Thickness(0, 6, 0, 0),
                    Children =
                    {
                        new Border
                        {
                            // This is the track, and it has no visibility binding, so it shows
                            // even when no fill is visible. Each fill scales on X around its
                            // left-centre origin: with Anteil at 0.25, the fill covers the left
                            // quarter of the track.
                            CornerRadius = new CornerRadius(2),
                            Background = PsFarben.Hintergrund("PsBrushBorder"),
                        },
                        new Border
                        {
                            CornerRadius = new CornerRadius(2),
                            Background = PsFarben.Hintergrund("PsBrushFahrt"),
                            RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative),
                            [!Visual.IsVisibleProperty] = new Avalonia.Data.Binding(nameof(Betatesterkarte.IstAktiv)),
                            RenderTransform = new ScaleTransform { [!ScaleTransform.ScaleXProperty] = new Avalonia.Data.Binding(nameof(Betatesterkarte.Anteil)) },
                        },
                        new Border
                        {
                            CornerRadius = new CornerRadius(2),
                            Background = PsFarben.Hintergrund("PsBrushPause"),
                            RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative),
                            [!Visual.IsVisibleProperty] = new Avalonia.Data.Binding(nameof(Betatesterkarte.Pausiert)),
                            RenderTransform = new ScaleTransform { [!ScaleTransform.ScaleXProperty] = new Avalonia.Data.Binding(nameof(Betatesterkarte.Anteil)) },
                        },
                        new Border
                        {
                            CornerRadius = new CornerRadius(2),
                            Background = PsFarben.Hintergrund("PsBrushDanger"),
                            RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative),
                            [!Visual.IsVisibleProperty] = new Avalonia.Data.Binding(nameof(Betatesterkarte.Abgelaufen)),
                            RenderTransform = new ScaleTransform { [!ScaleTransform.ScaleXProperty] = new Avalonia.Data.Binding(nameof(Betatesterkarte.Anteil)) },
                        },
                    },
                },
                new TextBlock
                {
                    FontFamily = PsFarben.Schrift("PsFont"),
                    FontSize = PsContrast.Schrift(12, 10, 1.5),
                    Foreground = PsFarben.Hintergrund("PsBrushTextQuiet"),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 2, 0, 0),
                    [!TextBlock.TextProperty] = new Avalonia.Data.Binding(nameof(Betatesterkarte.Restzeit)),
                },
            },
        });
}
