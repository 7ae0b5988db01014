/*
 * Builds in code the item templates for a phone finance list: reportable entries with a report
 * button, amount entries with the amount on the right, and plain notes. Each template makes a
 * fresh control tree whose parts bind by name to properties of the item in its data context.
 * Themes come from resource keys through SetzeThema. The report button takes its command from the
 * data context of the nearest enclosing ItemsControl and passes its own item as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyFinanzenAnsicht : UserControl
{
    /// <summary>
    /// The lambdas ignore the item and the name scope, so each call builds a new, unshared control
    /// tree.
    /// </summary>
    internal static readonly FuncDataTemplate<object> MeldbarerEintragVorlage = new((_, _) => BaueMeldbarenEintrag());
    internal static readonly FuncDataTemplate<object> BetragsEintragVorlage = new((_, _) => BaueBetragsEintrag());
    internal static readonly FuncDataTemplate<object> HinweisVorlage = new((_, _) => BaueHinweis());

    public HandyFinanzenAnsicht() => InitializeComponent();

    private static Grid BaueMeldbarenEintrag()
    {
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 10)
        };

        // The right margin keeps the texts 10 units away from the button in the Auto column.
        var texte = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
        zeile.Children.Add(texte);

        var titel = new TextBlock();
        texte.Children.Add(titel);
        SetzeThema(titel, "PsBody");
        titel.TextWrapping = TextWrapping.Wrap;
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));

        var details = new TextBlock();
        texte.Children.Add(details);
        SetzeThema(details, "Klein");
        details.TextWrapping = TextWrapping.Wrap;

        var datum = new Run();
        // The detail line is made of runs that read like "date · status", with each part bound one
        // way to the item.
        datum.Bind(Run.TextProperty, new Binding("Datum") { Mode = BindingMode.OneWay });
        details.Inlines!.Add(datum);

        details.Inlines.Add(new Run { Text = " · " });

        var status = new Run();
        status.Bind(Run.TextProperty, new Binding("Status") { Mode = BindingMode.OneWay });
        details.Inlines.Add(status);

        var melden = new Button();
        zeile.Children.Add(melden);
        // Column 1 is Auto, so the button takes its own width and the text column fills the rest.
        Grid.SetColumn(melden, 1);
        SetzeThema(melden, "PsQuietButton");
        melden.Padding = new Thickness(10, 4, 10, 4);
        melden.VerticalAlignment = VerticalAlignment.Center;

        // If TextExtension gives a binding, the button content is bound so it can change later;
        // any other value is set once.
        var inhalt = new TextExtension("Melden").ProvideValue(null!);
        if (inhalt is BindingBase inhaltsBindung)
            melden.Bind(ContentControl.ContentProperty, inhaltsBindung);
        else
            melden.Content = inhalt;

        // The button is hidden for items whose KannGemeldetWerden is false.
        melden.Bind(Visual.IsVisibleProperty, new Binding("KannGemeldetWerden"));
        // The button's own DataContext is the item, so the command is taken from the
        // ItemsControl's DataContext instead.
        melden.Bind(Button.CommandProperty, new Binding("DataContext.MeldenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
        });
        // An empty binding passes the whole item as the command parameter.
        melden.Bind(Button.CommandParameterProperty, new Binding());

        return zeile;
    }

    private static Grid BaueBetragsEintrag()
    {
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 10)
        };

        var texte = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
        zeile.Children.Add(texte);

        var titel = new TextBlock();
        texte.Children.Add(titel);
        SetzeThema(titel, "PsBody");
        titel.TextWrapping = TextWrapping.Wrap;
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));

        var beschreibung = new TextBlock();
        texte.Children.Add(beschreibung);
        SetzeThema(beschreibung, "Klein");
        // Unlike the title, the description does not wrap.
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));

        var betrag = new TextBlock();
        zeile.Children.Add(betrag);
        Grid.SetColumn(betrag, 1);
        SetzeThema(betrag, "PsBody");
        betrag.FontWeight = FontWeight.SemiBold;
        betrag.VerticalAlignment = VerticalAlignment.Center;
        betrag.Bind(TextBlock.TextProperty, new Binding("BetragText"));

        return zeile;
    }

    private static TextBlock BaueHinweis()
    {
        var hinweis = new TextBlock { Margin = new Thickness(0, 6, 0, 6) };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Text"));
        return hinweis;
    }

    /// <summary>
    /// The theme follows the resource's observable, so it is set once the key resolves, for example
    /// after the element joins the tree, and it changes when the resource changes.
    /// </summary>
    private static void SetzeThema(StyledElement element, string schluessel) =>
        element.Bind(ThemeProperty, element.GetResourceObservable(schluessel));
}
