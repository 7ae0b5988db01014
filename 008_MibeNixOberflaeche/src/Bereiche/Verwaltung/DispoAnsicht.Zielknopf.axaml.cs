/*
 * Builds the card-like buttons the dispatch view shows for selectable targets, as Avalonia
 * function templates that create a fresh control tree per item. Each card reads its texts, freight
 * picture and notice from the item through bindings. Pressing it runs the enclosing view's
 * selection command with the item as parameter. Themes and brushes are looked up from resources
 * when the card is built.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht : UserControl
{
    private FuncDataTemplate<object> ZielknopfVorlage()
    {
        // Both factory arguments are ignored: the card takes its data from the DataContext
        // Avalonia assigns to the built control, not from the item passed here.
        return new FuncDataTemplate<object>((_, _) => BaueZielknopf());
    }

    private FuncDataTemplate<Leerzielknopf> LeerzielknopfVorlage()
    {
        return new FuncDataTemplate<Leerzielknopf>((_, _) => BaueLeerzielknopf());
    }

    private Button BaueZielknopf()
    {
        // If a resource lookup fails, the as cast yields null and the control keeps its default
        // look instead of throwing.
        var knopf = new Button
        {
            Theme = this.FindResource("Wahlkarte") as ControlTheme
        };
        knopf.Bind(ToolTip.TipProperty, new Binding("Hinweis"));
        // The path goes through the nearest ancestor UserControl's DataContext, so the command
        // comes from the view's model, not from the item the card shows.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.ZielWaehlenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        // An empty binding yields the card's own DataContext, so the command receives the whole
        // item.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var zeile = new StackPanel
        {
            Orientation = Orientation.Horizontal
        };
        knopf.Content = zeile;

        var bild = new FrachtBild
        {
            Width = 40,
            Height = 30,
            VerticalAlignment = VerticalAlignment.Center
        };
        bild.Bind(FrachtBild.FrachtProperty, new Binding("Fracht"));
        zeile.Children.Add(bild);

        var spalte = new StackPanel
        {
            Margin = new Avalonia.Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        zeile.Children.Add(spalte);

        var titel = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("PsBrushPause") as IBrush
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Ladungstext"));
        spalte.Children.Add(titel);

        var ziel = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            FontSize = 12
        };
        var nach = new Run();
        // ProvideValue may return a binding, which keeps the Run updated, or a finished value,
        // which is copied once; a null result leaves the Run without text.
        var nachText = new TextExtension("nach").ProvideValue(null!);
        if (nachText is BindingBase nachBindung)
            nach.Bind(Run.TextProperty, nachBindung);
        else
            nach.Text = nachText?.ToString();
        ziel.Inlines!.Add(nach);
        // Plain spaces keep "nach", the city and the company apart within one text line.
        ziel.Inlines.Add(" ");
        var stadt = new Run
        {
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("PsBrushTextPrimary") as IBrush
        };
        stadt.Bind(Run.TextProperty, new Binding("Stadt")
        {
            Mode = BindingMode.OneWay,
            Converter = Anzeige.Stadt
        });
        ziel.Inlines.Add(stadt);
        ziel.Inlines.Add(" ");
        var zusatz = new Run();
        zusatz.Bind(Run.TextProperty, new Binding("Firmatext")
        {
            Mode = BindingMode.OneWay
        });
        ziel.Inlines.Add(zusatz);
        spalte.Children.Add(ziel);

        var zeitraum = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            FontSize = 12
        };
        zeitraum.Bind(TextBlock.TextProperty, new Binding("Wahlinfo"));
        spalte.Children.Add(zeitraum);

        var meldung = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            FontSize = 12,
            Foreground = this.FindResource("PsBrushFahrt") as IBrush
        };
        meldung.Bind(TextBlock.TextProperty, new Binding("Marke"));
        // The notice line is hidden unless HatMarke is true, so cards without a notice take no
        // extra height.
        meldung.Bind(IsVisibleProperty, new Binding("HatMarke"));
        spalte.Children.Add(meldung);

        // The bindings stay unresolved until the template host gives the returned button its item
        // as DataContext.
        return knopf;
    }
}
