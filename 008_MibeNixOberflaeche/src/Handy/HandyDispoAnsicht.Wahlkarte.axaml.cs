/*
 * Builds in code the parts of a selectable destination card for the phone dispatch view.
 * ErstelleWahlkarte returns a Button that shows a freight image next to stacked text lines, each
 * bound to a property of the card's item. Tapping the card runs the view model's
 * ZielWaehlenCommand with that item as its parameter. ErstelleLeerzielVorlage provides a template
 * for Leerzielknopf items. Lauftext supplies the localized inline label text that the card uses.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyDispoAnsicht : UserControl
{
    /// <summary>
    /// The card's own DataContext is the item, so the command binding searches upward for the
    /// enclosing HandyDispoAnsicht and reads the command from that view's DataContext. The empty
    /// Binding for CommandParameter passes the item itself. The themes and brushes are looked up in
    /// the application resources each time a card is built.
    /// </summary>
    private static Control ErstelleWahlkarte() => new Button
    {
        Theme = (ControlTheme)Application.Current.FindResource("Wahlkarte")!,
        [!Button.CommandProperty] = new Binding("DataContext." + nameof(DispoViewModel.ZielWaehlenCommand))
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(HandyDispoAnsicht)
            }
        },
        [!Button.CommandParameterProperty] = new Binding(),
        Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions { new(GridLength.Auto), new(GridLength.Star) },
            Children =
            {
                new FrachtBild { Width = 44, Height = 33, VerticalAlignment = VerticalAlignment.Center,
                    [!FrachtBild.FrachtProperty] = new Binding("Fracht") },
                new StackPanel { Margin = new Thickness(10, 0, 0, 0), [Grid.ColumnProperty] = 1,
                    Children =
                    {
                        new TextBlock { Theme = (ControlTheme)Application.Current.FindResource("PsBody")!,
                            FontWeight = FontWeight.SemiBold,
                            TextWrapping = TextWrapping.Wrap,
                            Foreground = (IBrush?)Application.Current.FindResource("PsBrushPause"),
                            [!TextBlock.TextProperty] = new Binding("Auftragslos") },
                        new TextBlock { Theme = (ControlTheme)Application.Current.FindResource("Klein")!,
                            Inlines =
                            {
                                Lauftext("nach"),
                                " ",
                                new Run { FontWeight = FontWeight.SemiBold,
                                    Foreground = (IBrush?)Application.Current.FindResource("PsBrushTextPrimary"),
                                    [!Run.TextProperty] = new Binding("Ziel")
                                    {
                                        Mode = BindingMode.OneWay,
                                        Converter = Anzeige.Stadt
                                    } },
                                " ",
                                new Run { [!Run.TextProperty] = new Binding("Eintrag")
                                    {
                                        Mode = BindingMode.OneWay
                                    } }
                            }
                        },
                        new TextBlock { Theme = (ControlTheme)Application.Current.FindResource("Klein")!,
                            [!TextBlock.TextProperty] = new Binding("KurzInfo") },
                        new TextBlock { Theme = (ControlTheme)Application.Current.FindResource("Klein")!,
                            Foreground = (IBrush?)Application.Current.FindResource("PsBrushFahrt"),
                            [!TextBlock.TextProperty] = new Binding("Nachtarbeit"),
                            [!IsVisibleProperty] = new Binding("Info") },
                        new TextBlock { Theme = (ControlTheme)Application.Current.FindResource("Klein")!,
                            Margin = new Thickness(0, 4, 0, 0), Opacity = 0.85,
                            [!TextBlock.TextProperty] = new Binding("Hinweis") }
                    } }
            }
        }
    };

    /// <summary>
    /// The template matches only Leerzielknopf items. Both lambda arguments are ignored, so every
    /// use builds a fresh tree from ErstelleLeerzielInhalt, whatever the item holds.
    /// </summary>
    private static IDataTemplate ErstelleLeerzielVorlage() =>
        new FuncDataTemplate<Leerzielknopf>((_, _) => ErstelleLeerzielInhalt());

    /// <summary>
    /// Returns a Run for an Inlines collection, such as the "nach" label that precedes the bound
    /// destination city.
    /// </summary>
    private static Run Lauftext(string schluessel)
    {
        var lauf = new Run();
        // ProvideValue gets a null service provider, and its result is either a binding or a plain
        // value.
        var wert = new TextExtension(schluessel).ProvideValue(null!);
        // A binding keeps the Run's text tied to its source. Any other value is used once as fixed
        // text, and a non-string leaves Text null.
        if (wert is BindingBase bindung)
            lauf.Bind(Run.TextProperty, bindung);
        else
            lauf.Text = wert as string;
        return lauf;
    }
}
