/*
 * Builds code-defined control themes, icon geometries and a tiled brush, and registers them as
 * deferred entries in this view's resource dictionary so that each is created only when its key is
 * first looked up. The constructor loads the markup first, then adds the entries, then calls
 * VerbindeBewerber. The factory methods resolve shared keys through StatischeRessource, which
 * searches this control's resource tree before the application. Both button themes share one
 * template builder, and the nested state styles of the Fokus theme target the Border it names
 * Rand.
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
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class JobagenturAnsicht : UserControl
{
    public JobagenturAnsicht()
    {
        // This must run first so that Resources holds the dictionary loaded from markup. The
        // entries below are then added to that dictionary.
        InitializeComponent();

        // When Resources is not a ResourceDictionary, none of the keys below are registered.
        if (Resources is ResourceDictionary resources)
        {
            FuegeRessourcenHinzu(resources);
        }
        VerbindeBewerber();
    }

    private void FuegeRessourcenHinzu(ResourceDictionary resources)
    {
        // AddDeferred stores only the factory, which runs on the first lookup of the key. The
        // lookups inside each factory therefore happen then, not in the constructor. The service
        // provider argument is ignored.
        resources.AddDeferred("AnwendungskannIndikator", _ => ErstelleIndikatorTheme());
        resources.AddDeferred("ActivityLogIcon", _ => StreamGeometry.Parse("M 3,16.5 H 4.5 M 3,16.5 V 7 H 13 V 16.5 M 13,10 H 17.2 L 20,13.2 V 16.5 H 18.5 M 8.5,16.5 H 14.5 M 6,19 A 2.2,2.2 0 1 0 6,14.6 A 2.2,2.2 0 0 0 6,19 Z M 17,19 A 2.2,2.2 0 1 0 17,14.6 A 2.2,2.2 0 0 0 17,19 Z"));
        resources.AddDeferred("AnwendungskanIndikatorIcon", _ => StreamGeometry.Parse("M 4,7 H 20 V 19 H 4 Z M 9,7 V 5 H 15 V 7"));
        resources.AddDeferred("DeckblattFensterInformationIcon", _ => StreamGeometry.Parse("M 12,21 A 9,9 0 1 0 12,3 A 9,9 0 0 0 12,21 Z M 12,11 V 16 M 12,8 V 8.1"));
        resources.AddDeferred("DeckblattFensterWarningIcon", _ => StreamGeometry.Parse("M 12,4 L 21,19 H 3 Z M 12,10 V 14 M 12,16.8 V 16.9"));
        resources.AddDeferred("StatusbarLaufzeitIcon", _ => StreamGeometry.Parse("M 12,21 A 9,9 0 1 0 12,3 A 9,9 0 0 0 12,21 Z M 12,7 V 12 L 15,14"));
        resources.AddDeferred("CheckerboardBrush", _ => ErstelleCheckerboardBrush());
        resources.AddDeferred("LogEmptyIcon", _ => ErstelleLogEmptyIconTheme());
        resources.AddDeferred("LogFilterButtonFokus", _ => ErstelleFilterButtonFokusTheme());
        resources.AddDeferred("LogFilterButtonInaktiv", _ => ErstelleFilterButtonInaktivTheme());
    }

    /// <summary>
    /// Returns the first match found walking up from this control. It then falls back to the
    /// application, and returns null when neither has the key or no Application exists.
    /// </summary>
    private object? StatischeRessource(string key)
    {
        if (this.TryFindResource(key, out object? value))
        {
            return value;
        }

        return Application.Current?.FindResource(key);
    }

    private ControlTheme ErstelleIndikatorTheme()
    {
        // If PsMessname is not found, BasedOn is null and the theme carries only the two setters
        // below.
        ControlTheme theme = new()
        {
            TargetType = typeof(TextBlock),
            BasedOn = (ControlTheme?)StatischeRessource("PsMessname")
        };
        theme.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(2D, 0D, 0D, 4D)));
        theme.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
        return theme;
    }

    private DrawingBrush ErstelleCheckerboardBrush()
    {
        DrawingGroup gruppe = new();
        // This drawing spans the full 13.5 by 3 tile, so the group's bounds match the tile rather
        // than the narrower 7.5-wide rectangle.
        gruppe.Children.Add(new GeometryDrawing
        {
            Brush = new ImmutableSolidColorBrush(0x00FFFFFFu),
            Geometry = Geometry.Parse("M 0,0 H 13.5 V 3 H 0 Z")
        });
        // This drawing fills 7.5 of the 13.5 units of width, which leaves a 6-unit gap per tile.
        // The brush is null when PsBrushBorder is missing.
        gruppe.Children.Add(new GeometryDrawing
        {
            Brush = StatischeRessource("PsBrushBorder") as IBrush,
            Geometry = Geometry.Parse("M 0,0 H 7.5 V 3 H 0 Z")
        });

        // Source and destination are the same 13.5 by 3 rectangle in absolute units, so tiling
        // repeats the pattern every 13.5 horizontally and every 3 vertically, giving 7.5 units of
        // stripe, then 6 of gap.
        return new DrawingBrush
        {
            TileMode = TileMode.Tile,
            SourceRect = RelativeRect.Parse("0,0,13.5,3"),
            DestinationRect = RelativeRect.Parse("0,0,13.5,3"),
            Stretch = Stretch.Fill,
            Drawing = gruppe
        };
    }

    private ControlTheme ErstelleLogEmptyIconTheme()
    {
        ControlTheme theme = new() { TargetType = typeof(Avalonia.Controls.Shapes.Path) };
        theme.Setters.Add(new Setter(Layoutable.WidthProperty, 16D));
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 16D));
        // Uniform stretch scales any assigned geometry to fit the 16 by 16 box while keeping its
        // aspect ratio.
        theme.Setters.Add(new Setter(Shape.StretchProperty, Stretch.Uniform));
        theme.Setters.Add(new Setter(Shape.StrokeThicknessProperty, 1.6D));
        theme.Setters.Add(new Setter(Shape.StrokeLineCapProperty, PenLineCap.Round));
        theme.Setters.Add(new Setter(Shape.StrokeJoinProperty, PenLineJoin.Round));
        theme.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center));
        theme.Setters.Add(new Setter(Shape.StrokeProperty, StatischeRessource("PsBrushAccent")));
        return theme;
    }

    private ControlTheme ErstelleFilterButtonFokusTheme()
    {
        ControlTheme theme = new() { TargetType = typeof(Button) };
        theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, StatischeRessource("PsBrushTextPrimary")));
        theme.Setters.Add(new Setter(TemplatedControl.FontFamilyProperty, StatischeRessource("PsFont")));
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 12.5D));
        theme.Setters.Add(new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold));
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 34D));
        theme.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(14D, 0D, 14D, 0D)));
        theme.Setters.Add(new Setter(Control.FocusAdornerProperty, StatischeRessource("PsFocusVisual")));
        // Each button using this theme gets its own Border and presenter from ErstelleRandVorlage
        // when the template is applied.
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate(ErstelleRandVorlage)));

        // This matches the templated Border named Rand while the button is under the pointer and
        // switches its border to the accent brush.
        Style ueberfahren = new()
        {
            Selector = Selectors.Nesting(null).Class(":pointerover").Template().OfType<Border>().Name("Rand")
        };
        ueberfahren.Setters.Add(new Setter(Border.BorderBrushProperty, StatischeRessource("PsBrushAccent")));
        theme.Children.Add(ueberfahren);

        // Only the Rand border and its content fade to 0.35 opacity while the button is disabled.
        Style deaktiviert = new()
        {
            Selector = Selectors.Nesting(null).Class(":disabled").Template().OfType<Border>().Name("Rand")
        };
        deaktiviert.Setters.Add(new Setter(Visual.OpacityProperty, 0.35D));
        theme.Children.Add(deaktiviert);

        return theme;
    }

    private ControlTheme ErstelleFilterButtonInaktivTheme()
    {
        ControlTheme theme = new() { TargetType = typeof(Button) };
        theme.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        // This theme sets no padding, so the padding bound into Rand comes from the button's own
        // value.
        theme.Setters.Add(new Setter(Layoutable.WidthProperty, 32D));
        theme.Setters.Add(new Setter(TemplatedControl.FontSizeProperty, 16D));
        theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, StatischeRessource("PsBrushTextMuted")));
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate(ErstelleRandVorlage)));

        // The hover style recolours the button's Foreground, which reaches the content through the
        // presenter's TemplateBinding.
        Style ueberfahren = new()
        {
            Selector = Selectors.Nesting(null).Class(":pointerover")
        };
        ueberfahren.Setters.Add(new Setter(TemplatedControl.ForegroundProperty, StatischeRessource("PsBrushAccent")));
        theme.Children.Add(ueberfahren);

        return theme;
    }

    private Control ErstelleRandVorlage(TemplatedControl parent, INameScope scope)
    {
        // Registering the name makes the template's Border match the Rand selectors in the Fokus
        // theme.
        Border rand = new() { Name = "Rand" };
        scope.Register("Rand", rand);
        // Template priority lets the pseudo-class-activated style setters, such as the
        // pointer-over border brush, take precedence over these defaults.
        rand.SetValue(Border.CornerRadiusProperty, new CornerRadius(8D, 8D, 8D, 8D), BindingPriority.Template);
        // The padding follows the button, so the Fokus theme's 14 units left and right pad the
        // content inside the border.
        rand.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        rand.SetValue(Border.BackgroundProperty, StatischeRessource("PsBrushInputBg") as IBrush, BindingPriority.Template);
        rand.SetValue(Border.BorderThicknessProperty, new Thickness(1D, 1D, 1D, 1D), BindingPriority.Template);
        rand.SetValue(Border.BorderBrushProperty, StatischeRessource("PsBrushBorder") as IBrush, BindingPriority.Template);

        ContentPresenter inhalt = new() { Name = "PART_ContentPresenter" };
        rand.Child = inhalt;
        // ContentControl hosts its Content in the presenter registered under this name.
        scope.Register("PART_ContentPresenter", inhalt);
        inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        inhalt.Bind(ContentPresenter.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
        inhalt.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
        inhalt.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

        return rand;
    }
}
