/*
 * Builds a status badge in code: a grid with five bordered text badges that all show the same
 * StatusText from the data context, each visible only while its own boolean property is true.
 * Colours and font come from resource observables, so they follow theme or resource changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class BetatesterTeil : UserControl
{
    private static Control ErstelleStatusAnzeige()
    {
        // All five badges share one grid cell, so the visibility bindings decide which one
        // appears; if several flags are true, later children draw over earlier ones.
        var raster = new Grid { VerticalAlignment = VerticalAlignment.Center };
        raster.Children.Add(ErstelleAbzeichen("PsBrushFahrtRand", "PsBrushFahrt", "IstAktiv"));
        raster.Children.Add(ErstelleAbzeichen("PsBrushPauseRand", "PsBrushPause", "IstPausiert"));
        raster.Children.Add(ErstelleAbzeichen("PsBrushAccent", "PsBrushAccentBright", "IstEingeladen"));
        raster.Children.Add(ErstelleAbzeichen("PsBrushDangerRand", "PsBrushDanger", "IstGesperrt"));
        raster.Children.Add(ErstelleAbzeichen("PsBrushBorder", "PsBrushTextQuiet", "IstUnbekannt"));
        return raster;
    }

    private static Border ErstelleAbzeichen(string randPinsel, string textPinsel, string sichtbarkeitsPfad)
    {
        var text = new TextBlock { FontSize = 11 };
        text.Bind(TextBlock.FontFamilyProperty, text.GetResourceObservable("PsFont"));
        text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable(textPinsel));
        // The path resolves against the inherited DataContext, so every badge shows the same text.
        text.Bind(TextBlock.TextProperty, new Binding("StatusText"));

        var rahmen = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 1),
            BorderThickness = new Thickness(1),
            Child = text
        };
        rahmen.Bind(Border.BorderBrushProperty, rahmen.GetResourceObservable(randPinsel));
        // Visibility is bound to the given boolean path.
        rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeitsPfad));
        return rahmen;
    }
}
