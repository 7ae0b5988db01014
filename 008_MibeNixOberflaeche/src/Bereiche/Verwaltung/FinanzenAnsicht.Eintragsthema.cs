/*
 * Builds a list-entry theme without the usual item chrome: entries take no focus, stretch full
 * width and show only their content.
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
using Avalonia.Styling;
using Avalonia.Threading;
using MibeNix.Finanzen;
namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;
public partial class FinanzenAnsicht : UserControl
{
    private static ControlTheme ErstelleEintragsThema()
    {
        var thema = new ControlTheme(typeof(ListBoxItem));
        // Entries cannot receive keyboard focus, even when clicked.
        thema.Setters.Add(new Setter(InputElement.FocusableProperty, false));
        thema.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        // With only a presenter in the template, the item itself draws no background, border or
        // selection highlight.
        thema.Setters.Add(new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<ListBoxItem>((_, bereich) =>
        {
            var inhalt = new ContentPresenter { Name = "PART_ContentPresenter" };
            // Without these template bindings the presenter would receive no content and show
            // nothing.
            inhalt.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
            inhalt.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
            inhalt.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
            // Registering under this name lets the item locate its presenter.
            return inhalt.RegisterInNameScope(bereich);
        })));
        return thema;
    }
}
