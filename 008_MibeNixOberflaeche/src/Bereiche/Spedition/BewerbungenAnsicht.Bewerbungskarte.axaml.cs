/*
 * Builds, in code, the visual tree of one application card for this view and returns it as a
 * button. Every element inside binds to paths on the card's own DataContext, while the click
 * command comes from the enclosing view's DataContext. Themes, brushes and fonts are looked up by
 * key from this control through SetzeRessource. SetzeRessource hands each value to Setze, which
 * binds a value that is itself a binding and stores anything else directly.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

/// <summary>
/// Ansicht der eingegangenen Bewerbungen. Jede Bewerbung erscheint als Karte,
/// deren Klick den Ansehen-Befehl des Bewerbungsmodells auslöst.
/// </summary>
public partial class BewerbungenAnsicht : UserControl
{
    /// <summary>
    /// Creates a new, independent card on each call and keeps no state of its own. What it shows
    /// depends entirely on the DataContext it inherits once placed in the tree.
    /// </summary>
    private Button BaueBewerbungskarte()
    {
        var karte = new Button
        {
            Width = 340,
            Margin = new Thickness(0, 0, 14, 14),
        };
        SetzeRessource(karte, StyledElement.ThemeProperty, "Kartenknopf");
        // The card's DataContext is the item, not the view's model, so the command is read from
        // the nearest BewerbungenAnsicht ancestor in the logical tree. Until the card is attached
        // below such a view, this binding has no source.
        karte.Bind(Button.CommandProperty, new Binding("DataContext.OeffneCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(BewerbungenAnsicht),
                Tree = TreeType.Logical,
            },
        });
        // An empty binding yields the card's own DataContext, so the command receives exactly the
        // item that was clicked.
        karte.Bind(Button.CommandParameterProperty, new Binding());

        var rahmen = new Border
        {
            Padding = new Thickness(18, 16, 18, 16),
            CornerRadius = new CornerRadius(20),
            BorderThickness = new Thickness(1),
        };
        rahmen.Classes.Add("karte");
        SetzeRessource(rahmen, Border.BackgroundProperty, "PsBrushSurface");
        karte.Content = rahmen;

        var inhalt = new StackPanel();
        rahmen.Child = inhalt;

        // The picture and the ring take their natural widths left and right, and the title block
        // gets the remaining star column. That bounded width is what lets the name's ellipsis
        // trimming take effect.
        var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        inhalt.Children.Add(kopf);

        var bild = new ContentControl { Width = 46, Height = 46, Focusable = false };
        // Passes the whole item to the "Bild" template, which decides what to render from it.
        bild.Bind(ContentControl.ContentProperty, new Binding());
        SetzeRessource(bild, ContentControl.ContentTemplateProperty, "Bild");
        kopf.Children.Add(bild);

        var titelBlock = new StackPanel
        {
            Margin = new Thickness(12, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(titelBlock, 1);
        kopf.Children.Add(titelBlock);

        var name = new TextBlock
        {
            FontSize = 15,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        SetzeRessource(name, TextBlock.FontFamilyProperty, "PsFontDisplay");
        SetzeRessource(name, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        titelBlock.Children.Add(name);

        var untertitel = new TextBlock
        {
            Margin = new Thickness(0, 2, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        SetzeRessource(untertitel, StyledElement.ThemeProperty, "PsMessname");
        untertitel.Bind(TextBlock.TextProperty, new Binding("Fahrtzeile"));
        titelBlock.Children.Add(untertitel);

        var ring = new ContentControl { Width = 62, Height = 62, Focusable = false };
        Grid.SetColumn(ring, 2);
        // Like the picture, the ring receives the whole item and its look is left to the "Ring"
        // template.
        ring.Bind(ContentControl.ContentProperty, new Binding());
        SetzeRessource(ring, ContentControl.ContentTemplateProperty, "Ring");
        kopf.Children.Add(ring);

        var stufenZeile = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 12, 0, 0),
        };
        inhalt.Children.Add(stufenZeile);

        var stufenSchild = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(9, 2, 9, 2),
        };
        SetzeRessource(stufenSchild, Border.BackgroundProperty, "PsBrushInputBg");
        stufenZeile.Children.Add(stufenSchild);

        var stufe = new TextBlock { FontSize = 11.5, FontWeight = FontWeight.SemiBold };
        stufe.Classes.Add("stufenfarbe");
        // Adds one conditional class per listed value, "stufe0" to "stufe3". Each class is applied
        // while the converter's result for Farbstufe and that value string is true, so styles
        // keyed on these names can colour the badge.
        foreach (var wert in new[] { "0", "1", "2", "3" })
        {
            stufe.BindClass("stufe" + wert, new Binding("Farbstufe")
            {
                Converter = Gleich.Wert,
                ConverterParameter = wert,
            }, null!);
        }
        SetzeRessource(stufe, TextBlock.FontFamilyProperty, "PsFont");
        stufe.Bind(TextBlock.TextProperty, new Binding("Stufentext"));
        stufenSchild.Child = stufe;

        var erfahrung = new TextBlock
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        SetzeRessource(erfahrung, StyledElement.ThemeProperty, "PsMessname");
        erfahrung.Bind(TextBlock.TextProperty, new Binding("Kurztext"));
        stufenZeile.Children.Add(erfahrung);

        // Height 36 is exactly two lines at LineHeight 18, matching MaxLines 2. Every card
        // therefore reserves the same space for the message, even when it is short or absent.
        var nachricht = new TextBlock
        {
            Margin = new Thickness(0, 12, 0, 0),
            Height = 36,
            FontSize = 12.5,
            LineHeight = 18,
            MaxLines = 2,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        nachricht.Classes.Add("nachricht");
        // The leading "!" negates the value, so the class "leer" is set while HatNachricht is
        // false.
        nachricht.BindClass("leer", new Binding("!HatNachricht"), null!);
        nachricht.Bind(TextBlock.TextProperty, new Binding("Nachricht"));
        inhalt.Children.Add(nachricht);

        var fuss = new Border
        {
            Margin = new Thickness(0, 12, 0, 0),
            Padding = new Thickness(0, 12, 0, 0),
            BorderThickness = new Thickness(0, 1, 0, 0),
        };
        SetzeRessource(fuss, Border.BorderBrushProperty, "PsBrushBorder");
        inhalt.Children.Add(fuss);

        var fussRaster = new Grid();
        fuss.Child = fussRaster;

        // This text and the right-aligned box below share the footer grid's single cell and
        // overlap. The right margin of 90 keeps the text, and its ellipsis, out from under the
        // "Ansehen" box.
        var eingang = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 90, 0),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        SetzeRessource(eingang, StyledElement.ThemeProperty, "PsMessname");
        eingang.Bind(TextBlock.TextProperty, new Binding("Eingegangen"));
        fussRaster.Children.Add(eingang);

        var ansehenRahmen = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Padding = new Thickness(14, 5, 14, 5),
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
        };
        SetzeRessource(ansehenRahmen, Border.BorderBrushProperty, "PsBrushBorder");
        SetzeRessource(ansehenRahmen, Border.BackgroundProperty, "PsBrushInputBg");
        fussRaster.Children.Add(ansehenRahmen);

        var ansehen = new TextBlock { FontSize = 12, FontWeight = FontWeight.SemiBold };
        SetzeRessource(ansehen, StyledElement.ThemeProperty, "PsBody");
        // The text extension is evaluated once, here, without a service provider. Its result goes
        // through Setze, so a returned binding keeps updating and a plain value is set once.
        Setze(ansehen, TextBlock.TextProperty, new TextExtension("Ansehen").ProvideValue(null!));
        ansehenRahmen.Child = ansehen;

        return karte;
    }

    /// <summary>
    /// The lookup starts at this view, not at the target element, so every card gets the resources
    /// visible from the view's position.
    /// </summary>
    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
        => Setze(ziel, eigenschaft, this.FindResource(schluessel));

    private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        // A resource may itself be a binding. Binding it keeps the target following its source;
        // setting it as a value would store the binding object itself.
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
