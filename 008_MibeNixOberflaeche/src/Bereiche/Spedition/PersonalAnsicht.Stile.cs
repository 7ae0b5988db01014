/*
 * Builds the Avalonia control themes and icon geometries that the personnel view's styling is
 * assembled from, all in code rather than markup. Each Erstelle method returns a new ControlTheme
 * whose brushes, fonts and focus visual come from StatischeRessource, so the named resources must
 * be reachable when a theme is built. The geometry helpers parse path data into StreamGeometry
 * objects on demand. The button theme adds nested styles for the hover and disabled states on top
 * of its base setters.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition
{
    public partial class PersonalAnsicht : UserControl
    {
        /// <summary>
        /// Resolves a resource key once, like a static lookup: the value is copied into whatever
        /// setter asks for it, so replacing the resource later does not change themes already
        /// built.
        /// </summary>
        private object? StatischeRessource(string schluessel)
        {
            // The control's own lookup is tried first, so a key defined on the view or its
            // ancestors takes precedence over an application-wide one.
            if (this.TryFindResource(schluessel, out var wert))
                return wert;
            // Falls back to the application resources, which covers calls made before the view is
            // attached to a tree that can reach them.
            if (Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out wert))
                return wert;
            // A missing key stops theme construction with an exception rather than yielding a
            // setter with a null value.
            throw new KeyNotFoundException($"Static resource '{schluessel}' not found.");
        }

        /// <summary>
        /// Derives a label theme from the existing PsMessname theme and only adds a 5-unit bottom
        /// margin, so font and colour come from the base.
        /// </summary>
        private ControlTheme ErstelleFeldBeschriftungStil()
        {
            // The cast throws if PsMessname resolves to something other than a ControlTheme, and a
            // null value leaves the theme without a base.
            return new ControlTheme(typeof(TextBlock))
            {
                BasedOn = (ControlTheme?)StatischeRessource("PsMessname"),
                Setters =
                {
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 5))
                }
            };
        }

        /// <summary>
        /// Each geometry helper parses its path string on every call and so returns a new
        /// StreamGeometry instance each time, typed as object.
        /// </summary>
        private static object PersonenGeometrie() =>
            StreamGeometry.Parse("M 9,11 A 3.5,3.5 0 1 0 9,4 A 3.5,3.5 0 0 0 9,11 Z M 2.5,20 C 2.5,16.4 5.4,13.5 9,13.5 C 12.6,13.5 15.5,16.4 15.5,20 M 16,4.5 A 3.5,3.5 0 0 1 16,11 M 18,13.8 C 20.1,14.6 21.5,16.8 21.5,19.5");

        private static object SchildGeometrie() =>
            StreamGeometry.Parse("M 12,3 L 5,6 V 12 C 5,16.4 8,19.6 12,21 C 16,19.6 19,16.4 19,12 V 6 Z");

        private static object KarteGeometrie() =>
            StreamGeometry.Parse("M 3,7 H 21 V 19 H 3 Z M 3,11 H 21 M 7,15 H 11");

        private static object TachoGeometrie() =>
            StreamGeometry.Parse("M 4,16 A 8,8 0 1 1 20,16 M 12,16 L 16,11");

        private static object AbmeldenGeometrie() =>
            StreamGeometry.Parse("M 14,4 H 19 V 20 H 14 M 10,8 L 6,12 L 10,16 M 6,12 H 17");

        private static object SchlossGeometrie() =>
            StreamGeometry.Parse("M 6,11 H 18 V 20 H 6 Z M 8.5,11 V 8 A 3.5,3.5 0 0 1 15.5,8 V 11");

        private static object PlusGeometrie() =>
            StreamGeometry.Parse("M 12,5 V 19 M 5,12 H 19");

        private static object PfeilHochGeometrie() =>
            StreamGeometry.Parse("M 12,19 V 5 M 6,11 L 12,5 L 18,11");

        private static object PfeilRunterGeometrie() =>
            StreamGeometry.Parse("M 12,5 V 19 M 6,13 L 12,19 L 18,13");

        private static object BriefGeometrie() =>
            StreamGeometry.Parse("M 3,6 H 21 V 18 H 3 Z M 3,7 L 12,13 L 21,7");

        private static object SucheGeometrie() =>
            StreamGeometry.Parse("M 11,18 A 7,7 0 1 0 11,4 A 7,7 0 0 0 11,18 Z M 20,20 L 16,16");

        private static object PersonGeometrie() =>
            StreamGeometry.Parse("M 12,11 A 4,4 0 1 0 12,3 A 4,4 0 0 0 12,11 Z M 4,21 C 4,16.6 7.6,13 12,13 C 16.4,13 20,16.6 20,21");

        /// <summary>
        /// Stroke-only icon theme: no fill is set, so the paths render as outlines in the accent
        /// brush.
        /// </summary>
        private ControlTheme ErstelleSymbolStil()
        {
            return new ControlTheme(typeof(Avalonia.Controls.Shapes.Path))
            {
                Setters =
                {
                    new Setter(Layoutable.WidthProperty, 16d),
                    new Setter(Layoutable.HeightProperty, 16d),
                    new Setter(Avalonia.Controls.Shapes.Shape.StretchProperty, Stretch.Uniform),
                    new Setter(Avalonia.Controls.Shapes.Shape.StrokeThicknessProperty, 1.6),
                    new Setter(Avalonia.Controls.Shapes.Shape.StrokeLineCapProperty, PenLineCap.Round),
                    new Setter(Avalonia.Controls.Shapes.Shape.StrokeJoinProperty, PenLineJoin.Round),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(Avalonia.Controls.Shapes.Shape.StrokeProperty, StatischeRessource("PsBrushAccent"))
                }
            };
        }

        /// <summary>
        /// Card container with 16-unit rounded corners and padding; the 12-unit top margin spaces
        /// out cards stacked vertically.
        /// </summary>
        private ControlTheme ErstelleKartenRahmenStil()
        {
            return new ControlTheme(typeof(Border))
            {
                Setters =
                {
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(16)),
                    new Setter(Decorator.PaddingProperty, new Thickness(16)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 12, 0, 0)),
                    new Setter(Border.BackgroundProperty, StatischeRessource("PsBrushInputBg")),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Border.BorderBrushProperty, StatischeRessource("PsBrushBorder"))
                }
            };
        }

        /// <summary>
        /// The 8-unit left margin and centred vertical alignment leave room for an element placed
        /// before the title in the same row.
        /// </summary>
        private ControlTheme ErstelleKartenTitelStil()
        {
            return new ControlTheme(typeof(TextBlock))
            {
                Setters =
                {
                    new Setter(TextBlock.FontFamilyProperty, StatischeRessource("PsFont")),
                    new Setter(TextBlock.FontSizeProperty, 14d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(Layoutable.MarginProperty, new Thickness(8, 0, 0, 0)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(TextBlock.ForegroundProperty, StatischeRessource("PsBrushTextPrimary"))
                }
            };
        }

        /// <summary>
        /// Button theme assembled from base setters plus two nested styles; the template comes from
        /// ErstelleKnopfVorlage.
        /// </summary>
        private ControlTheme ErstelleKnopfStil()
        {
            // Matches a Border named "Rand" inside the button's template while the pointer is over
            // the button, switching only its border brush to the accent colour.
            var ueberfahren = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Rand"))
            {
                Setters =
                {
                    new Setter(Border.BorderBrushProperty, StatischeRessource("PsBrushAccent"))
                }
            };

            // When the button is disabled only that templated border is dimmed to 35% opacity, not
            // the whole button, so the effect depends on what the template places inside "Rand".
            var gesperrt = new Style(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("Rand"))
            {
                Setters =
                {
                    new Setter(Visual.OpacityProperty, 0.35)
                }
            };

            // Height is fixed at 34 and horizontal padding at 14, so content taller than the
            // height is not accommodated by growing the button.
            return new ControlTheme(typeof(Button))
            {
                Setters =
                {
                    new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                    new Setter(TemplatedControl.ForegroundProperty, StatischeRessource("PsBrushTextPrimary")),
                    new Setter(TemplatedControl.FontFamilyProperty, StatischeRessource("PsFont")),
                    new Setter(TemplatedControl.FontSizeProperty, 12.5),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(Layoutable.HeightProperty, 34d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 0, 14, 0)),
                    new Setter(Control.FocusAdornerProperty, StatischeRessource("PsFocusVisual")),
                    new Setter(TemplatedControl.TemplateProperty, ErstelleKnopfVorlage())
                },
                Children =
                {
                    ueberfahren,
                    gesperrt
                }
            };
        }
    }
}
