/*
 * Builds one card control for a single target entry, in code rather than markup. The card is a
 * flat button: its command comes from the DataContext of the element named "Zielblock", and its
 * command parameter is the card's own data item. Inside, a vertical stack holds a header with the
 * Kennung badge and a right-aligned time, then the value, a progress bar for Stand.Anteil, a hint
 * and a description. Each part gets its look through SetzeThema, which binds the element's theme
 * to a resource looked up by key.
 */
namespace MibeNix.Oberflaeche.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

public partial class ShellAnsicht : UserControl
{
    private static Control BaueZielKarte()
    {
        var karte = new Button();
        SetzeThema(karte, "ZbFlach");
        // The command is read from the named element's DataContext, because the card's own
        // DataContext is the single entry. This only resolves if "Zielblock" is found in the
        // card's name scope.
        karte.Bind(Button.CommandProperty, new Binding("DataContext.AuswaehlenCommand") { ElementName = "Zielblock" });
        // A Binding with no path binds to the DataContext itself, so the clicked entry is passed
        // as the command parameter.
        karte.Bind(Button.CommandParameterProperty, new Binding());

        var stapel = new StackPanel();
        karte.Content = stapel;

        // The grid has no rows or columns, so the badge and the time share one cell; the time's
        // right alignment keeps it apart from the badge.
        var kopf = new Grid();
        stapel.Children.Add(kopf);

        var marke = new Border();
        SetzeThema(marke, "ZbMarke");
        kopf.Children.Add(marke);

        var markenText = new TextBlock();
        SetzeThema(markenText, "ZbMarkentext");
        markenText.Bind(TextBlock.TextProperty, new Binding("Kennung"));
        marke.Child = markenText;

        var zeitText = new TextBlock();
        SetzeThema(zeitText, "ZbText");
        zeitText.HorizontalAlignment = HorizontalAlignment.Right;
        zeitText.VerticalAlignment = VerticalAlignment.Center;
        zeitText.Bind(TextBlock.TextProperty, new Binding("Stand.Zeitangabe"));
        kopf.Children.Add(zeitText);

        var wertText = new TextBlock();
        SetzeThema(wertText, "ZbKartengross");
        wertText.Margin = new Thickness(0d, 6d, 0d, 0d);
        wertText.Bind(TextBlock.TextProperty, new Binding("Stand.Wert"));
        stapel.Children.Add(wertText);

        var balken = new ProgressBar();
        SetzeThema(balken, "PsWertBalken");
        balken.Margin = new Thickness(0d, 8d, 0d, 0d);
        // OneWay keeps the bar display-only, so a change to its Value is never written back to
        // Stand.Anteil.
        balken.Bind(ProgressBar.ValueProperty, new Binding("Stand.Anteil") { Mode = BindingMode.OneWay });
        stapel.Children.Add(balken);

        var hinweisText = new TextBlock();
        SetzeThema(hinweisText, "ZbText");
        hinweisText.Margin = new Thickness(0d, 6d, 0d, 0d);
        hinweisText.Bind(TextBlock.TextProperty, new Binding("Stand.Hinweis"));
        stapel.Children.Add(hinweisText);

        var beschreibungText = new TextBlock();
        SetzeThema(beschreibungText, "ZbText");
        beschreibungText.Margin = new Thickness(0d, 2d, 0d, 0d);
        beschreibungText.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));
        stapel.Children.Add(beschreibungText);

        return karte;
    }

    private static void SetzeThema(StyledElement element, string schluessel)
    {
        // The resource observable yields the value for the key and pushes a new one when that
        // resource changes, so the theme follows it.
        element.Bind(StyledElement.ThemeProperty, element.GetResourceObservable(schluessel));
    }
}
