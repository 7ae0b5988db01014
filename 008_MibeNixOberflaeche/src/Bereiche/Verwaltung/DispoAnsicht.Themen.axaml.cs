/*
 * Builds the Avalonia control themes for the dispatch view in code: a card border, a status text
 * and two flat button styles. Brushes, fonts and a base theme are looked up by key through
 * Ressource when each theme is built, so the setters hold the values found at that moment. Cards
 * and status texts react to the same class names "geplant" and "ueberfaellig", so one class change
 * on a row recolours border and text together. Without either class both fall back to the danger
 * brushes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    /// <summary>
    /// Looks a key up first from this control through its own resource scope, then in the
    /// application resources for the application's current theme variant. When neither holds the
    /// key it returns null, and any setter built from it then sets null.
    /// </summary>
    private object? Ressource(string schluessel)
    {
        if (this.TryFindResource(schluessel, out var wert))
            return wert;
        // Passing ActualThemeVariant makes light or dark dictionaries resolve to the variant in
        // use.
        if (Application.Current is { } anwendung
            && anwendung.TryGetResource(schluessel, anwendung.ActualThemeVariant, out wert))
            return wert;
        return null;
    }

    /// <summary>
    /// The base setters use the danger brushes, and the nested styles swap in other brush pairs
    /// when the Border carries the class "geplant" or "ueberfaellig".
    /// </summary>
    private ControlTheme ErstelleKartenThema()
    {
        return new ControlTheme(typeof(Border))
        {
            Setters =
            {
                new Setter(Border.PaddingProperty, new Thickness(14, 8, 14, 8)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(12, 12, 12, 12)),
                new Setter(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 1)),
                new Setter(Border.BackgroundProperty, Ressource("PsBrushDangerZart")),
                new Setter(Border.BorderBrushProperty, Ressource("PsBrushDangerRand")),
            },
            Children =
            {
                new Style(x => x.Nesting().Class("geplant"))
                {
                    Setters =
                    {
                        new Setter(Border.BackgroundProperty, Ressource("PsBrushFahrtZart")),
                        new Setter(Border.BorderBrushProperty, Ressource("PsBrushFahrtRand")),
                    }
                },
                new Style(x => x.Nesting().Class("ueberfaellig"))
                {
                    Setters =
                    {
                        new Setter(Border.BackgroundProperty, Ressource("PsBrushUeberfaelligZart")),
                        new Setter(Border.BorderBrushProperty, Ressource("PsBrushUeberfaelligRand")),
                    }
                },
            }
        };
    }

    /// <summary>
    /// If "Messname" is missing or is not a ControlTheme, the cast yields null and the theme has no
    /// base. The weight and the colours below are then the only styling it applies.
    /// </summary>
    private ControlTheme ErstelleStatusTextThema()
    {
        return new ControlTheme(typeof(TextBlock))
        {
            BasedOn = Ressource("Messname") as ControlTheme,
            Setters =
            {
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushDanger")),
            },
            Children =
            {
                new Style(x => x.Nesting().Class("geplant"))
                {
                    Setters =
                    {
                        new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushFahrt")),
                    }
                },
                new Style(x => x.Nesting().Class("ueberfaellig"))
                {
                    Setters =
                    {
                        new Setter(TextBlock.ForegroundProperty, Ressource("PsBrushUeberfaellig")),
                    }
                },
            }
        };
    }

    /// <summary>
    /// A transparent background with no border and no focus gives a text-like button. Its colour
    /// comes from Foreground, which the template passes on to the content.
    /// </summary>
    private ControlTheme ErstelleAktionsKnopfThema()
    {
        // 0x00FFFFFF has alpha zero, so the brush is fully transparent but not null, and the
        // padded area still receives pointer input.
        return new ControlTheme(typeof(Button))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(6, 0, 6, 0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(TemplatedControl.FontFamilyProperty, Ressource("PsFont")),
                new Setter(TemplatedControl.FontSizeProperty, 16d),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
                new Setter(TemplatedControl.ForegroundProperty, Ressource("PsBrushFahrt")),
                new Setter(TemplatedControl.TemplateProperty, ErstelleAktionsKnopfVorlage()),
            },
            Children =
            {
                new Style(x => x.Nesting().Class(":pointerover"))
                {
                    // Hovering changes Foreground. The template binds the presenter's Foreground
                    // to it, so the content recolours without a template selector.
                    Setters =
                    {
                        new Setter(TemplatedControl.ForegroundProperty, Ressource("PsBrushTextPrimary")),
                    }
                },
            }
        };
    }

    /// <summary>
    /// The template is a Border that takes the button's Background and Padding and holds a centred
    /// ContentPresenter. BorderThickness is not bound, so the template draws no border.
    /// </summary>
    private static IControlTemplate ErstelleAktionsKnopfVorlage()
    {
        return new FuncControlTemplate<Button>((knopf, namensraum) =>
        {
            var praesentator = new ContentPresenter
            {
                Name = "PART_ContentPresenter",
            };
            // Registering the part name in the template namescope lets the Button locate its
            // content presenter by the standard name.
            namensraum.Register("PART_ContentPresenter", praesentator);
            praesentator.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            praesentator.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            praesentator.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            // Template priority lets styles or local values on the presenter still override this
            // centring.
            praesentator.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            praesentator.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            var rahmen = new Border
            {
                Child = praesentator,
            };
            rahmen.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
            rahmen.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            return rahmen;
        });
    }

    /// <summary>
    /// Same transparent, non-focusable look as the action button, with more padding, a small
    /// horizontal margin and vertical centring.
    /// </summary>
    private ControlTheme ErstelleFeldKnopfThema()
    {
        return new ControlTheme(typeof(Button))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4, 8, 4)),
                new Setter(Layoutable.MarginProperty, new Thickness(2, 0, 2, 0)),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.TemplateProperty, ErstelleFeldKnopfVorlage()),
            },
            Children =
            {
                new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Feld"))
                {
                    // The hover style only acts if the template built by ErstelleFeldKnopfVorlage
                    // contains a Border named "Feld". It colours that inner border, not the
                    // button's own Background.
                    Setters =
                    {
                        new Setter(Border.BackgroundProperty, Ressource("PsBrushSurface")),
                    }
                },
            }
        };
    }
}
