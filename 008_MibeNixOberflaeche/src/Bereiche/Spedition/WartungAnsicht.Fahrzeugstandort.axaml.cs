/*
 * Builds, in code, one horizontal row for a vehicle item: its location text, followed by a
 * bordered plate that shows the registration and is styled differently for buses. Item values bind
 * to the row's own DataContext, while the plate's visibility follows a view-wide flag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class WartungAnsicht : UserControl
{
    private Control ErstelleFahrzeugZeile()
    {
        var zeile = new StackPanel { Orientation = Orientation.Horizontal };

        var standort = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        // The location passes through the Anzeige.Stadt converter rather than showing the raw
        // value.
        standort.Bind(TextBlock.TextProperty, new Binding("Standort") { Converter = Anzeige.Stadt });
        zeile.Children.Add(standort);

        var schild = new Border
        {
            Margin = new Thickness(8, 0, 0, 0),
            Theme = this.FindResource("PsFirmenschild") as ControlTheme
        };
        schild.BindClass("bus", new Binding("IstBus"), null);
        // Resolves against the enclosing WartungAnsicht's DataContext, not the item's, so one
        // view-level flag shows or hides the plate in every row.
        schild.Bind(Visual.IsVisibleProperty, new Binding("DataContext.ZeigeFahrzeugschild")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(WartungAnsicht)
            }
        });

        var kennung = new TextBlock
        {
            Theme = this.FindResource("PsFirmenschildText") as ControlTheme
        };
        // The "bus" class is set on both the plate and its text so each theme can restyle the bus
        // case.
        kennung.BindClass("bus", new Binding("IstBus"), null);
        kennung.Bind(TextBlock.TextProperty, new Binding("Kennzeichen"));
        schild.Child = kennung;

        zeile.Children.Add(schild);

        return zeile;
    }
}
