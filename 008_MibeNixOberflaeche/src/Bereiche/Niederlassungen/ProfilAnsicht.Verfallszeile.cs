/*
 * Builds the row control for ProfilAnsicht entirely in code. A themed Border holds a grid with
 * three columns and two rows: a badge, a text stack and a button in the first row, and a message
 * with two buttons spanning the second row. Every displayed value and command comes from bindings,
 * which resolve against the data context the row ends up under. The service provider is used only
 * to evaluate the two button captions from TextExtension.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class ProfilAnsicht : UserControl
{
    /// <summary>
    /// Each call builds a new, independent control tree and returns its outer Border; nothing is
    /// cached or shared between calls.
    /// </summary>
    private Control BaueVerfallszeile(IServiceProvider dienste)
    {
        // ProvideValue can return either a binding or a finished value. A binding must be attached
        // with Bind so the caption follows its source, because assigning it to Content would
        // display the binding object itself.
        void SetzeInhalt(Button knopf, object? wert)
        {
            if (wert is BindingBase bindung)
                knopf.Bind(ContentControl.ContentProperty, bindung);
            else
                knopf.Content = wert;
        }

        Border zeile = new Border();
        // The as cast gives null when the resource is missing or of another type, so the control
        // keeps its default theme instead of throwing.
        zeile.Theme = this.FindResource("PfZeile") as ControlTheme;
        // The class is added or removed whenever the bound value changes, which lets the theme
        // style such rows differently.
        zeile.BindClass("abgelaufen", new Binding("Datum.Istverfallen"), null);

        Grid raster = new Grid();
        zeile.Child = raster;
        // Auto, Star, Auto: the outer columns size to their content and the middle column takes
        // the remaining width, so the wrapping description grows there.
        raster.ColumnDefinitions = new ColumnDefinitions()
        {
            new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
            new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
            new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
        };
        raster.RowDefinitions = new RowDefinitions()
        {
            new RowDefinition(new GridLength(0, GridUnitType.Auto)),
            new RowDefinition(new GridLength(0, GridUnitType.Auto))
        };

        // No column or row is set, so the badge stays in the default cell, column 0 and row 0.
        Border kennzeichen = new Border();
        raster.Children.Add(kennzeichen);
        // With 8 of padding on each side, MinWidth 46 leaves at least 30 for the text, and the
        // fixed Height of 26 keeps the badge the same height.
        kennzeichen.MinWidth = 46D;
        kennzeichen.Height = 26D;
        kennzeichen.Padding = new Thickness(8D, 0D, 8D, 0D);
        kennzeichen.CornerRadius = new CornerRadius(4D, 4D, 4D, 4D);
        kennzeichen.VerticalAlignment = VerticalAlignment.Center;
        kennzeichen.Background = this.FindResource("PsBrushReiterAktiv") as IBrush;

        TextBlock zeitraum = new TextBlock();
        kennzeichen.Child = zeitraum;
        zeitraum.HorizontalAlignment = HorizontalAlignment.Center;
        zeitraum.VerticalAlignment = VerticalAlignment.Center;
        zeitraum.FontSize = 11D;
        zeitraum.FontWeight = FontWeight.Bold;
        zeitraum.Foreground = this.FindResource("PsBrushAccent") as IBrush;
        zeitraum.Bind(TextBlock.TextProperty, new Binding("Datum.Verfallszeitraum"));

        StackPanel angaben = new StackPanel();
        raster.Children.Add(angaben);
        Grid.SetColumn(angaben, 1);
        angaben.Margin = new Thickness(12D, 0D, 10D, 0D);
        angaben.VerticalAlignment = VerticalAlignment.Center;

        TextBlock datum = new TextBlock();
        angaben.Children.Add(datum);
        datum.Theme = this.FindResource("PsBody") as ControlTheme;
        datum.FontSize = 13.5D;
        datum.FontWeight = FontWeight.SemiBold;
        datum.Bind(TextBlock.TextProperty, new Binding("Datum.DatumAnzeige"));

        TextBlock beschreibung = new TextBlock();
        angaben.Children.Add(beschreibung);
        beschreibung.Theme = this.FindResource("PsMessname") as ControlTheme;
        beschreibung.Margin = new Thickness(0D, 2D, 0D, 0D);
        beschreibung.TextWrapping = TextWrapping.Wrap;
        // The same bound value that marks the row also adds a separate class to the description
        // for styling.
        beschreibung.BindClass("gefahr", new Binding("Datum.Istverfallen"), null);
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Datum.Beschreibung"));

        Button entfernen = new Button();
        raster.Children.Add(entfernen);
        Grid.SetColumn(entfernen, 2);
        entfernen.Theme = this.FindResource("PsQuietButton") as ControlTheme;
        entfernen.VerticalAlignment = VerticalAlignment.Center;
        entfernen.Padding = new Thickness(12D, 5D, 12D, 5D);
        entfernen.Bind(ContentControl.ContentProperty, new Binding("Datum.Id"));
        entfernen.Bind(Button.CommandProperty, new Binding("VerfallEntfernenBefehl"));
        // When hidden, the button is not measured, so the Auto column collapses to zero width.
        entfernen.Bind(Visual.IsVisibleProperty, new Binding("IstAdmin"));

        // Row 1 spans all three columns, so the message and its buttons use the full width below
        // the header.
        StackPanel nachricht = new StackPanel();
        raster.Children.Add(nachricht);
        Grid.SetRow(nachricht, 1);
        Grid.SetColumnSpan(nachricht, 3);
        nachricht.Margin = new Thickness(0D, 10D, 0D, 0D);
        nachricht.Bind(Visual.IsVisibleProperty, new Binding("BefristeteNachricht"));

        TextBlock nachrichtText = new TextBlock();
        nachricht.Children.Add(nachrichtText);
        nachrichtText.Theme = this.FindResource("PsMessname") as ControlTheme;
        nachrichtText.TextWrapping = TextWrapping.Wrap;
        nachrichtText.Bind(TextBlock.TextProperty, new Binding("Datum.BefristeteNachricht"));

        StackPanel knoepfe = new StackPanel();
        nachricht.Children.Add(knoepfe);
        knoepfe.Orientation = Orientation.Horizontal;
        knoepfe.HorizontalAlignment = HorizontalAlignment.Right;
        knoepfe.Margin = new Thickness(0D, 8D, 0D, 0D);

        Button abbrechen = new Button();
        knoepfe.Children.Add(abbrechen);
        abbrechen.Theme = this.FindResource("PsQuietButton") as ControlTheme;
        abbrechen.Padding = new Thickness(14D, 5D, 14D, 5D);
        // The 10 of right margin separates this button from verlaengern, which is added after it
        // and so sits rightmost in the right-aligned stack.
        abbrechen.Margin = new Thickness(0D, 0D, 10D, 0D);
        SetzeInhalt(abbrechen, new TextExtension("Abbrechen").ProvideValue(dienste));
        abbrechen.Bind(Button.CommandProperty, new Binding("NachrichtAbbrechenBefehl"));

        Button verlaengern = new Button();
        knoepfe.Children.Add(verlaengern);
        verlaengern.Theme = this.FindResource("PsPrimaryButton") as ControlTheme;
        verlaengern.Padding = new Thickness(14D, 5D, 14D, 5D);
        SetzeInhalt(verlaengern, new TextExtension("Verlängern").ProvideValue(dienste));
        verlaengern.Bind(Button.CommandProperty, new Binding("NachrichtEndlichMachenBefehl"));

        return zeile;
    }
}
