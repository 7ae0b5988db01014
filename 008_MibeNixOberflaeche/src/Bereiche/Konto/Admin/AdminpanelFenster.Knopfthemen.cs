/*
 * Builds, in code, two Button control themes for the admin window: one for navigation entries and
 * one for tiles. Each theme sets base properties, some taken from window resources, installs a
 * FuncControlTemplate that registers a Border under the name "Feld", and adds nested styles that
 * reach into the template through that name. Renaming the Border in a template method means those
 * styles match nothing. Resource values are fetched with FindResource on the window when the theme
 * or template is built, so the setters hold resolved values, not dynamic resource references.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class AdminpanelFenster : Window
{
    // Knopfthema der Navigationsleiste: gedaempfter Text, hinterlegtes Feld
    // unter dem Zeiger, Akzentfarbe fuer den Eintrag mit der Klasse "gewaehlt".
    private ControlTheme NavigationsKnopfThema()
    {
        ControlTheme thema = new(typeof(Button));
        thema.Setters.Add(new Setter(TemplatedControl.FontFamilyProperty, this.FindResource("PsFont")));
        thema.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, this.FindResource("PsBrushTextMuted")));
        thema.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 13d));
        thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 7, 10, 7)));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 2)));
        thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        thema.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        thema.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        // The template function runs once per button that uses this theme, so each button gets its
        // own Border and presenter.
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
            new FuncControlTemplate<Button>(NavigationsKnopfVorlage)));

        // Nesting() targets the themed button itself, so ":pointerover" is that button's own
        // pseudo-class.
        Style zeiger = new(x => x.Nesting().Class(":pointerover"));
        zeiger.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, this.FindResource("PsBrushTextPrimary")));
        thema.Children.Add(zeiger);

        // Template() crosses into the button's template and matches only the Border named "Feld"
        // that NavigationsKnopfVorlage registers; it changes the field's background, not the
        // button's.
        Style zeigerFeld = new(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Feld"));
        zeigerFeld.Setters.Add(new Setter(Border.BackgroundProperty, this.FindResource("PsBrushInputBg")));
        thema.Children.Add(zeigerFeld);

        // Set in code through the button's Classes; any navigation button carrying "gewaehlt" gets
        // the accent foreground.
        Style gewaehlt = new(x => x.Nesting().Class("gewaehlt"));
        gewaehlt.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, this.FindResource("PsBrushAccentBright")));
        thema.Children.Add(gewaehlt);

        Style gewaehltFeld = new(x => x.Nesting().Class("gewaehlt").Template().OfType<Border>().Name("Feld"));
        gewaehltFeld.Setters.Add(new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x2632C8C8)));
        thema.Children.Add(gewaehltFeld);

        return thema;
    }

    /// <summary>
    /// Builds Grid, then Border "Feld", then ContentPresenter. The theme's pointer-over and
    /// "gewaehlt" styles recolour that Border.
    /// </summary>
    private static Control NavigationsKnopfVorlage(Button knopf, INameScope scope)
    {
        Border feld = new() { Name = "Feld" };
        scope.Register("Feld", feld);
        // A transparent brush rather than none keeps the whole field hit-testable. Template
        // priority lets the activated theme styles override it.
        feld.SetValue(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF), BindingPriority.Template);
        feld.SetValue(Border.CornerRadiusProperty, new CornerRadius(8), BindingPriority.Template);
        // The button's Padding (10,7,10,7 from the theme) is applied inside the rounded field, so
        // the hover background covers the padding too.
        feld.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));

        // ContentControl looks up the presenter by the name "PART_ContentPresenter"; the button's
        // Content is shown only if this name is kept.
        ContentPresenter inhalt = new() { Name = "PART_ContentPresenter" };
        scope.Register("PART_ContentPresenter", inhalt);
        inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
        inhalt.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        feld.Child = inhalt;

        Grid raster = new();
        raster.Children.Add(feld);
        return raster;
    }

    // Knopfthema der Kacheln: gerahmte Flaeche, deren Rand unter dem Zeiger
    // die Akzentfarbe annimmt.
    private ControlTheme KachelKnopfThema()
    {
        ControlTheme thema = new(typeof(Button));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 8, 0, 0)));
        thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(11, 9, 11, 9)));
        thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        thema.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        thema.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
            new FuncControlTemplate<Button>(KachelKnopfVorlage)));

        // Only the border colour changes on hover; background and thickness stay as
        // KachelKnopfVorlage sets them.
        Style zeigerFeld = new(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Feld"));
        zeigerFeld.Setters.Add(new Setter(Border.BorderBrushProperty, this.FindResource("PsBrushAccent")));
        thema.Children.Add(zeigerFeld);

        return thema;
    }

    /// <summary>
    /// Instance method because it reads window resources, which are resolved again each time the
    /// template is applied to a button.
    /// </summary>
    private Control KachelKnopfVorlage(Button knopf, INameScope scope)
    {
        Border feld = new() { Name = "Feld" };
        scope.Register("Feld", feld);
        feld.SetValue(Border.BackgroundProperty, this.FindResource("PsBrushSurface"), BindingPriority.Template);
        // Set at Template priority, so the pointer-over style's BorderBrush can replace it and the
        // default returns when the pointer leaves.
        feld.SetValue(Border.BorderBrushProperty, this.FindResource("PsBrushBorder"), BindingPriority.Template);
        feld.SetValue(Border.BorderThicknessProperty, new Thickness(1), BindingPriority.Template);
        feld.SetValue(Border.CornerRadiusProperty, new CornerRadius(10), BindingPriority.Template);
        feld.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));

        ContentPresenter inhalt = new() { Name = "PART_ContentPresenter" };
        scope.Register("PART_ContentPresenter", inhalt);
        inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
        inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        feld.Child = inhalt;

        // Here the Border is the template root itself, without the Grid wrapper used for
        // navigation buttons.
        return feld;
    }
}
