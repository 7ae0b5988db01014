/*
 * Builds in code the template for one day of the finance view: a clickable header row, with that
 * day's booking rows below it. Every binding resolves against the day item set as DataContext.
 * That item supplies the heading, count text, balance and KlappCommand. Its Offen value controls
 * whether the list shows. Themes, brushes and the converter come from FindResource on this view,
 * and a missing key leaves the property null through the as casts.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Finanzen;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Dienste;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public partial class FinanzenAnsicht : UserControl {
    /// <summary>
    /// Returns a bare Panel with no content; the service provider is not used.
    /// </summary>
    private Control ErstelleLeereFlaeche(IServiceProvider dienste)
    {
        return new Panel();
    }

    /// <summary>
    /// Returns a StackPanel with the header button first and the booking list second; dienste is
    /// passed on for the tooltip text and each booking row.
    /// </summary>
    private Control ErstelleTagesgruppe(IServiceProvider dienste)
    {
        var gruppe = new StackPanel();

        var knopf = new Button
        {
            Theme = this.FindResource("PsKlappzeile") as ControlTheme,
        };
        knopf.Classes.Add("klickbar");
        knopf.Margin = new Thickness(2, 8, 2, 2);
        // SetzeWert binds the tooltip if the text extension yields a binding and otherwise sets it
        // once.
        SetzeWert(knopf, ToolTip.TipProperty, new TextExtension("Tag ein- oder ausklappen").ProvideValue(dienste));
        knopf.Bind(Button.CommandProperty, new Binding("KlappCommand"));
        gruppe.Children.Add(knopf);

        var kopfzeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
        };
        knopf.Content = kopfzeile;

        var winkel = new Path
        {
            Width = 12,
            Height = 12,
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Stretch = Stretch.Uniform,
            Stroke = this.FindResource("PsBrushTextQuiet") as IBrush,
            StrokeThickness = 2,
            StrokeLineCap = PenLineCap.Round,
            StrokeJoin = PenLineJoin.Round,
        };
        // The FinWinkel converter turns the Winkel value into the path geometry, so the chevron's
        // shape follows the item.
        winkel.Bind(Path.DataProperty, new Binding("Winkel")
        {
            Converter = this.FindResource("FinWinkel") as IValueConverter,
        });
        kopfzeile.Children.Add(winkel);

        var beschriftung = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Column 1 is the star column, so the heading takes the width left between chevron and
        // balance.
        Grid.SetColumn(beschriftung, 1);
        var datum = new Run
        {
            FontSize = 12.5,
            FontWeight = FontWeight.SemiBold,
        };
        datum.Bind(Run.TextProperty, new Binding("Ueberschrift") { Mode = BindingMode.OneWay });
        beschriftung.Inlines!.Add(datum);
        // A plain space keeps the date and count runs apart.
        beschriftung.Inlines.Add(" ");
        var anzahl = new Run
        {
            FontSize = 11.5,
            Foreground = this.FindResource("PsBrushTextQuiet") as IBrush,
        };
        anzahl.Bind(Run.TextProperty, new Binding("Anzahltext") { Mode = BindingMode.OneWay });
        beschriftung.Inlines.Add(anzahl);
        kopfzeile.Children.Add(beschriftung);

        var saldo = new TextBlock
        {
            Theme = this.FindResource("PsMessname") as ControlTheme,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(saldo, 2);
        // The format has positive, negative and zero sections: Saldo 1234.5 with Zeichen "€" gives
        // "+1,234.50 €", -12 gives "-12.00 €", and 0 gives "0.00 €" with no sign; separators
        // follow the current culture.
        saldo.Bind(TextBlock.TextProperty, new MultiBinding
        {
            StringFormat = "{0:+#,##0.00;-#,##0.00;0.00} {1}",
            Bindings =
            {
                new Binding("Saldo"),
                new Binding("Zeichen"),
            },
        });
        kopfzeile.Children.Add(saldo);

        var buchungen = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Buchungszeile>((_, _) => ErstelleBuchungszeile(dienste)),
        };
        buchungen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Buchungen"));
        // Only the list is hidden, so a closed day still shows its header and balance.
        buchungen.Bind(IsVisibleProperty, new Binding("Offen"));
        gruppe.Children.Add(buchungen);

        return gruppe;
    }

    /// <summary>
    /// A BindingBase is attached with Bind and keeps updating; any other value is set once with
    /// SetValue.
    /// </summary>
    private static void SetzeWert(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
