/*
 * Builds two Avalonia control themes in code for a chip list, pulling brushes, converters and the
 * focus adorner from resources looked up from this view when each theme is built. The ListBox
 * theme replaces the template with a bare items presenter laid out by a WrapPanel. The Button
 * theme's template is the Border from RandBauen. Its nested styles target that Border through the
 * shared name "Rand", so the name in RandBauen and the selectors must stay in step.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PersonalAnsicht : UserControl
{
    /// <summary>
    /// Thema der Chip-Liste: transparent, ohne Rahmen und Abstand, die
    /// Eintraege brechen in einem WrapPanel um.
    /// </summary>
    private ControlTheme ChipListeThemaBauen()
    {
        var thema = new ControlTheme(typeof(ListBox));
        thema.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)));
        thema.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
        thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(0)));
        thema.Setters.Add(new Setter(ItemsControl.ItemContainerThemeProperty, this.FindResource("PlChip")));
        thema.Setters.Add(new Setter(ItemsControl.ItemsPanelProperty, new FuncTemplate<Panel?>(() => new WrapPanel())));
        // The template holds only the presenter and no ScrollViewer, so the list does not scroll
        // and its height follows the wrapped rows.
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ListBox>((liste, scope) =>
        {
            var presenter = new ItemsPresenter { Name = "PART_ItemsPresenter" };
            // Registering under PART_ItemsPresenter lets the ListBox find its presenter in the
            // template's name scope.
            presenter.RegisterInNameScope(scope);
            // Forwards the WrapPanel template set above to the presenter.
            presenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));
            return presenter;
        })));
        return thema;
    }

    /// <summary>
    /// Thema der Chip-Knoepfe: abgerundeter Rand, beim Ueberfahren ein
    /// ruhiger Rahmen; der aktuelle Chip traegt den Rahmen seiner Rolle.
    /// </summary>
    private ControlTheme ChipKnopfThemaBauen()
    {
        var thema = new ControlTheme(typeof(Button));
        thema.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 6, 6)));
        thema.Setters.Add(new Setter(Control.FocusAdornerProperty, this.FindResource("PsFocusVisual")));
        // The button argument is unused; every chip gets a fresh Border tree registered in the
        // scope passed in.
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Button>((knopf, scope) => RandBauen(scope))));

        // Matches the Border named "Rand" inside the template of a button that is under the
        // pointer.
        var ueberfahren = new Style(s => s.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Rand"));
        ueberfahren.Setters.Add(new Setter(Border.BorderBrushProperty, this.FindResource("PsBrushTextQuiet")));
        thema.Children.Add(ueberfahren);

        // On the button itself the "aktuell" class only swaps the hand cursor for an arrow.
        var aktuell = new Style(s => s.Nesting().Class("aktuell"));
        aktuell.Setters.Add(new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Arrow)));
        thema.Children.Add(aktuell);

        var aktuellRand = new Style(s => s.Nesting().Class("aktuell").Template().OfType<Border>().Name("Rand"));
        // "Rolle" resolves against the Border's inherited DataContext, and the PsRollenrand
        // converter turns it into the border brush.
        aktuellRand.Setters.Add(new Setter(Border.BorderBrushProperty, new Binding("Rolle")
        {
            Converter = this.FindResource("PsRollenrand") as IValueConverter,
        }));
        aktuellRand.Setters.Add(new Setter(Border.BackgroundProperty, this.FindResource("PsBrushReiterAktiv")));
        thema.Children.Add(aktuellRand);

        return thema;
    }

    private Border RandBauen(INameScope scope)
    {
        var rand = new Border { Name = "Rand" };
        rand.RegisterInNameScope(scope);
        rand.CornerRadius = new CornerRadius(8);
        rand.Height = 32;
        rand.Padding = new Thickness(12, 0);
        // Rand has Background and BorderBrush set at template priority, which the activated
        // ":pointerover" and "aktuell" styles on "Rand" outrank, so those styles take effect.
        rand.SetValue(Border.BackgroundProperty, this.FindResource("PsBrushSurface") as IBrush, BindingPriority.Template);
        rand.BorderThickness = new Thickness(1);
        rand.SetValue(Border.BorderBrushProperty, this.FindResource("PsBrushBorder") as IBrush, BindingPriority.Template);

        // Registering under PART_ContentPresenter lets the button find its presenter. The two
        // template bindings below forward its content and content template.
        var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" };
        rand.Child = inhalt;
        inhalt.RegisterInNameScope(scope);
        inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        inhalt.VerticalAlignment = VerticalAlignment.Center;

        return rand;
    }
}
