/*
 * Builds the drawing resources for the partnership view: control themes for status dots and framed
 * hint boxes, path geometries for back and forward arrows and a close cross, and a data template
 * for request cards. Brushes are looked up by key through Ressource at the moment each theme is
 * built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    /// <summary>Thema fuer den Statuspunkt; mit der Klasse "frei" in der Fahrtfarbe.</summary>
    private ControlTheme ErzeugeStatuspunktThema()
    {
        var thema = new ControlTheme(typeof(Ellipse));
        thema.Setters.Add(new Setter(Shape.FillProperty, Ressource("PsBrushTextQuiet")));

        // The nested selector matches the same Ellipse once it carries the class "frei" and
        // overrides the default fill.
        var frei = new Style(s => s.Nesting().Class("frei"));
        frei.Setters.Add(new Setter(Shape.FillProperty, Ressource("PsBrushFahrt")));
        thema.Children.Add(frei);

        return thema;
    }

    /// <summary>Thema fuer die gerahmten Hinweiskaesten.</summary>
    private ControlTheme ErzeugeKastenThema()
    {
        var thema = new ControlTheme(typeof(Border));
        // Only the top margin is set, so stacked boxes keep 12 units of space above them.
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 12, 0, 0)));
        thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(12, 10, 12, 10)));
        thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(10)));
        thema.Setters.Add(new Setter(Border.BackgroundProperty, Ressource("PsBrushInputBg")));
        thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        thema.Setters.Add(new Setter(Border.BorderBrushProperty, Ressource("PsBrushBorder")));
        return thema;
    }

    /// <summary>Pfeil nach links.</summary>
    private static Geometry ErzeugePfeilZurueck() =>
        StreamGeometry.Parse("M 20,12 H 6 M 11,7 L 6,12 L 11,17");

    /// <summary>Pfeil nach rechts.</summary>
    private static Geometry ErzeugePfeilVor() =>
        StreamGeometry.Parse("M 4,12 H 18 M 13,7 L 18,12 L 13,17");

    /// <summary>Kreuz zum Schliessen.</summary>
    private static Geometry ErzeugeSchliessenKreuz() =>
        StreamGeometry.Parse("M 6,6 L 18,18 M 18,6 L 6,18");

    /// <summary>Vorlage fuer die Partneranfragekarten.</summary>
    private IDataTemplate ErzeugeAnfragekartenVorlage() =>
        new FuncDataTemplate<PartneranfragekarteViewModel>((_, _) => ErzeugeAnfragekarte());

    /// <summary>
    /// Searches this control's resource scope first and falls back to the application's resources,
    /// returning null when neither holds the key.
    /// </summary>
    private object? Ressource(string schluessel) =>
        this.TryFindResource(schluessel, out var wert)
            ? wert
            : Application.Current?.FindResource(schluessel);
}
