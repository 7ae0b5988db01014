/*
 * Builds four Avalonia control themes in code for the partnership view: connection lines, canvas
 * placement of items, and a matching status badge border and text. Each builder sets base values
 * and then adds nested styles keyed on a style class of the themed control itself, so giving a
 * control one of those classes overrides the base values. Brushes, the font and display texts come
 * from the passed service provider, so that provider must be able to resolve every key used here.
 */
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
using System;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
public partial class PartnerschaftAnsicht : Avalonia.Controls.UserControl
{
    /// <summary>
    /// With no class a line is a thin, quiet, 60 % opaque stroke. "Karte" makes it thick,
    /// accent-coloured and fully opaque. "Halb" makes it dashed in the pause brush. "Anfrage"
    /// changes only the dash and opacity, so it keeps the base brush and thickness.
    /// </summary>
    private static ControlTheme ErstelleVerbindungslinienThema(IServiceProvider dienste)
    {
        ControlTheme thema = new ControlTheme();
        thema.TargetType = typeof(Line);
        thema.Add(new Setter(Shape.StrokeProperty, Ressource(dienste, "PsBrushTextQuiet")));
        thema.Add(new Setter(Shape.StrokeThicknessProperty, 1.5));
        thema.Add(new Setter(Visual.OpacityProperty, 0.6));

        Style karte = new Style();
        karte.Selector = Verschachtelt("Karte");
        karte.Add(new Setter(Shape.StrokeProperty, Ressource(dienste, "PsBrushAccent")));
        karte.Add(new Setter(Shape.StrokeThicknessProperty, 2.5));
        karte.Add(new Setter(Visual.OpacityProperty, 1d));
        thema.Add(karte);

        Style halb = new Style();
        halb.Selector = Verschachtelt("Halb");
        halb.Add(new Setter(Shape.StrokeProperty, Ressource(dienste, "PsBrushPause")));
        halb.Add(new Setter(Shape.StrokeThicknessProperty, 2d));
        // Dash lengths scale with stroke thickness, so at thickness 2 this gives 6 units drawn and
        // 5 units left blank.
        halb.Add(new Setter(Shape.StrokeDashArrayProperty, new AvaloniaList<double> { 3d, 2.5 }));
        halb.Add(new Setter(Visual.OpacityProperty, 1d));
        thema.Add(halb);

        Style anfrage = new Style();
        anfrage.Selector = Verschachtelt("Anfrage");
        anfrage.Add(new Setter(Shape.StrokeDashArrayProperty, new AvaloniaList<double> { 2d, 3d }));
        anfrage.Add(new Setter(Visual.OpacityProperty, 0.45));
        thema.Add(anfrage);

        return thema;
    }

    /// <summary>
    /// Binds Canvas.Left and Canvas.Top to the X and Y of the presenter's data context. These
    /// attached properties place the item only when the presenter's parent is a Canvas.
    /// </summary>
    private static ControlTheme ErstellePositionsThema()
    {
        ControlTheme thema = new ControlTheme();
        thema.TargetType = typeof(ContentPresenter);
        thema.Add(new Setter(Canvas.LeftProperty, new Binding("X")));
        thema.Add(new Setter(Canvas.TopProperty, new Binding("Y")));
        return thema;
    }

    /// <summary>
    /// Padding of 10 left and right and 3 top and bottom, with left alignment, keeps the badge as
    /// wide as its text rather than stretching it.
    /// </summary>
    private static ControlTheme ErstelleStatusRahmenThema(IServiceProvider dienste)
    {
        ControlTheme thema = new ControlTheme();
        thema.TargetType = typeof(Border);
        thema.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(4d, 4d, 4d, 4d)));
        thema.Add(new Setter(Decorator.PaddingProperty, new Thickness(10d, 3d, 10d, 3d)));
        thema.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left));
        thema.Add(new Setter(Border.BackgroundProperty, Ressource(dienste, "PsBrushInputBg")));

        // "eigene" and "partner" share the same pause tint, while "beide" uses the trip tint. With
        // none of the three classes, the input background set above stays.
        Style eigene = new Style();
        eigene.Selector = Verschachtelt("eigene");
        eigene.Add(new Setter(Border.BackgroundProperty, Ressource(dienste, "PsBrushPauseZart")));
        thema.Add(eigene);

        Style partner = new Style();
        partner.Selector = Verschachtelt("partner");
        partner.Add(new Setter(Border.BackgroundProperty, Ressource(dienste, "PsBrushPauseZart")));
        thema.Add(partner);

        Style beide = new Style();
        beide.Selector = Verschachtelt("beide");
        beide.Add(new Setter(Border.BackgroundProperty, Ressource(dienste, "PsBrushFahrtZart")));
        thema.Add(beide);

        return thema;
    }

    /// <summary>
    /// The text and its colour follow the same three classes as the border theme. With no class it
    /// reads "Nicht auf der Karte". "eigene" and "partner" both show "Wartet auf Zustimmung", and
    /// "beide" shows "Auf der Karte". A Text value set locally on the TextBlock would outrank these
    /// style setters.
    /// </summary>
    private static ControlTheme ErstelleStatusTextThema(IServiceProvider dienste)
    {
        ControlTheme thema = new ControlTheme();
        thema.TargetType = typeof(TextBlock);
        thema.Add(new Setter(TextBlock.FontFamilyProperty, Ressource(dienste, "PsFont")));
        thema.Add(new Setter(TextBlock.FontSizeProperty, 11.5));
        thema.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
        thema.Add(new Setter(TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushTextQuiet")));
        thema.Add(new Setter(TextBlock.TextProperty, Text(dienste, "Nicht auf der Karte")));

        Style eigene = new Style();
        eigene.Selector = Verschachtelt("eigene");
        eigene.Add(new Setter(TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushPause")));
        eigene.Add(new Setter(TextBlock.TextProperty, Text(dienste, "Wartet auf Zustimmung")));
        thema.Add(eigene);

        Style partner = new Style();
        partner.Selector = Verschachtelt("partner");
        partner.Add(new Setter(TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushPause")));
        partner.Add(new Setter(TextBlock.TextProperty, Text(dienste, "Wartet auf Zustimmung")));
        thema.Add(partner);

        Style beide = new Style();
        beide.Selector = Verschachtelt("beide");
        beide.Add(new Setter(TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushFahrt")));
        beide.Add(new Setter(TextBlock.TextProperty, Text(dienste, "Auf der Karte")));
        thema.Add(beide);

        return thema;
    }

    private static Selector Verschachtelt(string klasse)
    {
        // Selectors.Nesting(null) is the "^" nesting selector, so the result equals "^.klasse" and
        // matches the themed control only while it carries that class.
        return Selectors.Class(Selectors.Nesting(null), klasse);
    }

    private static object Ressource(IServiceProvider dienste, string schluessel)
    {
        // The resource is resolved once, when the theme is built. Later changes to that resource
        // do not reach the setter.
        return new StaticResourceExtension(schluessel).ProvideValue(dienste);
    }

    private static object Text(IServiceProvider dienste, string schluessel)
    {
        return new TextExtension(schluessel).ProvideValue(dienste);
    }
}
