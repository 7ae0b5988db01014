/*
 * Builds one bordered grid row in code and returns it from BaueSchmuckzeile. Most bindings resolve
 * against the row's own DataContext, such as Getragen, Schmuck, Kaufbar, Tragbar, Zustand and the
 * Artikel fields. The display name and the button commands go through VomViewModel to the
 * DataContext of the nearest UserControl ancestor. Themes and brushes come from SetzeRessource,
 * which looks each key up from this control and stores the result as a plain value.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class ProfilAnsicht : UserControl
{
    /// <summary>
    /// The grid has a 230-pixel name cell, a flexible details cell, a 170-pixel status cell and an
    /// auto-sized actions cell. Every relative binding here reads from the item the row displays.
    /// </summary>
    private Control BaueSchmuckzeile(IServiceProvider dienste)
    {
        var zeile = new Border();
        SetzeRessource(zeile, StyledElement.ThemeProperty, "PfSchmuckzeile");
        // Adds the "getragen" class to the border while Getragen is true, so the theme can select
        // worn rows.
        zeile.BindClass("getragen", new Binding("Getragen"), null);

        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("230,*,170,Auto") };
        zeile.Child = raster;

        var namensfeld = new Border
        {
            Padding = new Thickness(10, 12),
            CornerRadius = new CornerRadius(8)
        };
        SetzeRessource(namensfeld, Border.BackgroundProperty, "PsBrushWindowBg");
        var name = new Schmuckname
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold
        };
        // The name text comes from the enclosing view model rather than the row item, while the
        // Schmuck decoration on the next line comes from the item.
        name.Bind(Schmuckname.TextProperty, VomViewModel("Anzeigename"));
        name.Bind(Schmuckname.SchmuckProperty, new Binding("Schmuck"));
        SetzeRessource(name, TemplatedControl.FontFamilyProperty, "PsFontDisplay");
        SetzeRessource(name, TemplatedControl.ForegroundProperty, "PsBrushTextPrimary");
        namensfeld.Child = name;
        raster.Children.Add(namensfeld);

        var angaben = new StackPanel
        {
            Margin = new Thickness(16, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(angaben, 1);
        angaben.Children.Add(Textzeile("PfTicketleise", "Artikel.Art"));
        angaben.Children.Add(Textzeile("PfShopstark", "Artikel.Name"));
        var beschreibung = Textzeile("PfTicketleise", "Artikel.Beschreibung");
        beschreibung.TextWrapping = TextWrapping.Wrap;
        angaben.Children.Add(beschreibung);
        raster.Children.Add(angaben);

        var status = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(status, 2);
        var preisfeld = new StackPanel();
        // This flag also controls the buy button further down, so the price and the buy button
        // appear and disappear together.
        preisfeld.Bind(Visual.IsVisibleProperty, new Binding("Kaufbar"));
        var preis = Textzeile("PfShopstark", "Artikel.Preis");
        SetzeRessource(preis, TextBlock.ForegroundProperty, "PsBrushAccentBright");
        preisfeld.Children.Add(preis);
        status.Children.Add(preisfeld);
        status.Children.Add(Textzeile("PfShopzustand", "Zustand"));
        raster.Children.Add(status);

        var aktionen = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(aktionen, 3);
        var kauffeld = new StackPanel { Orientation = Orientation.Horizontal };
        kauffeld.Bind(Visual.IsVisibleProperty, new Binding("Kaufbar"));
        kauffeld.Children.Add(Knopf(dienste, "PsPrimaryButton", new Thickness(12, 7), "Mit € kaufen", "KaufenCommand"));
        aktionen.Children.Add(kauffeld);
        var tragen = Knopf(dienste, "PsPrimaryButton", new Thickness(16, 7), "Tragen", "TragenCommand");
        // Each button's visibility depends only on its own flag. Tragen follows Tragbar and
        // Ablegen follows Getragen.
        tragen.Bind(Visual.IsVisibleProperty, new Binding("Tragbar"));
        aktionen.Children.Add(tragen);
        var ablegen = Knopf(dienste, "PsQuietButton", new Thickness(16, 7), "Ablegen", "AblegenCommand");
        ablegen.Bind(Visual.IsVisibleProperty, new Binding("Getragen"));
        aktionen.Children.Add(ablegen);
        raster.Children.Add(aktionen);

        return zeile;
    }

    /// <summary>
    /// Returns a themed TextBlock bound to a path on the row's DataContext, for example
    /// "Artikel.Preis".
    /// </summary>
    private TextBlock Textzeile(string thema, string pfad)
    {
        var text = new TextBlock();
        SetzeRessource(text, StyledElement.ThemeProperty, thema);
        text.Bind(TextBlock.TextProperty, new Binding(pfad));
        return text;
    }

    private Button Knopf(IServiceProvider dienste, string thema, Thickness innenabstand, string beschriftung, string befehl)
    {
        var knopf = new Button();
        SetzeRessource(knopf, StyledElement.ThemeProperty, thema);
        knopf.Padding = innenabstand;
        // The extension may yield a binding, which is attached with Bind, or a fixed value, which
        // is assigned directly.
        object inhalt = new TextExtension(beschriftung).ProvideValue(dienste);
        if (inhalt is BindingBase inhaltsbindung)
            knopf.Bind(ContentControl.ContentProperty, inhaltsbindung);
        else
            knopf.Content = inhalt;
        knopf.Bind(Button.CommandProperty, VomViewModel(befehl));
        // A Binding with no path binds to the whole DataContext, so the command receives the row's
        // item as its parameter.
        knopf.Bind(Button.CommandParameterProperty, new Binding());
        return knopf;
    }

    /// <summary>
    /// Prefixes the path with "DataContext.", so "KaufenCommand" becomes
    /// "DataContext.KaufenCommand". That path is read on the closest UserControl found upward from
    /// the target control.
    /// </summary>
    private static Binding VomViewModel(string pfad) =>
        new Binding("DataContext." + pfad)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        };

    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        // The resource is resolved once, at this call. The property receives the value itself, not
        // a reference that tracks later resource changes.
        ziel.SetValue(eigenschaft, this.FindResource(schluessel));
    }
}
