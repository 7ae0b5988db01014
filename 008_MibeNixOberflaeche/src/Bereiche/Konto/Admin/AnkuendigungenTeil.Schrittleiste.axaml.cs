/*
 * Builds the step bar of the announcements admin view: two items-panel templates lay steps out in
 * one row of four or five equal columns, and a data template draws each step as a bordered text
 * block whose style classes follow the step's Aktiv and Erledigt values and whose text is its
 * Name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MibeNix.Oberflaeche.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Code-behind für AnkuendigungenTeil.axaml.
/// </summary>
public partial class AnkuendigungenTeil : UserControl
{
    private static readonly FuncTemplate<Panel?> VierSpaltenLeiste = new(() => ErstelleLeiste(4));

    private static readonly FuncTemplate<Panel?> FuenfSpaltenLeiste = new(() => ErstelleLeiste(5));

    private static UniformGrid ErstelleLeiste(int spalten)
    {
        var leiste = new UniformGrid();
        // One row with spalten columns gives each step an equal share, e.g. four steps take a
        // quarter each.
        leiste.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        leiste.SetValue(UniformGrid.ColumnsProperty, spalten, BindingPriority.Template);
        return leiste;
    }

    /// <summary>
    /// Instance method so TryFindResource searches from this control's resources.
    /// </summary>
    private FuncDataTemplate<object> ErstelleSchrittVorlage() =>
        new((_, _) =>
        {
            var rahmen = new Border
            {
                Margin = new Thickness(0, 0, 6, 0),
                Padding = new Thickness(10, 7, 10, 7),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1)
            };
            rahmen.Classes.Add("schritt");
            // The "an" and "fertig" classes follow Aktiv and Erledigt of the bound step, so
            // styles keyed on them restyle both border and text.
            rahmen.BindClass("an", new Binding("Aktiv"), null);
            rahmen.BindClass("fertig", new Binding("Erledigt"), null);

            var text = new TextBlock();
            rahmen.Child = text;
            text.Classes.Add("schritt");
            text.BindClass("an", new Binding("Aktiv"), null);
            text.BindClass("fertig", new Binding("Erledigt"), null);
            // Without a PsFont resource that is a FontFamily, the default font stays.
            if (this.TryFindResource("PsFont", out var schrift) && schrift is FontFamily familie)
            {
                text.FontFamily = familie;
            }
            text.FontSize = 12.5;
            text.Bind(TextBlock.TextProperty, new Binding("Name"));

            return rahmen;
        });
}
