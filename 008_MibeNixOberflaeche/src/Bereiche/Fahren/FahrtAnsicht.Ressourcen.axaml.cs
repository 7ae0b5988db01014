/*
 * Supplies resource objects for the trip view: two static factories return fresh Linienende and
 * Fahrtmass instances, and an instance method builds a TextBlock control theme for measured
 * values. That theme inherits from the "PsMessname" theme and looks up its brushes with
 * FindResource, so it has to be built where those resources can be reached from this control.
 */
using MibeNix.Fahrt;
using Microsoft.Extensions.DependencyInjection;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    private static Linienende ErstelleLinienende() => new Linienende();

    private static Fahrtmass ErstelleFahrtmass() => new Fahrtmass();

    private ControlTheme ErstelleMesswertThema()
    {
        var thema = new ControlTheme(typeof(TextBlock))
        {
            BasedOn = (ControlTheme?)this.FindResource("PsMessname")
        };
        // These fixed setters override whatever size, weight and alignment the inherited
        // "PsMessname" theme sets.
        thema.Setters.Add(new Setter(TextBlock.FontSizeProperty, 13d));
        thema.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
        thema.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        thema.Setters.Add(new Setter(TextBlock.ForegroundProperty, this.FindResource("PsBrushAccentBright")));

        // Nesting() makes the class selector match the themed TextBlock itself, so adding the
        // "beladen" class swaps the accent brush for the pause brush.
        var beladen = new Style(x => x.Nesting().Class("beladen"));
        beladen.Setters.Add(new Setter(TextBlock.ForegroundProperty, this.FindResource("PsBrushPause")));
        thema.Children.Add(beladen);

        // Works the same way for the "faehrt" class, which switches the text to the trip brush.
        var faehrt = new Style(x => x.Nesting().Class("faehrt"));
        faehrt.Setters.Add(new Setter(TextBlock.ForegroundProperty, this.FindResource("PsBrushFahrt")));
        thema.Children.Add(faehrt);

        return thema;
    }
}
