/*
 * Builds in code the visual tree for one insurance entry: a header with a title and a right-docked
 * end button, then a description, a factor summary and a nested list of tariff rows. All text and
 * visibility come from bindings on the entry's DataContext, and styling comes from resources
 * fetched through Ressource. A resource that is missing or of another type becomes null through
 * the as casts.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Finanzen;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>Finanzen und Versicherung – Bereichsansicht.</summary>
public partial class FinanzenAnsicht : UserControl
{
    /// <summary>Baut den Eintrag einer Versicherung mit Kopfzeile, Beschreibung und Tarifzeilen.</summary>
    private Control ErstelleVersicherungseintrag()
    {
        var eintrag = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 20)
        };

        var kopf = new DockPanel();
        eintrag.Children.Add(kopf);

        var beenden = new Button
        {
            Theme = Ressource("PsQuietButton") as ControlTheme,
            Padding = new Thickness(10, 4, 10, 4),
            Foreground = Ressource("PsBrushDanger") as IBrush
        };
        DockPanel.SetDock(beenden, Dock.Right);
        // When the text extension yields a binding, it is bound so that a changing label text
        // updates the button; any other value is set once as plain content.
        var beschriftung = new TextExtension("Beenden").ProvideValue(null!);
        if (beschriftung is BindingBase beschriftungsBindung)
            beenden.Bind(ContentControl.ContentProperty, beschriftungsBindung);
        else
            beenden.Content = beschriftung;
        // The button is visible only while the entry's Versichert value is true.
        beenden.Bind(Visual.IsVisibleProperty, new Binding("Versichert"));
        // The command is taken from the DataContext of the nearest ancestor ItemsControl, not from
        // the entry itself.
        beenden.Bind(Button.CommandProperty, new Binding("DataContext.BeendenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // An empty binding path passes the entry's own DataContext as the command parameter.
        beenden.Bind(Button.CommandParameterProperty, new Binding());
        kopf.Children.Add(beenden);

        var titel = new TextBlock
        {
            Theme = Ressource("PsBody") as ControlTheme,
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        // The title is added after the docked button, so with DockPanel's default last-child fill
        // it takes the remaining width.
        kopf.Children.Add(titel);

        var beschreibung = new TextBlock
        {
            Theme = Ressource("PsMessname") as ControlTheme,
            Margin = new Thickness(0, 2, 0, 0),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Erklaerung"));
        eintrag.Children.Add(beschreibung);

        var zusammenfassung = new TextBlock
        {
            Theme = Ressource("PsMessname") as ControlTheme,
            Margin = new Thickness(0, 2, 0, 8),
            FontSize = 12,
            Foreground = Ressource("PsBrushAccent") as IBrush
        };
        zusammenfassung.Bind(TextBlock.TextProperty, new Binding("Faktortext"));
        eintrag.Children.Add(zusammenfassung);

        var tarife = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<Tarifzeile>((_, _) => ErstelleTarifzeile())
        };
        tarife.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tarife"));
        eintrag.Children.Add(tarife);

        return eintrag;
    }
}
