/*
 * Builds in code the item templates for this view: letter cards, plain text entries, and
 * part-selection buttons laid out in a wrap panel. Each template's factory creates a fresh control
 * tree per item. Item data is bound through the item's own DataContext, while commands come from
 * the enclosing PartnerschaftAnsicht's DataContext. Themes and brushes are looked up by resource
 * key, and a missing or mismatched key leaves that property null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Spedition;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    /// <summary>
    /// Expression-bodied, so every read of one of these properties returns a new template instance.
    /// </summary>
    private IDataTemplate BriefVorlage => new FuncDataTemplate<object>((_, _) => BaueBrief());

    private IDataTemplate EintragVorlage => new FuncDataTemplate<object>((_, _) => BaueEintrag());

    private ITemplate<Panel?> TeilwahlPanel => new FuncTemplate<Panel?>(() => new WrapPanel());

    private IDataTemplate TeilwahlVorlage => new FuncDataTemplate<object>((_, _) => BaueTeilwahl());

    /// <summary>
    /// Reaches the view's model from inside an item template, whose DataContext is the item, by
    /// walking up to the nearest PartnerschaftAnsicht; "ZiehZurueckCommand" becomes the path
    /// "DataContext.ZiehZurueckCommand".
    /// </summary>
    private static Binding AnsichtBindung(string pfad) => new Binding("DataContext." + pfad)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
        {
            AncestorType = typeof(PartnerschaftAnsicht)
        }
    };

    private T? Ressource<T>(string schluessel) where T : class => this.FindResource(schluessel) as T;

    private static void SetzeText(ContentControl ziel, string schluessel)
    {
        // ProvideValue can yield a binding or a plain value: a binding is attached so the content
        // follows it, and anything else is assigned once.
        var text = new TextExtension(schluessel).ProvideValue(null!);
        if (text is BindingBase bindung)
            ziel.Bind(ContentControl.ContentProperty, bindung);
        else
            ziel.Content = text;
    }

    private Control BaueBrief()
    {
        var brief = new Border { Theme = Ressource<ControlTheme>("Brief") };
        var inhalt = new StackPanel();
        brief.Child = inhalt;

        // The empty Binding hands the letter item itself to the "Briefkopf" template, just as the
        // last section does for "Gespraech".
        inhalt.Children.Add(new ContentControl
        {
            [!ContentControl.ContentProperty] = new Binding(),
            ContentTemplate = Ressource<IDataTemplate>("Briefkopf")
        });

        inhalt.Children.Add(new Border
        {
            Theme = Ressource<ControlTheme>("Briefnachricht"),
            Child = new TextBlock
            {
                Theme = Ressource<ControlTheme>("PsMessname"),
                TextWrapping = TextWrapping.Wrap,
                FontStyle = FontStyle.Italic,
                Foreground = Ressource<IBrush>("PsBrushTextPrimary"),
                [!TextBlock.TextProperty] = new Binding("Nachricht")
            }
        });

        // Withdrawing is offered on sent letters only; the talk button shows on both.
        var aktionen = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 12, 0, 0)
        };

        var zurueckziehen = new Button { Theme = Ressource<ControlTheme>("PsQuietButton") };
        SetzeText(zurueckziehen, "Zurückziehen");
        zurueckziehen[!Button.CommandProperty] = AnsichtBindung("ZiehZurueckCommand");
        zurueckziehen[!Visual.IsVisibleProperty] = new Binding("!Eingehend");
        // The letter itself is the parameter, so the single view-level command knows which letter
        // to withdraw.
        zurueckziehen[!Button.CommandParameterProperty] = new Binding();
        aktionen.Children.Add(zurueckziehen);

        // Content and command bind to the letter item, not the view, so each letter toggles its
        // own conversation.
        aktionen.Children.Add(new Button
        {
            Theme = Ressource<ControlTheme>("PsQuietButton"),
            Margin = new Thickness(8, 0, 0, 0),
            [!ContentControl.ContentProperty] = new Binding("Gespraechsknopf"),
            [!Button.CommandProperty] = new Binding("KlappGespraechCommand")
        });
        inhalt.Children.Add(aktionen);

        inhalt.Children.Add(new ContentControl
        {
            [!ContentControl.ContentProperty] = new Binding(),
            ContentTemplate = Ressource<IDataTemplate>("Gespraech")
        });

        return brief;
    }

    private Control BaueEintrag()
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Bezeichnung")
        };
    }

    private Control BaueTeilwahl()
    {
        var knopf = new Button { Theme = Ressource<ControlTheme>("PsHuelle") };
        knopf.Classes.Add("teilwahl");
        // Adds or removes the "aktiv" class as IstAktiv changes, so styles can mark the selected
        // part.
        knopf.BindClass("aktiv", new Binding("IstAktiv"), null!);
        knopf[!ContentControl.ContentProperty] = new Binding("Bezeichnung");
        // As with withdrawing, the command lives on the view's model and receives the clicked item
        // as its parameter.
        knopf[!Button.CommandProperty] = AnsichtBindung("TeilWaehlenCommand");
        knopf[!Button.CommandParameterProperty] = new Binding();
        return knopf;
    }
}
