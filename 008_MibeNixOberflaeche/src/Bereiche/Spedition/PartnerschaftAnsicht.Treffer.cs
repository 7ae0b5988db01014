/*
 * Builds one partnership result row in code, binding each value to the row's data context by
 * property name. A hand-cursor border holds a two-column grid. The left column is a seal that
 * shows either the logo or the tag text, and the right column shows the name and member count.
 * Styling comes from control themes looked up by key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : UserControl
{
    private Control BaueTreffer()
    {
        var reihe = new Border
        {
            Theme = Thema("Reihe"),
            Cursor = new Cursor(StandardCursorType.Hand)
        };
        reihe.Bind(ToolTip.TipProperty, new Binding("Description"));
        // Bubble as well as Direct lets presses on the logo or texts inside the row reach the
        // handler too.
        reihe.AddHandler(InputElement.PointerPressedEvent, Treffer_Gedrueckt,
            RoutingStrategies.Direct | RoutingStrategies.Bubble);

        var raster = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*")
        };
        reihe.Child = raster;

        var siegel = new Border
        {
            Theme = Thema("Siegel")
        };
        raster.Children.Add(siegel);

        var siegelRaster = new Grid();
        siegel.Child = siegelRaster;

        var logo = new Image
        {
            Margin = new Thickness(5.0, 5.0, 5.0, 5.0),
            Theme = Thema("Logobild")
        };
        siegelRaster.Children.Add(logo);
        Bildquelle.SetBreite(logo, 84);
        logo.Bind(Bildquelle.AdresseProperty, new Binding("LogoUrl")
        {
            Converter = Partnerschaftswandler.Logoadresse
        });
        // Logo and tag text are switched on the raw LogoUrl with opposite tests, so exactly one of
        // them is visible at a time.
        logo.Bind(Visual.IsVisibleProperty, new Binding("LogoUrl")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });

        var siegeltext = new TextBlock
        {
            Theme = Thema("Siegeltext")
        };
        siegelRaster.Children.Add(siegeltext);
        siegeltext.Bind(TextBlock.TextProperty, new Binding("Tag"));
        siegeltext.Bind(Visual.IsVisibleProperty, new Binding("LogoUrl")
        {
            Converter = StringConverters.IsNullOrEmpty
        });

        var angaben = new StackPanel
        {
            Margin = new Thickness(12.0, 0.0, 0.0, 0.0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Column 1 is the star column, so the details take all width the Auto-sized seal leaves.
        Grid.SetColumn(angaben, 1);
        raster.Children.Add(angaben);

        var name = new TextBlock
        {
            Theme = Thema("Briefname")
        };
        angaben.Children.Add(name);
        name.Bind(TextBlock.TextProperty, new Binding("Name"));

        var mitglieder = new TextBlock
        {
            Theme = Thema("PsMessname"),
            Margin = new Thickness(0.0, 2.0, 0.0, 0.0)
        };
        angaben.Children.Add(mitglieder);
        // If the text resolves to "{0} Mitglieder", a MemberCount of 12 shows as "12 Mitglieder".
        mitglieder.Bind(TextBlock.TextProperty, new Binding("MemberCount")
        {
            StringFormat = (string)new TextExtension("{0} Mitglieder").ProvideValue(null!)
        });

        return reihe;
    }

    /// <summary>
    /// The as cast gives null, not an exception, when the key is missing or isn't a ControlTheme.
    /// </summary>
    private ControlTheme? Thema(string schluessel) => this.FindResource(schluessel) as ControlTheme;
}
