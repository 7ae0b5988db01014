/*
 * Builds a vehicle tile for the drive view in code, without XAML, as a bordered vertical stack
 * with a heading, an image area, the vehicle name, a row with the plate and odometer, and a
 * purchase row. Themes and the image converter are looked up through Ressource with the service
 * provider passed in by the caller. Texts come from TextExtension and are applied through Setze.
 * Every binding has no explicit source, so it resolves against the DataContext the tile inherits
 * from where it is placed.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Dienste;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

public partial class FahrtAnsicht : UserControl
{
    /// <summary>
    /// Kachel mit Fahrzeugbild, Fahrzeugname, Kennzeichen, Tachostand und Kaufliste.
    /// </summary>
    private static Control BaueFahrzeugKachel(IServiceProvider dienste)
    {
        // The border is the returned root and holds the stack that every other element goes into.
        var kachel = new Border();
        Setze(kachel, StyledElement.ThemeProperty, Ressource(dienste, "RuhigKachel"));

        var stapel = new StackPanel();
        kachel.Child = stapel;

        var ueberschrift = new TextBlock();
        stapel.Children.Add(ueberschrift);
        Setze(ueberschrift, StyledElement.ThemeProperty, Ressource(dienste, "PsLabel"));
        ueberschrift.Margin = new Thickness(0, 0, 0, 0);
        Setze(ueberschrift, TextBlock.TextProperty, new TextExtension("Fahrzeug").ProvideValue(dienste));

        var bildFlaeche = new Grid();
        stapel.Children.Add(bildFlaeche);
        bildFlaeche.Margin = new Thickness(0, 6, 0, 0);
        bildFlaeche.Height = 74;

        // This placeholder and the image share the single cell of this grid. The image is added
        // later, so it is drawn on top. When the converted source is empty, the image renders
        // nothing and the centred placeholder shows through.
        var keinBild = new TextBlock();
        bildFlaeche.Children.Add(keinBild);
        Setze(keinBild, StyledElement.ThemeProperty, Ressource(dienste, "PsMessname"));
        keinBild.HorizontalAlignment = HorizontalAlignment.Center;
        keinBild.VerticalAlignment = VerticalAlignment.Center;
        Setze(keinBild, TextBlock.TextProperty, new TextExtension("Kein Bild").ProvideValue(dienste));

        var bild = new Image();
        bildFlaeche.Children.Add(bild);
        bild.Stretch = Stretch.Uniform;
        // The cast to IValueConverter throws if the resource under this key resolves to some other
        // kind of object.
        bild.Bind(Image.SourceProperty, new Binding("Lkwbild")
        {
            Converter = (IValueConverter?)Ressource(dienste, "FahrtLkwbild")
        });

        var fahrzeugName = new TextBlock();
        stapel.Children.Add(fahrzeugName);
        Setze(fahrzeugName, StyledElement.ThemeProperty, Ressource(dienste, "PsMesswert"));
        fahrzeugName.Margin = new Thickness(0, 6, 0, 0);
        fahrzeugName.FontSize = 18;
        fahrzeugName.TextTrimming = TextTrimming.CharacterEllipsis;
        fahrzeugName.Bind(TextBlock.TextProperty, new Binding("LkwZeile"));

        var schildZeile = new Grid();
        stapel.Children.Add(schildZeile);
        schildZeile.Margin = new Thickness(0, 6, 0, 0);
        // Auto keeps the plate at its own width, and the star column gives the odometer text the
        // rest. The odometer text is right-aligned and trimmed with an ellipsis when space runs
        // short, so the plate is never squeezed.
        schildZeile.ColumnDefinitions = new ColumnDefinitions("Auto,*");

        var schild = new Kennzeichenschild();
        schildZeile.Children.Add(schild);
        Grid.SetColumn(schild, 0);
        schild.HorizontalAlignment = HorizontalAlignment.Left;
        schild.Schildhoehe = 28;
        schild.Bind(Kennzeichenschild.KennzeichenProperty, new Binding("Kennzeichen"));
        schild.Bind(Kennzeichenschild.LandProperty, new Binding("Kennzeichenland"));
        schild.Bind(Visual.IsVisibleProperty, new Binding("ZeigeKennzeichen"));

        var tacho = new TextBlock();
        schildZeile.Children.Add(tacho);
        Grid.SetColumn(tacho, 1);
        Setze(tacho, StyledElement.ThemeProperty, Ressource(dienste, "PsMessname"));
        tacho.Margin = new Thickness(10, 0, 0, 0);
        tacho.VerticalAlignment = VerticalAlignment.Center;
        tacho.TextAlignment = TextAlignment.Right;
        tacho.TextTrimming = TextTrimming.CharacterEllipsis;
        tacho.Bind(TextBlock.TextProperty, new Binding("Tachostandtext"));
        Setze(tacho, ToolTip.TipProperty, new TextExtension("Kilometer auf dem Tacho").ProvideValue(dienste));
        tacho.Bind(Visual.IsVisibleProperty, new Binding("HatKilometerstand"));

        var kaufZeile = new Grid();
        stapel.Children.Add(kaufZeile);
        kaufZeile.Margin = new Thickness(0, 8, 0, 0);
        // Here the star column holds the text and Auto holds the button, so the button keeps its
        // full size and the purchase text is the part that gets truncated.
        kaufZeile.ColumnDefinitions = new ColumnDefinitions("*,Auto");
        // Binding visibility on the row grid hides the text and the button together.
        kaufZeile.Bind(Visual.IsVisibleProperty, new Binding("ZeigeAufnahme"));

        var kaufText = new TextBlock();
        kaufZeile.Children.Add(kaufText);
        Grid.SetColumn(kaufText, 0);
        Setze(kaufText, StyledElement.ThemeProperty, Ressource(dienste, "PsMessname"));
        kaufText.VerticalAlignment = VerticalAlignment.Center;
        kaufText.TextTrimming = TextTrimming.CharacterEllipsis;
        kaufText.Bind(TextBlock.TextProperty, new Binding("Aufnahmetext"));
        kaufText.Bind(ToolTip.TipProperty, new Binding("Aufnahmehinweis"));

        var kaufKnopf = new Button();
        kaufZeile.Children.Add(kaufKnopf);
        Grid.SetColumn(kaufKnopf, 1);
        Setze(kaufKnopf, StyledElement.ThemeProperty, Ressource(dienste, "Cockpitknopf"));
        kaufKnopf.Margin = new Thickness(8, 0, 0, 0);
        kaufKnopf.Padding = new Thickness(12, 6, 12, 6);
        kaufKnopf.Height = 32;
        Setze(kaufKnopf, ContentControl.ContentProperty, new TextExtension("In die Kaufliste").ProvideValue(dienste));
        // The button and the text share the same tooltip binding, so both show the same hint.
        kaufKnopf.Bind(ToolTip.TipProperty, new Binding("Aufnahmehinweis"));
        kaufKnopf.Bind(Button.CommandProperty, new Binding("AufnehmenCommand"));

        return kachel;
    }

    /// <summary>
    /// Resolves the key the way a StaticResource in markup would, using the service provider as the
    /// lookup context.
    /// </summary>
    private static object? Ressource(IServiceProvider dienste, string schluessel)
    {
        return new StaticResourceExtension(schluessel).ProvideValue(dienste);
    }

    private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        // A markup extension can return a binding rather than a plain value. Binding it keeps the
        // property linked to its source, whereas SetValue would store the binding object itself as
        // the property's value.
        if (wert is BindingBase bindung)
        {
            ziel.Bind(eigenschaft, bindung);
        }
        else
        {
            ziel.SetValue(eigenschaft, wert);
        }
    }
}
