/*
 * Builds, in code rather than markup, the visual for one numbered step: a two-column grid with a
 * round badge holding the step number and, beside it, a stacked title and description. Every text
 * and the badge's "hier" class come from bindings by path (Nummer, Titel, Text, Hier), so the
 * returned control shows whatever object becomes its data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyAnsicht : UserControl
{
    private Control BaueStufe()
    {
        // The Auto column sizes to the 32-pixel badge and the star column takes the remaining
        // width; the bottom margin of 14 spaces successive steps apart.
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(0, 0, 0, 14),
        };

        // A corner radius of 16, half of the 32 width and height, makes the border draw as a
        // circle.
        var kreis = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(16),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Top,
        };
        kreis.Classes.Add("stufe");
        // Toggles the "hier" class on the badge from the row's Hier value, so styles that
        // target that class mark the current step.
        kreis.BindClass("hier", new Binding("Hier"), null);
        zeile.Children.Add(kreis);

        var nummer = new TextBlock
        {
            Theme = Thema("PsBody"),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            FontWeight = FontWeight.Bold,
        };
        // No source is given, so the path resolves against the inherited data context of the row.
        nummer.Bind(TextBlock.TextProperty, new Binding("Nummer"));
        kreis.Child = nummer;

        var texte = new StackPanel
        {
            Margin = new Thickness(14, 0, 0, 0),
        };
        // Column 1 is the star column, so the texts sit to the right of the badge.
        Grid.SetColumn(texte, 1);
        zeile.Children.Add(texte);

        var titel = new TextBlock
        {
            Theme = Thema("PsBody"),
            FontWeight = FontWeight.SemiBold,
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        texte.Children.Add(titel);

        // Wrapping keeps long descriptions inside the star column's width instead of widening the
        // row.
        var beschreibung = new TextBlock
        {
            Theme = Thema("PsMessname"),
            TextWrapping = TextWrapping.Wrap,
        };
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Text"));
        texte.Children.Add(beschreibung);

        return zeile;
    }
}
