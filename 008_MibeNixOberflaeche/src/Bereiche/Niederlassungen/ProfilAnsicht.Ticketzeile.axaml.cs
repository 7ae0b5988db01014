/*
 * Builds the visual for one ticket row in code: a button themed as a collapsible row holds a
 * two-row grid, with the subject and small details at top left, an arrow at top right, and a steps
 * area below. Every part binds to the row's data item, while the click command comes from the
 * enclosing list's data context. Themes and templates are looked up through this control's
 * resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

public partial class ProfilAnsicht : UserControl
{
    /// <summary>Vorlage fuer eine Ticketzeile in der Ticketliste des Profils.</summary>
    internal IDataTemplate TicketzeilenVorlage => new FuncDataTemplate<object>((_, _) => BaueTicketzeile());

    private Control BaueTicketzeile()
    {
        var knopf = new Button
        {
            Theme = this.FindResource("PsKlappzeile") as ControlTheme,
        };
        // The binding walks up to the nearest ItemsControl, so the command is taken from the
        // list's data context rather than from the row item.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.TicketOeffnenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl),
            },
        });
        // A path-less binding passes the row's own data item to the command.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        knopf.Content = raster;

        var kopf = new StackPanel { Margin = new Thickness(0, 0, 12, 0) };
        raster.Children.Add(kopf);

        var betreff = new TextBlock
        {
            Theme = this.FindResource("PsBody") as ControlTheme,
        };
        // The "!" negates the value, so the class "zu" is set only while IstOffen is false.
        betreff.BindClass("zu", new Binding("!IstOffen"), null!);
        betreff.Bind(TextBlock.TextProperty, new Binding("Betreff"));
        kopf.Children.Add(betreff);

        var angaben = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        kopf.Children.Add(angaben);

        // Local helper for the muted detail lines: it binds a text to the given path and applies
        // the given margin.
        TextBlock Leise(string pfad, Thickness rand)
        {
            var zeile = new TextBlock
            {
                Margin = rand,
                Theme = this.FindResource("PsMessname") as ControlTheme,
            };
            zeile.Bind(TextBlock.TextProperty, new Binding(pfad));
            return zeile;
        }

        var abstand = new Thickness(0, 0, 10, 0);
        angaben.Children.Add(Leise("Nummer", abstand));
        angaben.Children.Add(Leise("Spaltenname", abstand));
        angaben.Children.Add(Leise("Zeitkurz", abstand));

        var dran = new TextBlock
        {
            Theme = this.FindResource("PfTicketdran") as ControlTheme,
        };
        dran.Bind(Visual.IsVisibleProperty, new Binding("DuBistDran"));
        angaben.Children.Add(dran);

        // The last entry gets the default, all-zero margin.
        var bearbeiter = Leise("Bearbeiter", default);
        bearbeiter.Bind(Visual.IsVisibleProperty, new Binding("HatBearbeiter"));
        angaben.Children.Add(bearbeiter);

        var pfeil = new Path
        {
            Theme = this.FindResource("PsKlapppfeil") as ControlTheme,
        };
        Grid.SetColumn(pfeil, 1);
        raster.Children.Add(pfeil);

        // It is kept out of focus, and it gets the same item as content, drawn by the
        // PfTicketschritte template.
        var schritte = new ContentControl
        {
            Margin = new Thickness(0, 12, 0, 0),
            Focusable = false,
            ContentTemplate = this.FindResource("PfTicketschritte") as IDataTemplate,
        };
        Grid.SetRow(schritte, 1);
        // It spans both columns, below the header and the arrow.
        Grid.SetColumnSpan(schritte, 2);
        schritte.Bind(ContentControl.ContentProperty, new Binding());
        raster.Children.Add(schritte);

        return knopf;
    }
}
