/*
 * Builds the maintenance view, and a nested set of static factory methods that create its helper
 * controls, icon geometries and control themes in code. The constructor only loads the control's
 * markup. The icon geometries are drawn by `Path` elements that take the symbol theme, which sizes
 * them and takes their stroke colour from the nearest templated ancestor. Tabs are `RadioButton`s
 * whose theme supplies a template built by `ErstelleReiterRahmen` and state styles for hover and
 * checked. The list-tab theme layers its own size, alignment and template on top of the tab theme.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using CompiledAvaloniaXaml;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using System.Linq;
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
public partial class WartungAnsicht : UserControl
{
    public WartungAnsicht()
    {
        // `InitializeComponent` is generated from the paired `.axaml` file and builds the visual
        // tree declared there.
        this.InitializeComponent();
    }

    private static partial class XamlVorlagen
    {
        public static object ErstelleTeilebild() => new Teilebild();

        public static object ErstelleFahrzeugbildwahl() => new Fahrzeugbildwahl();

        public static object ErstelleFuellbreite() => new Fuellbreite();

        /// <summary>
        /// Each symbol is parsed from path markup on every call. Its raw coordinates are scaled to
        /// the icon box by the `Stretch.Uniform` setter in `ErstelleSymbolThema`, so editing a path
        /// needs no size change elsewhere.
        /// </summary>
        public static Geometry ErstelleWerkzeugSymbol() =>
            StreamGeometry.Parse("M 14.5,6.5 A 4,4 0 0 0 9.2,11.8 L 4,17 L 7,20 L 12.2,14.8 A 4,4 0 0 0 17.5,9.5 L 15,12 L 12.5,11.5 L 12,9 Z");

        public static Geometry ErstelleTabellenSymbol() =>
            StreamGeometry.Parse("M 4,4 V 20 M 20,4 V 20 M 4,9 H 20 M 4,14 H 20 M 4,19 H 20");

        public static Geometry ErstelleInfoSymbol() =>
            StreamGeometry.Parse("M 12,21 A 9,9 0 1 0 12,3 A 9,9 0 0 0 12,21 Z M 12,11 V 16 M 12,8 V 8.1");

        public static Geometry ErstelleHakenSymbol() =>
            StreamGeometry.Parse("M 5,12.5 L 10,17 L 19,7.5");

        public static Geometry ErstelleLastwagenSymbol() =>
            StreamGeometry.Parse("M 3,16.5 H 4.5 M 3,16.5 V 7 H 13 V 16.5 M 13,10 H 17.2 L 20,13.2 V 16.5 H 18.5 M 8.5,16.5 H 14.5 M 6,19 A 2.2,2.2 0 1 0 6,14.6 A 2.2,2.2 0 0 0 6,19 Z M 17,19 A 2.2,2.2 0 1 0 17,14.6 A 2.2,2.2 0 0 0 17,19 Z");

        public static Geometry ErstelleHandSymbol() =>
            StreamGeometry.Parse("M 7,11 V 5 A 1.5,1.5 0 0 1 10,5 V 10 M 10,10 V 4 A 1.5,1.5 0 0 1 13,4 V 10 M 13,10 V 5 A 1.5,1.5 0 0 1 16,5 V 12 M 16,11 A 1.5,1.5 0 0 1 19,11 V 14 A 7,7 0 0 1 12,21 H 11 A 6,6 0 0 1 6,18 L 3.5,14 A 1.5,1.5 0 0 1 6,12.4 L 7,14");

        public static Geometry ErstelleTauschSymbol() =>
            StreamGeometry.Parse("M 4,7 H 17 L 14,4 M 20,17 H 7 L 10,20");

        /// <summary>
        /// Theme for `Path` icons: a fixed 16×16 box, uniform scaling, and round caps and joins at
        /// a 1.6 stroke.
        /// </summary>
        public static ControlTheme ErstelleSymbolThema()
        {
            var thema = new ControlTheme(typeof(Avalonia.Controls.Shapes.Path));
            thema.Setters.Add(new Setter(Layoutable.WidthProperty, 16d));
            thema.Setters.Add(new Setter(Layoutable.HeightProperty, 16d));
            thema.Setters.Add(new Setter(Shape.StretchProperty, Stretch.Uniform));
            thema.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 1.6));
            thema.Setters.Add(new Setter(Shape.StrokeLineCapProperty, PenLineCap.Round));
            thema.Setters.Add(new Setter(Shape.StrokeJoinProperty, PenLineJoin.Round));
            thema.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
            // The stroke follows the `Foreground` of the closest `TemplatedControl` ancestor. For
            // example, an icon inside a tab turns `PsBrushTextPrimary` on hover and
            // `PsBrushAccentBright` when checked without any colour of its own.
            thema.Setters.Add(new Setter(Shape.StrokeProperty, new Binding("Foreground")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TemplatedControl) }
            }));
            return thema;
        }

        /// <summary>
        /// Card look for `Border`: 18 padding, 22 corner radius and a 1-pixel outline.
        /// </summary>
        public static ControlTheme ErstelleKartenThema()
        {
            var thema = new ControlTheme(typeof(Border));
            thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(18, 18, 18, 18)));
            thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(22, 22, 22, 22)));
            // Dynamic resources are resolved at runtime and update when the resource changes, so
            // the card follows palette switches.
            thema.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PsBrushSurface")));
            thema.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1)));
            thema.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("PsBrushBorder")));
            return thema;
        }

        /// <summary>
        /// Input-field look for `Border`. Unlike the card theme, it sets no border brush or
        /// thickness.
        /// </summary>
        public static ControlTheme ErstelleFeldThema()
        {
            var thema = new ControlTheme(typeof(Border));
            thema.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(12, 10, 12, 10)));
            thema.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(12, 12, 12, 12)));
            thema.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PsBrushInputBg")));
            return thema;
        }

        /// <summary>
        /// Base tab theme for `RadioButton`: quiet text by default, a hand cursor, semibold 14, and
        /// a template built in code.
        /// </summary>
        public static ControlTheme ErstelleReiterThema()
        {
            var thema = new ControlTheme(typeof(RadioButton));
            thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
            thema.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("PsBrushTextQuiet")));
            thema.Setters.Add(new Setter(TemplatedControl.FontFamilyProperty, new DynamicResourceExtension("PsFont")));
            thema.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 14d));
            thema.Setters.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
            thema.Setters.Add(new Setter(Control.FocusAdornerProperty, new DynamicResourceExtension("PsFocusVisual")));
            // The template factory runs once for each `RadioButton` that gets templated, giving
            // each its own `Rand` border.
            thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<RadioButton>(ErstelleReiterRahmen)));

            // `Nesting(null)` refers to the control the theme is applied to, so this style matches
            // a tab while the pointer is over it.
            var zeigerDarueber = new Style(x => Selectors.Nesting(null).Class(":pointerover"));
            zeigerDarueber.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("PsBrushTextPrimary")));
            thema.Children.Add(zeigerDarueber);

            var gewaehlt = new Style(x => Selectors.Nesting(null).Class(":checked"));
            gewaehlt.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("PsBrushAccentBright")));
            thema.Children.Add(gewaehlt);

            // Reaches into the template for the `Border` named `Rand`. The highlight depends on
            // that exact name being registered in the template, so renaming it silently drops the
            // checked background.
            var gewaehlterRand = new Style(x => Selectors.Nesting(null).Class(":checked").Template().OfType(typeof(Border)).Name("Rand"));
            gewaehlterRand.Setters.Add(new Setter(Border.BackgroundProperty, new DynamicResourceExtension("PsBrushReiterAktiv")));
            thema.Children.Add(gewaehlterRand);

            return thema;
        }

        /// <summary>
        /// Builds the visual tree of a tab: a rounded `Border` holding a centred
        /// `ContentPresenter`.
        /// </summary>
        private static Control ErstelleReiterRahmen(RadioButton reiter, INameScope namen)
        {
            var rand = new Border { Name = "Rand" };
            namen.Register("Rand", rand);
            // Values are set at template priority. The `:checked` style above can therefore
            // replace the transparent background, while the theme's ordinary setters do not
            // override these values.
            rand.SetValue(Layoutable.HeightProperty, 42d, BindingPriority.Template);
            rand.SetValue(Decorator.PaddingProperty, new Thickness(22, 0, 22, 0), BindingPriority.Template);
            rand.SetValue(Border.CornerRadiusProperty, new CornerRadius(8, 8, 8, 8), BindingPriority.Template);
            // A transparent brush rather than none keeps the whole 42-high strip hit-testable, so
            // clicks on the padding still toggle the tab.
            rand.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent), BindingPriority.Template);

            var inhalt = new ContentPresenter();
            rand.Child = inhalt;
            // `PART_ContentPresenter` is the name content controls look up to find their
            // presenter, so it is both set and registered in the name scope.
            inhalt.Name = "PART_ContentPresenter";
            namen.Register("PART_ContentPresenter", inhalt);
            inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            // Passing `Foreground` through lets the label take the hover and checked colours from
            // the theme styles.
            inhalt.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            inhalt.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            return rand;
        }

        /// <summary>
        /// Theme for smaller list tabs. It keeps the base cursor, font, focus visual and state
        /// styles, but uses 12.5 text, stretched content and its own template. The base `Rand`
        /// highlight applies only if that template contains a `Border` named `Rand`.
        /// </summary>
        public static ControlTheme ErstelleListenReiterThema()
        {
            var thema = new ControlTheme(typeof(RadioButton))
            {
                BasedOn = ErstelleReiterThema()
            };
            thema.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12.5));
            thema.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<RadioButton>(ErstelleListenReiterRahmen)));
            return thema;
        }
    }
}
