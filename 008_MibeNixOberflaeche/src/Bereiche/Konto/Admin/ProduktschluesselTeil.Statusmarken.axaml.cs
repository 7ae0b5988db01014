/*
 * Builds, in code, a template that shows a Schluesselpruefung's Titel as a small bordered badge.
 * Four badges share one Grid cell, each with its own pair of brushes. Each badge's visibility is
 * bound to a different flag on the item, so those flags decide which badges show; any that are
 * visible overlap.
 */
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

using MibeNix.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using System.Runtime.InteropServices;

public partial class ProduktschluesselTeil : UserControl {
    /// <summary>
    /// The factory ignores its arguments, because each badge binds through the DataContext of the
    /// item being shown.
    /// </summary>
    private static FuncDataTemplate<Schluesselpruefung> ErstelleStatusVorlage() =>
        new((_, _) => {
            var raster = new Grid { VerticalAlignment = VerticalAlignment.Center };
            raster.Children.Add(ErstelleStatusMarke("IstGruen", "PsBrushFahrtRand", "PsBrushFahrt"));
            raster.Children.Add(ErstelleStatusMarke("IstGelb", "PsBrushPauseRand", "PsBrushPause"));
            raster.Children.Add(ErstelleStatusMarke("IstCyan", "PsBrushAccent", "PsBrushAccentBright"));
            raster.Children.Add(ErstelleStatusMarke("IstRot", "PsBrushDangerRand", "PsBrushDanger"));
            return raster;
        });

    private static Border ErstelleStatusMarke(string sichtbarkeitsPfad, string randPinsel, string textPinsel) {
        var text = new TextBlock { FontSize = 11 };
        // Font and brushes are looked up as resources, so they follow theme changes after the
        // template is built.
        text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("PsFont"));
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable(textPinsel));
        text.Bind(TextBlock.TextProperty, new Binding("Titel"));

        var marke = new Border {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1),
            BorderThickness = new Thickness(1),
            Child = text
        };
        marke.Bind(Border.BorderBrushProperty, marke.GetResourceObservable(randPinsel));
        // The visibility path is passed in by the caller.
        marke.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeitsPfad));
        return marke;
    }
}
