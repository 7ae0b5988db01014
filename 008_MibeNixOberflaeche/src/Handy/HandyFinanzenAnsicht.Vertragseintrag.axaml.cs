/*
 * Builds the view for one contract entry in code, with no markup. A header row holds the title and
 * a terminate button. Below it come the description, the contribution text and a nested list of
 * tariff rows. Each text binds by property name to the entry's data context. The button instead
 * takes its command from the enclosing list's data context and passes the entry along.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Finanzen;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyFinanzenAnsicht : UserControl
{
    /// <summary>
    /// The service provider is needed to resolve the button caption and is passed on to each tariff
    /// row builder.
    /// </summary>
    private Control BaueVertragseintrag(IServiceProvider dienste)
    {
        var eintrag = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };

        // The star column lets the title take the remaining width and wrap, while the button keeps
        // its own size.
        var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var titel = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextWrapping = TextWrapping.Wrap,
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Bezeichnung"));
        kopf.Children.Add(titel);

        var beenden = new Button
        {
            Theme = this.FindResource("PsQuietButton") as ControlTheme,
            Padding = new Thickness(10, 4, 10, 4),
            Foreground = this.FindResource("PsBrushDanger") as IBrush,
            Content = new TextExtension("Beenden").ProvideValue(dienste),
        };
        Grid.SetColumn(beenden, 1);
        beenden.Bind(Visual.IsVisibleProperty, new Binding("KannBeendetWerden"));
        // The command lives on the list's data context, not on the entry. The binding therefore
        // walks up to the nearest ItemsControl ancestor.
        beenden.Bind(Button.CommandProperty, new Binding("DataContext.BeendenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) },
        });
        // An empty binding passes the current data context, the entry itself, as the command
        // parameter.
        beenden.Bind(Button.CommandParameterProperty, new Binding());
        kopf.Children.Add(beenden);

        eintrag.Children.Add(kopf);

        var beschreibung = new TextBlock
        {
            Theme = this.FindResource("Klein") as ControlTheme,
            Margin = new Thickness(0, 2, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));
        eintrag.Children.Add(beschreibung);

        var beitrag = new TextBlock
        {
            Theme = this.FindResource("Klein") as ControlTheme,
            Margin = new Thickness(0, 2, 0, 8),
            Foreground = this.FindResource("PsBrushAccent") as IBrush,
            TextWrapping = TextWrapping.Wrap,
        };
        beitrag.Bind(TextBlock.TextProperty, new Binding("Beitragstext"));
        eintrag.Children.Add(beitrag);

        var tarife = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Tarifzeile>((_, _) => BaueTarifzeile(dienste)),
        };
        tarife.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tarifzeilen"));
        eintrag.Children.Add(tarife);

        return eintrag;
    }
}
