using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl
{
    // Aufklappbare Abzugsgruppe: Kopfzeile mit Bezeichnung, Hinweis und Summe,
    // darunter die einzelnen Abzugsposten, solange die Gruppe offen ist.
    private Control ErstelleAbzugsgruppe()
    {
        // Only a bottom border is drawn, so stacked groups are separated by a single line. Every
        // binding below resolves against the inherited DataContext, which must offer
        // KlappCommand, Offen and Gruppe.
        var rahmen = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = this.FindResource("PsBrushBorder") as IBrush,
        };

        var stapel = new StackPanel();
        rahmen.Child = stapel;

        var klappzeile = new Button
        {
            Theme = this.FindResource("PsKlappzeile") as ControlTheme,
            Padding = new Thickness(0, 8, 0, 8),
        };
        klappzeile.Bind(Button.CommandProperty, new Binding("KlappCommand"));
        stapel.Children.Add(klappzeile);

        // The label column takes the remaining width, so a long Bezeichnung is trimmed while the
        // sum and arrow keep their full size.
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
        };
        klappzeile.Content = zeile;

        var beschriftung = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0),
        };
        zeile.Children.Add(beschriftung);

        var bezeichnung = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 14,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        bezeichnung.Bind(TextBlock.TextProperty, new Binding("Gruppe.Grund"));
        beschriftung.Children.Add(bezeichnung);

        var hinweis = new TextBlock
        {
            Theme = this.FindResource("PsMessname") as ControlTheme,
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Gruppe.Anzahltext"));
        beschriftung.Children.Add(hinweis);

        var summe = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontSize = 14,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("PsBrushDanger") as IBrush,
        };
        Grid.SetColumn(summe, 1);
        summe.Bind(TextBlock.TextProperty, new Binding("Gruppe.Summentext"));
        zeile.Children.Add(summe);

        var pfeil = new Avalonia.Controls.Shapes.Path
        {
            Theme = this.FindResource("PsKlapppfeil") as ControlTheme,
        };
        Grid.SetColumn(pfeil, 2);
        // Sets the class "offen" while Offen is true, so the PsKlapppfeil theme can style the
        // open state.
        pfeil.BindClass("offen", new Binding("Offen"), null);
        pfeil.Margin = new Thickness(12, 0, 0, 0);
        zeile.Children.Add(pfeil);

        var posten = new ItemsControl
        {
            Margin = new Thickness(0, 0, 0, 10),
        };
        posten.Bind(ItemsControl.ItemsSourceProperty, new Binding("Gruppe.Posten"));
        // Items stay bound while the group is folded; only their visibility follows Offen.
        posten.Bind(Visual.IsVisibleProperty, new Binding("Offen"));
        // Each Abzugsposten becomes the DataContext of the control that ErstelleAbzugsposten
        // returns; the item itself is not passed on.
        posten.ItemTemplate = new FuncDataTemplate<Abzugsposten>((eintrag, _) => ErstelleAbzugsposten());
        stapel.Children.Add(posten);

        return rahmen;
    }
}
