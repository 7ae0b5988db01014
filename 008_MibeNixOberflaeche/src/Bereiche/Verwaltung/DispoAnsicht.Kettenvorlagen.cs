/*
 * Builds three Avalonia styling resources in code, each from its own service provider: a control
 * theme for route lines, a control theme for the cargo text next to them, and a data template for
 * Kettenglied items. Both themes use one accent brush by default and switch to other brushes when
 * the styled control carries the class "beladen" or "faehrt". Brushes and the base theme are
 * looked up by resource key through the context that CreateContext returns.
 */
using System;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht
{
    private partial class XamlClosure_60
    {
        /// <summary>
        /// Resolves the key through StaticResourceExtension against the given context, so the value
        /// is fixed when the theme is built and not tracked afterwards.
        /// </summary>
        private static object Ressource(IServiceProvider kontext, string schluessel) =>
            new StaticResourceExtension(schluessel).ProvideValue(kontext);

        public static object BaueStreckenlinie(IServiceProvider dienste)
        {
            var kontext = CreateContext(dienste);
            var thema = new ControlTheme { TargetType = typeof(Line) };
            thema.Add(new Setter { Property = Shape.StrokeProperty, Value = Ressource(kontext, "PsBrushAccentBright") });
            thema.Add(new Setter { Property = Shape.StrokeThicknessProperty, Value = 3d });
            // Avalonia scales dash lengths by stroke thickness, so with thickness 3 this gives
            // 4.5-unit dashes and 4.5-unit gaps.
            thema.Add(new Setter { Property = Shape.StrokeDashArrayProperty, Value = new AvaloniaList<double> { 1.5, 1.5 } });

            var beladen = new Style(x => x.Nesting().Class("beladen"));
            beladen.Add(new Setter { Property = Shape.StrokeProperty, Value = Ressource(kontext, "PsBrushPause") });
            // A null dash array draws a loaded segment solid, while "faehrt" sets no dash and so
            // stays dashed, only in another brush.
            beladen.Add(new Setter { Property = Shape.StrokeDashArrayProperty, Value = null });
            thema.Add(beladen);

            var faehrt = new Style(x => x.Nesting().Class("faehrt"));
            faehrt.Add(new Setter { Property = Shape.StrokeProperty, Value = Ressource(kontext, "PsBrushFahrt") });
            thema.Add(faehrt);

            return thema;
        }

        public static object BaueStreckenfracht(IServiceProvider dienste)
        {
            var kontext = CreateContext(dienste);
            var thema = new ControlTheme { TargetType = typeof(TextBlock) };
            // The cast throws if the "Messname" resource is not a ControlTheme.
            thema.BasedOn = (ControlTheme)Ressource(kontext, "Messname");
            thema.Add(new Setter { Property = TextBlock.FontWeightProperty, Value = FontWeight.SemiBold });
            thema.Add(new Setter { Property = TextBlock.ForegroundProperty, Value = Ressource(kontext, "PsBrushAccentBright") });

            // The class style replaces only the foreground, so the text stays semi-bold.
            var beladen = new Style(x => x.Nesting().Class("beladen"));
            beladen.Add(new Setter { Property = TextBlock.ForegroundProperty, Value = Ressource(kontext, "PsBrushPause") });
            thema.Add(beladen);

            var faehrt = new Style(x => x.Nesting().Class("faehrt"));
            faehrt.Add(new Setter { Property = TextBlock.ForegroundProperty, Value = Ressource(kontext, "PsBrushFahrt") });
            thema.Add(faehrt);

            return thema;
        }

        public static object BaueKettengliedvorlage(IServiceProvider dienste)
        {
            var kontext = CreateContext(dienste);
            // The item's controls are built later by BaueKettenglied, using the context captured
            // here.
            return new DataTemplate
            {
                DataType = typeof(Kettenglied),
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV2<Control>(BaueKettenglied, kontext)
            };
        }
    }
}
