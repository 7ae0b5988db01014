/*
 * Builds, in code, the vehicle-status share bar and the company-note template for SpeditionenTeil.
 * BaueAnteilsBalken stacks a grey track and five colored segments in one grid cell. Each segment
 * from BaueSegment scales its width to a share bound on its own data context. Pinsel looks up
 * brushes by key.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Der Anteilsbalken der Fahrzeugstände (Panne, Werkstatt, Miete, frei, Fahrt) und die
/// Vorlage der Firmenhinweise.</summary>
public partial class SpeditionenTeil : UserControl
{
    /// <summary>Schmaler Anteilsbalken: graue Spur, darüber fünf farbige Segmente,
    /// jedes von links aus horizontal auf seinen gebundenen Anteil skaliert.</summary>
    private Grid BaueAnteilsBalken()
    {
        var balken = new Grid
        {
            Height = 8d,
            Margin = new Thickness(0d, 10d, 0d, 0d)
        };

        // All children share the grid's single cell, so the track is added first to lie beneath,
        // and each later segment draws over earlier ones.
        balken.Children.Add(new Border
        {
            CornerRadius = new CornerRadius(2d),
            Background = Pinsel("PsBrushBorder")
        });
        balken.Children.Add(BaueSegment("PsBrushDanger", "BisPanne"));
        balken.Children.Add(BaueSegment("PsBrushPause", "BisWerkstatt"));
        balken.Children.Add(BaueSegment("Amber", "BisMiete"));
        balken.Children.Add(BaueSegment("Silberbalken", "BisFrei"));
        balken.Children.Add(BaueSegment("PsBrushFahrt", "BisFahrt"));

        return balken;
    }

    private Border BaueSegment(string pinselSchluessel, string anteil)
    {
        var segment = new Border
        {
            CornerRadius = new CornerRadius(2d),
            Background = Pinsel(pinselSchluessel),
            RenderTransformOrigin = new RelativePoint(0d, 0.5, RelativeUnit.Relative)
        };

        // The transform is outside the visual tree, so the binding uses the segment as source and
        // reads its inherited DataContext; a share of 0.25 draws a quarter width, anchored left.
        var skalierung = new ScaleTransform();
        skalierung.Bind(ScaleTransform.ScaleXProperty, new Binding("DataContext." + anteil) { Source = segment });
        segment.RenderTransform = skalierung;

        return segment;
    }

    /// <summary>Vorlage für einen einzelnen Eintrag der Firmenhinweise.</summary>
    private static DataTemplate BaueHinweisVorlage() => new DataTemplate
    {
        DataType = typeof(Firmenhinweis),
        Content = (Func<IServiceProvider, object>)BaueHinweisZeile
    };

    /// <summary>
    /// Checks this control's resources before the application's; yields null if neither has the key
    /// or it is no brush.
    /// </summary>
    private IBrush? Pinsel(string schluessel) =>
        (this.FindResource(schluessel) ?? Application.Current?.FindResource(schluessel)) as IBrush;
}
