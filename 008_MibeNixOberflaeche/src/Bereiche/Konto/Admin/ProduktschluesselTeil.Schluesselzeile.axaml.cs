/*
 * Builds the row template for a product key list in code: a border with a bottom rule, holding a
 * three-column grid with the key in a monospace font, a status chip and a time text. The static
 * FuncDataTemplate calls the builder for each row it creates, so each row gets its own controls,
 * and their bindings resolve against that row's data context. Colours and the font come from
 * resource lookups rather than fixed values.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Produktschlüssel-Code-Behind.
/// </summary>
public partial class ProduktschluesselTeil : UserControl
{
    /// <summary>
    /// Zeile eines Produktschlüssels: Code, Schlüsselchip und Zusatztext.
    /// </summary>
    private static readonly FuncDataTemplate<object> SchluesselZeile =
        new FuncDataTemplate<object>((_, _) => ErzeugeSchluesselZeile());

    private static Control ErzeugeSchluesselZeile()
    {
        var rahmen = new Border
        {
            Padding = new Thickness(0, 6, 0, 6),
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // The resource is looked up from the control's place in the tree, so the brush only
        // applies once the row is attached and follows later resource changes.
        rahmen.Bind(Border.BorderBrushProperty, rahmen.GetResourceObservable("PsBrushBorder"));

        // The star column takes the remaining width, which pushes the chip and time to the right
        // edge, each sized to its content.
        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto")
        };
        rahmen.Child = raster;

        var code = new TextBlock
        {
            FontFamily = new FontFamily("Consolas, Menlo"),
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center
        };
        code.Bind(TextBlock.ForegroundProperty, code.GetResourceObservable("PsBrushTextPrimary"));
        code.Bind(TextBlock.TextProperty, new Binding("Schluessel"));
        raster.Children.Add(code);

        var chip = new ContentControl
        {
            Margin = new Thickness(10, 0, 10, 0)
        };
        Grid.SetColumn(chip, 1);
        // A binding with no path hands the whole row item to the chip, so the status template sees
        // the same object as the row.
        chip.Bind(ContentControl.ContentProperty, new Binding());
        // Der Chip ist die Urteilsmarke aus ProduktschluesselTeil.Statusmarken.
        chip.ContentTemplate = ErstelleStatusVorlage();
        raster.Children.Add(chip);

        var zusatz = new TextBlock
        {
            FontSize = 12.5,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(zusatz, 2);
        zusatz.Bind(TextBlock.FontFamilyProperty, zusatz.GetResourceObservable("PsFont"));
        zusatz.Bind(TextBlock.ForegroundProperty, zusatz.GetResourceObservable("PsBrushTextQuiet"));
        zusatz.Bind(TextBlock.TextProperty, new Binding("Uhrzeit"));
        raster.Children.Add(zusatz);

        return rahmen;
    }
}
