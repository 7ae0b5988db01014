/*
 * Builds Avalonia control themes, styles and templates in code for the maintenance view: wrapping
 * chip lists, card-style buttons, small section labels and a data template for order lines. Every
 * builder creates fresh objects and pulls brushes, the focus adorner and base themes through
 * FindStaticResource when it runs, so those resources must be reachable at that moment. The card
 * button template names its Border "Rand", and the pointer-over and Aktiv styles reach it by that
 * name; the chip item theme expects the same name in its base theme's template.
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
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class WartungAnsicht : UserControl
{
    /// <summary>
    /// Tries this control's resource lookup first and falls back to the application's resources
    /// only when that yields null; a missing key returns null, which callers store as a setter
    /// value or base theme unchanged.
    /// </summary>
    private object? FindStaticResource(string key) =>
        this.FindResource(key) ?? Application.Current?.FindResource(key);

    private ControlTheme BuildChipItemTheme()
    {
        ControlTheme controlTheme = new ControlTheme();
        controlTheme.TargetType = typeof(ListBoxItem);
        // A null lookup leaves the theme without a base, but a resource of another type makes this
        // cast throw InvalidCastException.
        controlTheme.BasedOn = (ControlTheme?)FindStaticResource("WaWahl");
        controlTheme.Add(
            new Setter
            {
                Property = Layoutable.MarginProperty,
                Value = new Thickness(0.0, 0.0, 6.0, 6.0)
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = TemplatedControl.PaddingProperty,
                Value = new Thickness(12.0, 5.0, 12.0, 5.0)
            }
        );
        // Matches a Border named "Rand" inside the template supplied by the WaWahl base theme; if
        // that template has no such element, the corner radius silently applies to nothing.
        Style randStyle = new Style(x => x.Nesting().Template().OfType<Border>().Name("Rand"));
        randStyle.Add(
            new Setter
            {
                Property = Border.CornerRadiusProperty,
                Value = new CornerRadius(4.0, 4.0, 4.0, 4.0)
            }
        );
        controlTheme.Add(randStyle);
        return controlTheme;
    }

    private ControlTheme BuildChipListTheme()
    {
        ControlTheme controlTheme = new ControlTheme();
        controlTheme.TargetType = typeof(ListBox);
        controlTheme.Add(
            new Setter
            {
                Property = TemplatedControl.BackgroundProperty,
                Value = new ImmutableSolidColorBrush(16777215u)
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = TemplatedControl.BorderThicknessProperty,
                Value = new Thickness(0.0, 0.0, 0.0, 0.0)
            }
        );
        // The container theme is resolved once, while this list theme is built, so later changes
        // to the WaChipwahl resource do not reach lists already using this theme.
        controlTheme.Add(
            new Setter
            {
                Property = ItemsControl.ItemContainerThemeProperty,
                Value = FindStaticResource("WaChipwahl")
            }
        );
        // FuncTemplate calls BuildChipPanel for each list, so each list gets its own WrapPanel,
        // since a panel can have only one parent; chips then flow left to right and wrap onto new
        // rows.
        controlTheme.Add(
            new Setter
            {
                Property = ItemsControl.ItemsPanelProperty,
                Value = new FuncTemplate<Panel?>(BuildChipPanel)
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = TemplatedControl.TemplateProperty,
                Value = new FuncControlTemplate<ListBox>(BuildChipListTemplate)
            }
        );
        return controlTheme;
    }

    private static Panel? BuildChipPanel()
    {
        return new WrapPanel();
    }

    /// <summary>
    /// The list template is only an ItemsPresenter, with no border or scroll viewer; registering it
    /// as PART_ItemsPresenter and binding ItemsPanel passes the WrapPanel from the theme through to
    /// the presenter.
    /// </summary>
    private static Control BuildChipListTemplate(ListBox listBox, INameScope scope)
    {
        ItemsPresenter itemsPresenter = new ItemsPresenter();
        itemsPresenter.Name = "PART_ItemsPresenter";
        scope.Register("PART_ItemsPresenter", itemsPresenter);
        itemsPresenter.Bind(
            ItemsPresenter.ItemsPanelProperty,
            new TemplateBinding(ItemsControl.ItemsPanelProperty)
        );
        return itemsPresenter;
    }

    private ControlTheme BuildCardButtonTheme()
    {
        ControlTheme controlTheme = new ControlTheme();
        controlTheme.TargetType = typeof(Button);
        controlTheme.Add(
            new Setter
            {
                Property = InputElement.CursorProperty,
                Value = new Cursor(StandardCursorType.Hand)
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = Layoutable.HorizontalAlignmentProperty,
                Value = HorizontalAlignment.Stretch
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = ContentControl.HorizontalContentAlignmentProperty,
                Value = HorizontalAlignment.Stretch
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = Layoutable.MarginProperty,
                Value = new Thickness(0.0, 0.0, 0.0, 6.0)
            }
        );
        // Focus visual comes from the shared PsFocusVisual resource, resolved once when the theme
        // is built.
        controlTheme.Add(
            new Setter
            {
                Property = Control.FocusAdornerProperty,
                Value = FindStaticResource("PsFocusVisual")
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = TemplatedControl.TemplateProperty,
                Value = new FuncControlTemplate<Button>(BuildCardButtonTemplate)
            }
        );

        // On hover only the border colour of the "Rand" element changes; the background stays at
        // its template value.
        Style pointerOverStyle = new Style(
            x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("Rand")
        );
        pointerOverStyle.Add(
            new Setter
            {
                Property = Border.BorderBrushProperty,
                Value = FindStaticResource("PsBrushBorder")
            }
        );
        controlTheme.Add(pointerOverStyle);

        // Added after the hover style, so for a button that is both hovered and has the Aktiv
        // class, the later style's PsBrushAccent border wins over PsBrushBorder.
        Style aktivStyle = new Style(
            x => x.Nesting().Class("Aktiv").Template().OfType<Border>().Name("Rand")
        );
        aktivStyle.Add(
            new Setter
            {
                Property = Border.BorderBrushProperty,
                Value = FindStaticResource("PsBrushAccent")
            }
        );
        aktivStyle.Add(
            new Setter
            {
                Property = Border.BackgroundProperty,
                Value = FindStaticResource("PsBrushReiterAktiv")
            }
        );
        controlTheme.Add(aktivStyle);
        return controlTheme;
    }

    /// <summary>
    /// Builds a fresh Border with a content presenter for each button; the name "Rand" must match
    /// the selectors in BuildCardButtonTheme.
    /// </summary>
    private Control BuildCardButtonTemplate(Button button, INameScope scope)
    {
        Border border = new Border();
        border.Name = "Rand";
        scope.Register("Rand", border);
        // Template priority is lower than style priority, so the hover and Aktiv setters can
        // override the background and border brush set here; with local priority they could not.
        border.SetValue(
            Decorator.PaddingProperty,
            new Thickness(10.0, 10.0, 10.0, 10.0),
            BindingPriority.Template
        );
        border.SetValue(
            Border.CornerRadiusProperty,
            new CornerRadius(14.0, 14.0, 14.0, 14.0),
            BindingPriority.Template
        );
        border.SetValue(
            Border.BackgroundProperty,
            FindStaticResource("PsBrushInputBg") as IBrush,
            BindingPriority.Template
        );
        border.SetValue(
            Border.BorderThicknessProperty,
            new Thickness(1.0, 1.0, 1.0, 1.0),
            BindingPriority.Template
        );
        border.SetValue(
            Border.BorderBrushProperty,
            new ImmutableSolidColorBrush(16777215u),
            BindingPriority.Template
        );

        // The presenter takes Content, ContentTemplate and the Stretch content alignment from the
        // button, so card content fills the 10-unit padded width of the border.
        ContentPresenter contentPresenter = new ContentPresenter();
        border.Child = contentPresenter;
        contentPresenter.Name = "PART_ContentPresenter";
        scope.Register("PART_ContentPresenter", contentPresenter);
        contentPresenter.Bind(
            ContentPresenter.ContentProperty,
            new TemplateBinding(ContentControl.ContentProperty)
        );
        contentPresenter.Bind(
            ContentPresenter.ContentTemplateProperty,
            new TemplateBinding(ContentControl.ContentTemplateProperty)
        );
        contentPresenter.Bind(
            ContentPresenter.HorizontalContentAlignmentProperty,
            new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty)
        );
        return border;
    }

    private ControlTheme BuildSectionLabelTheme()
    {
        ControlTheme controlTheme = new ControlTheme();
        controlTheme.TargetType = typeof(TextBlock);
        // Inherits the PsLabel theme and only adds a 4-unit left and 8-unit vertical margin plus
        // an 11-point font.
        controlTheme.BasedOn = (ControlTheme?)FindStaticResource("PsLabel");
        controlTheme.Add(
            new Setter
            {
                Property = Layoutable.MarginProperty,
                Value = new Thickness(4.0, 8.0, 0.0, 8.0)
            }
        );
        controlTheme.Add(
            new Setter
            {
                Property = TextBlock.FontSizeProperty,
                Value = 11.0
            }
        );
        return controlTheme;
    }

    /// <summary>
    /// Each Werkstattauftragszeile item gets its visuals from BuildOrderLineContent; the item and
    /// name scope passed in are not used.
    /// </summary>
    private IDataTemplate BuildOrderLineTemplate()
    {
        return new FuncDataTemplate<Werkstattauftragszeile>(
            (zeile, scope) => BuildOrderLineContent()
        );
    }
}
