/*
 * Builds controls in code for this view: a title line, a wrapping panel, a selection button per
 * part and a checkbox per option, each bound to properties of its own data context. Buttons hand
 * their item to a command on the enclosing view's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Styling;
#nullable disable
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
public partial class PartnerschaftAnsicht : Avalonia.Controls.UserControl
{
    private Control ErstelleTitelZeile()
    {
        var textBlock = new TextBlock();
        textBlock.Bind(TextBlock.TextProperty, new Binding("Titel"));
        return textBlock;
    }

    private Control ErstelleTeilPanel()
    {
        return new WrapPanel();
    }

    private Control ErstelleTeilSchaltflaeche()
    {
        var button = new Button();
        // If the key is missing or is not a ControlTheme, the cast gives null and the default
        // theme stays.
        button.Theme = this.FindResource("PsHuelle") as ControlTheme;
        button.Classes.Add("teilwahl");
        button.BindClass("aktiv", new Binding("IstAktiv"), null);
        button.Bind(ContentControl.ContentProperty, new Binding("Bezeichnung"));
        // The button's own data context is the item, so the binding climbs to the enclosing view
        // for the command.
        button.Bind(Button.CommandProperty, new Binding("DataContext.TeilWaehlenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(PartnerschaftAnsicht)
            }
        });
        // A path-less binding passes the whole item as parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        return button;
    }

    private Control ErstelleOptionsFeld()
    {
        var checkBox = new CheckBox();
        checkBox.Theme = this.FindResource("PsCheckBox") as ControlTheme;
        checkBox.Margin = new Thickness(0, 0, 0, 4);
        checkBox.Bind(ContentControl.ContentProperty, new Binding("Bezeichnung"));
        // Two-way, so ticking the box writes back into the item.
        checkBox.Bind(ToggleButton.IsCheckedProperty, new Binding("IstAusgewaehlt") { Mode = BindingMode.TwoWay });
        return checkBox;
    }
}
