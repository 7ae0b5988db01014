/*
 * Builds parts of a dispatch view's layout in code rather than markup, for a partial Avalonia
 * UserControl. Each builder returns a control whose content, visibility and commands come from
 * bindings by property name against whatever DataContext the control inherits. One builder
 * assembles a freight group: a header row, a wrapping list of cards drawn with the Frachtkarte
 * template, and a "more" button. Others build a two-way selection checkbox, text blocks that pass
 * their item through the Anzeige.Stadt converter, and plain wrap panels.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    /// <summary>
    /// The returned panel stacks header row, card list and more button vertically in that order,
    /// and the whole group hides when Zeige is false.
    /// </summary>
    private Control BaueFrachtGruppe()
    {
        var gruppe = new StackPanel
        {
            Margin = new Thickness(0, 8, 0, 8)
        };
        gruppe.Bind(IsVisibleProperty, new Binding("Zeige"));

        var kopfzeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 10)
        };
        gruppe.Children.Add(kopfzeile);

        var titel = new TextBlock
        {
            Theme = this.FindResource("PsHeading") as ControlTheme,
            FontSize = 17
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        kopfzeile.Children.Add(titel);

        var untertitel = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
        kopfzeile.Children.Add(untertitel);

        var frachten = new ItemsControl
        {
            ItemTemplate = this.FindResource("Frachtkarte") as IDataTemplate,
            ItemsPanel = new FuncTemplate<Panel?>(BaueFrachtPanel)
        };
        frachten.Bind(ItemsControl.ItemsSourceProperty, new Binding("Karten"));
        gruppe.Children.Add(frachten);

        var mehrKnopf = new Button
        {
            Theme = this.FindResource("PsQuietButton") as ControlTheme,
            HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(14, 7, 14, 7)
        };
        mehrKnopf.Bind(ContentControl.ContentProperty, new Binding("Mehrtext"));
        // The button is shown only while ZeigeMehr is true.
        mehrKnopf.Bind(IsVisibleProperty, new Binding("ZeigeMehr"));
        // A click runs MehrZeigenCommand taken from the group's data context.
        mehrKnopf.Bind(Button.CommandProperty, new Binding("MehrZeigenCommand"));
        gruppe.Children.Add(mehrKnopf);

        return gruppe;
    }

    private static Panel BaueFrachtPanel()
    {
        return new WrapPanel();
    }

    private Control BaueAuswahlEintrag()
    {
        var eintrag = new CheckBox
        {
            Theme = this.FindResource("PsCheckBox") as ControlTheme,
            Margin = new Thickness(0, 4, 0, 4)
        };
        eintrag.Bind(ContentControl.ContentProperty, new Binding("Bezeichnung"));
        // TwoWay writes each tick or untick back to IstAusgewaehlt, not only reading it.
        eintrag.Bind(CheckBox.IsCheckedProperty, new Binding("IstAusgewaehlt") { Mode = BindingMode.TwoWay });
        return eintrag;
    }

    private static Control BaueStadtText()
    {
        var text = new TextBlock();
        // A binding without a path hands the whole data item to Anzeige.Stadt.
        text.Bind(TextBlock.TextProperty, new Binding { Converter = Anzeige.Stadt });
        return text;
    }

    private static Control BaueStadtTextZwei()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding { Converter = Anzeige.Stadt });
        return text;
    }

    private static Control BaueStadtTextDrei()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding { Converter = Anzeige.Stadt });
        return text;
    }

    private static Panel BaueUmbruchPanel()
    {
        return new WrapPanel();
    }
}
