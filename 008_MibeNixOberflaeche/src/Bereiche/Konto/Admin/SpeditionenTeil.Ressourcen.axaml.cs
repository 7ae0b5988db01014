/*
 * Builds the visual resources of the SpeditionenTeil control in code: colours, brushes, control
 * themes for TextBlock, Button and Border, and a data template for Flottenbalken items. Every
 * value comes from FindResource on this control, so the keys must be reachable from the control's
 * place in the logical tree (its own resources, its ancestors or the application) when a factory
 * runs. Each factory creates a new object per call, and nothing here caches or shares them. The
 * two button themes inherit setters from existing themes through BasedOn.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class SpeditionenTeil : UserControl
{
    /// <summary>
    /// Unboxing the lookup result makes a missing key throw NullReferenceException, and a resource
    /// that is not a Color, such as a brush, throws InvalidCastException.
    /// </summary>
    private Color Farbe(string schluessel) => (Color)this.FindResource(schluessel)!;

    /// <summary>
    /// Unlike Farbe, this returns null for a missing key instead of throwing, so the setters below
    /// can receive null values.
    /// </summary>
    private object? Ressource(string schluessel) => this.FindResource(schluessel);

    private StreckeZuGeometrie ErzeugeStreckenWandler()
    {
        return new StreckeZuGeometrie();
    }

    private LinearGradientBrush ErzeugeAkzentVerlauf()
    {
        // Relative points run the gradient from the top-left to the bottom-right corner of
        // whatever the brush paints, so it scales with the target's size.
        var verlauf = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative)
        };
        verlauf.GradientStops.Add(new GradientStop { Color = Farbe("PsColorNavy"), Offset = 0 });
        verlauf.GradientStops.Add(new GradientStop { Color = Farbe("PsColorCyan"), Offset = 1 });
        return verlauf;
    }

    private SolidColorBrush ErzeugeGoldPinsel()
    {
        return new SolidColorBrush { Color = Farbe("PsColorGold") };
    }

    private SolidColorBrush ErzeugeGoldPinselGedaempft()
    {
        // Brush opacity multiplies the colour's alpha, so a fully opaque gold paints at 55 %.
        return new SolidColorBrush { Color = Farbe("PsColorGold"), Opacity = 0.55 };
    }

    private SolidColorBrush ErzeugeSilberPinselGedaempft()
    {
        return new SolidColorBrush { Color = Farbe("PsColorSilver"), Opacity = 0.6 };
    }

    private ControlTheme ErzeugeHinweisText()
    {
        // The wrapping setter lets long hint text flow onto further lines, while the line text
        // theme further down trims with an ellipsis instead.
        return new ControlTheme(typeof(TextBlock))
        {
            Setters =
            {
                new Setter(TextBlock.FontFamilyProperty, Ressource("PsFont")),
                new Setter(TextBlock.FontSizeProperty, 12.5),
                new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushTextQuiet")),
                new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)
            }
        };
    }

    private ControlTheme ErzeugeKleinText()
    {
        return new ControlTheme(typeof(TextBlock))
        {
            Setters =
            {
                new Setter(TextBlock.FontFamilyProperty, Ressource("PsFont")),
                new Setter(TextBlock.FontSizeProperty, 11d),
                new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushTextMuted"))
            }
        };
    }

    private ControlTheme ErzeugeZeilenText()
    {
        // Text in a row stays on one line: overlong text is cut with an ellipsis and centred
        // vertically against the row's buttons.
        return new ControlTheme(typeof(TextBlock))
        {
            Setters =
            {
                new Setter(TextBlock.FontFamilyProperty, Ressource("PsFont")),
                new Setter(TextBlock.FontSizeProperty, 13d),
                new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushTextPrimary")),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis)
            }
        };
    }

    private ControlTheme ErzeugeTitelText()
    {
        return new ControlTheme(typeof(TextBlock))
        {
            Setters =
            {
                new Setter(TextBlock.FontFamilyProperty, Ressource("PsFont")),
                new Setter(TextBlock.FontSizeProperty, 17d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushTextPrimary"))
            }
        };
    }

    private ControlTheme ErzeugeZeilenKnopf()
    {
        // The cast means a missing PsQuietButton key yields no base theme, but a resource of
        // another type throws InvalidCastException.
        return new ControlTheme(typeof(Button))
        {
            BasedOn = (ControlTheme?)Ressource("PsQuietButton"),
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(9, 3, 9, 3)),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 6, 0)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)
            }
        };
    }

    private ControlTheme ErzeugeKarte()
    {
        return new ControlTheme(typeof(Border))
        {
            Setters =
            {
                new Setter(Decorator.PaddingProperty, new Thickness(16)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(14)),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, Ressource("PsBrushBorder")),
                new Setter(Border.BackgroundProperty, Ressource("PsBrushSurface"))
            }
        };
    }

    private ControlTheme ErzeugeHuellenKnopf()
    {
        return new ControlTheme(typeof(Button))
        {
            BasedOn = (ControlTheme?)Ressource("PsHuelle"),
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 4, 0))
            }
        };
    }

    private IDataTemplate ErzeugeFlottenbalkenVorlage()
    {
        // The bar object and the parent argument are ignored; every item gets a fresh control from
        // BaueAnteilsBalken, so the template cannot show anything specific to one bar through this
        // call.
        return new FuncDataTemplate<Flottenbalken>((balken, _) => BaueAnteilsBalken());
    }
}
