/*
 * Builds in code the card for one tariff: a header with name and contribution, a recommended
 * marker, a list of service points, a calculation note, a switch button and a current-tariff
 * marker. All shown data comes from bindings against the card's DataContext, so the card expects a
 * tariff entry there. Styles are taken from resource keys through SetzeThema, and fixed labels go
 * through SetzeText.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    internal static Control ErstelleTarifKarte()
    {
        var karte = new Border();
        SetzeThema(karte, "FinKasten");
        karte.Margin = new Thickness(0, 0, 0, 8);

        var inhalt = new StackPanel();
        karte.Child = inhalt;

        var kopf = new DockPanel();
        inhalt.Children.Add(kopf);

        var beitrag = new TextBlock();
        // The contribution is added before the name so it docks right, and the name, as the last
        // child, fills the remaining width.
        kopf.Children.Add(beitrag);
        DockPanel.SetDock(beitrag, Dock.Right);
        SetzeThema(beitrag, "PsMesswert");
        beitrag.Bind(TextBlock.TextProperty, new Binding("Beitragstext"));

        var name = new TextBlock();
        kopf.Children.Add(name);
        SetzeThema(name, "PsBody");
        name.FontWeight = FontWeight.SemiBold;
        name.TextWrapping = TextWrapping.Wrap;
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        var empfohlen = new TextBlock();
        inhalt.Children.Add(empfohlen);
        SetzeThema(empfohlen, "PsMessname");
        empfohlen.FontSize = 12;
        // Bound to the resource observable rather than set once, so the accent colour follows
        // later resource changes.
        empfohlen.Bind(TextBlock.ForegroundProperty, empfohlen.GetResourceObservable("PsBrushAccent"));
        SetzeText(empfohlen, TextBlock.TextProperty, "Empfohlen");
        empfohlen.Bind(IsVisibleProperty, new Binding("Empfohlen"));

        var leistungen = new ItemsControl();
        inhalt.Children.Add(leistungen);
        leistungen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Punkte"));
        leistungen.Margin = new Thickness(0, 6, 0, 0);
        // Each string in Punkte gets a fresh row; the template arguments are ignored because the
        // row binds to its own DataContext.
        leistungen.ItemTemplate = new FuncDataTemplate<string>((_, _) => ErstelleLeistungZeile());

        var hinweis = new TextBlock();
        inhalt.Children.Add(hinweis);
        SetzeThema(hinweis, "PsMessname");
        hinweis.Margin = new Thickness(0, 6, 0, 8);
        hinweis.FontSize = 11;
        hinweis.TextWrapping = TextWrapping.Wrap;
        hinweis.Bind(TextBlock.TextProperty, new Binding("Beitragsrechnung"));

        var wechseln = new Button();
        inhalt.Children.Add(wechseln);
        SetzeThema(wechseln, "PsQuietButton");
        wechseln.Padding = new Thickness(14, 6, 14, 6);
        wechseln.HorizontalAlignment = HorizontalAlignment.Left;
        SetzeText(wechseln, ContentControl.ContentProperty, "Wechseln");
        wechseln.Bind(IsVisibleProperty, new Binding("KannWechseln"));
        // The command lives on the insurance area, the DataContext of the second ItemsControl up:
        // the first one is the tariff list of the insurance entry, whose DataContext is the entry.
        wechseln.Bind(Button.CommandProperty, new Binding("DataContext.WechselnCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl),
                AncestorLevel = 2
            }
        });
        // An empty binding passes the card's DataContext, the tariff itself, as the parameter, so
        // the shared command knows which tariff to switch to.
        wechseln.Bind(Button.CommandParameterProperty, new Binding());

        var aktuell = new TextBlock();
        inhalt.Children.Add(aktuell);
        SetzeThema(aktuell, "PsMessname");
        aktuell.FontSize = 12;
        SetzeText(aktuell, TextBlock.TextProperty, "Aktueller Tarif");
        aktuell.Bind(IsVisibleProperty, new Binding("Aktuell"));

        return karte;
    }

    private static Control ErstelleLeistungZeile()
    {
        var zeile = new TextBlock();
        SetzeThema(zeile, "PsMessname");
        zeile.FontSize = 12;
        zeile.TextWrapping = TextWrapping.Wrap;
        // An empty binding shows the item itself, which here is the service string.
        zeile.Bind(TextBlock.TextProperty, new Binding());
        return zeile;
    }

    private static void SetzeThema(StyledElement element, string schluessel)
    {
        // Binding to the observable resolves the key once the element can see the resource, and
        // updates the theme if the resource changes.
        element.Bind(ThemeProperty, element.GetResourceObservable(schluessel));
    }

    private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        // The extension may return either a binding or a plain value, so both cases are handled
        // below.
        object? wert = new TextExtension(schluessel).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
