/*
 * Builds, in code, the layout for notes and attachments in the orders view: two wrapping panels
 * and two data templates. Notes become wrapping text blocks. Attachments become fixed-width cards
 * with a preview image, two labels and a remove button, each bound to properties of the item.
 * Themes and brushes are looked up by key each time an item's control is created, so those
 * resources must be reachable from this control.
 */
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class AuftraegeAnsicht : UserControl
{
    /// <summary>Anordnung der Hinweise: Zeilen mit Umbruch.</summary>
    static ITemplate<Panel?> HinweisFlaeche { get; } = new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>Anordnung der Belege: Karten mit Umbruch.</summary>
    static ITemplate<Panel?> BelegFlaeche { get; } = new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>Ein Hinweis als umbrechender Fließtext.</summary>
    FuncDataTemplate<object> HinweisVorlage() => new((_, _) =>
    {
        // If the "PsBody" resource is not found, the `as` cast yields null and the text block
        // keeps its default theme.
        TextBlock hinweis = new()
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 12,
            Margin = new Thickness(0, 0, 0, 4),
            TextWrapping = TextWrapping.Wrap
        };
        // A Binding without a path binds to the data context itself, so each note item is shown
        // directly rather than through one of its properties.
        hinweis.Bind(TextBlock.TextProperty, new Binding());
        return hinweis;
    });

    /// <summary>Ein Beleg als Karte: Vorschaubild (Klick vergrößert), Bezeichnung, Dateiname und Entfernen-Knopf.</summary>
    FuncDataTemplate<object> BelegVorlage() => new((_, _) =>
    {
        Image bild = new()
        {
            Height = 84,
            Stretch = Stretch.UniformToFill,
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        ToolTip.SetTip(bild, new TextExtension("Klick zeigt das Bild groß").ProvideValue(null!));
        bild.PointerReleased += AufBelegGeklickt;
        // The item's Pfad reaches the image through Bildquelle's attached property rather than
        // through Image.Source.
        bild.Bind(Bildquelle.AdresseProperty, new Binding("Pfad"));
        Bildquelle.SetBreite(bild, 320);

        TextBlock bezeichnung = new()
        {
            Theme = this.FindResource("PsMessname") as ControlTheme,
            Margin = new Thickness(0, 4, 0, 0)
        };
        bezeichnung.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));

        TextBlock dateiname = new()
        {
            Theme = this.FindResource("PsMessname") as ControlTheme,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        dateiname.Bind(TextBlock.TextProperty, new Binding("Dateiname"));

        Button entfernen = new()
        {
            Theme = this.FindResource("PsQuietButton") as ControlTheme,
            Margin = new Thickness(0, 4, 0, 0),
            Padding = new Thickness(8, 2, 8, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = new TextExtension("Entfernen").ProvideValue(null!)
        };
        // Removal goes through each item's own EntfernenCommand, so the card needs no handler for
        // it.
        entfernen.Bind(Button.CommandProperty, new Binding("EntfernenCommand"));

        StackPanel inhalt = new();
        inhalt.Children.Add(bild);
        inhalt.Children.Add(bezeichnung);
        inhalt.Children.Add(dateiname);
        inhalt.Children.Add(entfernen);

        // Width 152 minus padding 6 on each side leaves 140 for content, so the preview fills a
        // 140 by 84 area and UniformToFill crops the image to it.
        return new Border
        {
            Width = 152,
            Margin = new Thickness(0, 6, 8, 0),
            Padding = new Thickness(6),
            CornerRadius = new CornerRadius(6),
            Background = this.FindResource("PsBrushAbteilung") as IBrush,
            Child = inhalt
        };
    });
}
