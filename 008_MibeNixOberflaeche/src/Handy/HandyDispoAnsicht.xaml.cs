/*
 * Builds pieces of a phone view's look in code: a control-template body for a rounded, bordered
 * field, a list-row theme layered on the "PsListRow" resource, and a data template for Kettenglied
 * items. The field binds its background, border brush and padding to the templated control, so
 * these follow the control's own values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyDispoAnsicht : UserControl
{
    /// <summary>
    /// Registers the Border and the ContentPresenter in the given name scope, so template lookups
    /// by name find them; the presenter uses the PART_ContentPresenter name under which content
    /// controls look for their presenter.
    /// </summary>
    private static Control BaueFeld(TemplatedControl vorlage, INameScope bereich)
    {
        var feld = new Border { Name = "Feld" };
        bereich.Register("Feld", feld);
        feld.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        feld.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        feld.SetValue(Border.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0), BindingPriority.Template);
        feld.SetValue(Border.CornerRadiusProperty, new CornerRadius(10.0, 10.0, 10.0, 10.0), BindingPriority.Template);
        feld.Bind(Decorator.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));

        var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" };
        feld.Child = inhalt;
        bereich.Register("PART_ContentPresenter", inhalt);
        inhalt.SetValue(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Left, BindingPriority.Template);
        inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        return feld;
    }

    private ControlTheme BaueZeilenThema()
    {
        // FindResource searches this control's resource scopes, so the base theme is only found
        // once the resource is reachable from here.
        var thema = new ControlTheme(typeof(ListBoxItem))
        {
            BasedOn = (ControlTheme?)this.FindResource("PsListRow")
        };
        thema.Setters.Add(new Setter(TemplatedControl.PaddingProperty, new Thickness(12.0, 10.0, 12.0, 10.0)));
        thema.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0.0, 0.0, 0.0, 6.0)));

        // Applies when the row has the :selected pseudo-class and targets the Border named "Root"
        // inside its template, raising its border from the base theme to 2 and setting 10 corner
        // radius.
        var ausgewaehlt = new Style(x => x.Nesting().Class(":selected").Template().OfType<Border>().Name("Root"));
        ausgewaehlt.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(2.0, 2.0, 2.0, 2.0)));
        ausgewaehlt.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(10.0, 10.0, 10.0, 10.0)));
        thema.Children.Add(ausgewaehlt);
        return thema;
    }

    private FuncDataTemplate<Kettenglied> BaueKettengliedVorlage()
    {
        // The item argument is ignored; each row is built only from the name scope.
        return new FuncDataTemplate<Kettenglied>((_, bereich) => BaueKettengliedZeile(bereich));
    }
}
