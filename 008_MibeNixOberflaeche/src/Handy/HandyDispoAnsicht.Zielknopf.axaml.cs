/*
 * Builds a styled button for one target item, binding its label, tooltip and click command through
 * bindings, and wraps content creation in a data template keyed on the Zielknopf type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using MibeNix.Dispo;
using MibeNix.Oberflaeche;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>
/// Dispo-Ansicht für das Handy.
/// </summary>
public partial class HandyDispoAnsicht : UserControl
{
    private Button ErstelleZielSchaltflaeche()
    {
        var knopf = new Button
        {
            Theme = this.FindResource("PsQuietButton") as ControlTheme,
            Margin = new Thickness(0, 0, 0, 6),
            MinHeight = 44,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        knopf.Bind(ContentControl.ContentProperty, new Binding("Bezeichnung"));
        knopf.Bind(ToolTip.TipProperty, new Binding("Beschreibung"));
        // The button's own DataContext is the item, so the command is taken from the nearest
        // HandyDispoAnsicht ancestor's DataContext; it resolves only once the button sits inside
        // that view.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.ZielAnsteuernCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(HandyDispoAnsicht),
            },
        });
        // A binding with no path yields the DataContext itself, so the command receives the whole
        // item.
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    private IDataTemplate ErstelleZielknopfVorlage()
    {
        // Both template arguments are ignored; every Zielknopf item gets fresh content from
        // ErstelleZielknopfInhalt.
        return new FuncDataTemplate<Zielknopf>((_, _) => ErstelleZielknopfInhalt());
    }
}
