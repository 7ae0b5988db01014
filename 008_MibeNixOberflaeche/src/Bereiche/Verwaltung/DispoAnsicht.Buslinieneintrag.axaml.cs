/*
 * Builds in code the visual row for one list entry: a two-column grid with the entry's text on the
 * left and action buttons on the right. The text blocks bind straight to the row's data context
 * (Fahrer, Strecke, Statustext, Notiz). The button commands and the KannInsSpiel flag come instead
 * from the enclosing ListBox's data context through ListenBindung. Each button passes the row's
 * own item as its command parameter. SetzeInhalt sets a button caption whether it arrives as a
 * binding or as a plain value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Auftragswache;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class DispoAnsicht
{
    /// <summary>
    /// Returns a new control tree on each call. The star column gives the text all remaining width,
    /// while the auto column keeps the buttons at their natural size.
    /// </summary>
    private Control ErstelleBereichsEintrag()
    {
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1d, GridUnitType.Star),
                new ColumnDefinition(GridLength.Auto)
            }
        };

        var angaben = new StackPanel();
        Grid.SetColumn(angaben, 0);
        raster.Children.Add(angaben);

        var titel = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontWeight = FontWeight.SemiBold
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Fahrer"));
        angaben.Children.Add(titel);

        var kennzeichnung = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme
        };
        // Route and status are joined with a spaced dot, so "Berlin → Dresden" and "Offen bis ..."
        // show as "Berlin → Dresden · Offen bis ...".
        var linie = new Run();
        linie.Bind(Run.TextProperty, new Binding("Strecke"));
        kennzeichnung.Inlines!.Add(linie);
        kennzeichnung.Inlines.Add(" ");
        kennzeichnung.Inlines.Add(new Run { Text = "·" });
        kennzeichnung.Inlines.Add(" ");
        var zeitraum = new Run();
        zeitraum.Bind(Run.TextProperty, new Binding("Statustext"));
        kennzeichnung.Inlines.Add(zeitraum);
        angaben.Children.Add(kennzeichnung);

        var beschreibung = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            TextWrapping = TextWrapping.Wrap
        };
        // Wrapping lets a long note make the row taller instead of widening the text column.
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Notiz"));
        angaben.Children.Add(beschreibung);

        var aktionen = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(aktionen, 1);
        raster.Children.Add(aktionen);

        var insSpielLegen = new Button
        {
            Theme = this.FindResource("PsQuietButton") as ControlTheme,
            Margin = new Thickness(0, 0, 8, 0)
        };
        SetzeInhalt(insSpielLegen, new TextExtension("Ins Spiel legen").ProvideValue(null!));
        insSpielLegen.Bind(Button.CommandProperty, ListenBindung("InsSpielCommand"));
        // A Binding with no path binds to the data context itself, so the command receives the
        // row's item.
        insSpielLegen.Bind(Button.CommandParameterProperty, new Binding());
        insSpielLegen.Bind(Visual.IsVisibleProperty, ListenBindung("KannInsSpiel"));
        aktionen.Children.Add(insSpielLegen);

        var entfernen = new Button
        {
            Theme = this.FindResource("PsQuietButton") as ControlTheme
        };
        SetzeInhalt(entfernen, new TextExtension("Entfernen").ProvideValue(null!));
        entfernen.Bind(Button.CommandProperty, ListenBindung("LoeschenCommand"));
        entfernen.Bind(Button.CommandParameterProperty, new Binding());
        // Unlike KannInsSpiel, this flag is read from the item itself, not from the list.
        entfernen.Bind(Visual.IsVisibleProperty, new Binding("KannEntfernen"));
        aktionen.Children.Add(entfernen);

        return raster;
    }

    /// <summary>
    /// The source is the ListBox control found by walking up the visual tree, so the path needs the
    /// "DataContext." prefix to reach that control's data context. For example, "InsSpielCommand"
    /// resolves to ListBox.DataContext.InsSpielCommand. This resolves only after the row has been
    /// placed inside a ListBox.
    /// </summary>
    private static Binding ListenBindung(string pfad) =>
        new Binding("DataContext." + pfad)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ListBox)
            }
        };

    private static void SetzeInhalt(ContentControl ziel, object? wert)
    {
        // A caption that is a binding is bound, so its text can change later. Any other value is
        // assigned once as the content.
        if (wert is BindingBase bindung)
            ziel.Bind(ContentControl.ContentProperty, bindung);
        else
            ziel.Content = wert;
    }
}
