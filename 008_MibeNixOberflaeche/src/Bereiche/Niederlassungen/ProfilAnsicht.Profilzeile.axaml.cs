/*
 * Builds in code the visual tree for one profile row and a panel template whose UniformGrid puts
 * all items into a single row of equal-width cells. The row factory creates its controls, binds
 * them to properties of the inherited DataContext (Title, Messname, Eingeblendet, Fahrstilanteil,
 * Stufe) and takes brushes, themes and a converter from resources found from this control. Both
 * factories return new instances on every call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Zeigt pro Profil eine Zeile mit Trennlinie, Titel, Messname und einem
/// Fahrstilbalken. Die Breite des Balkens wird aus dem Fahrstilanteil
/// berechnet, seine Stufe wird als Klasse gesetzt.
/// </summary>
public partial class ProfilAnsicht : UserControl
{
  private static ITemplate<Panel?> ErstelleZeilenPanelVorlage()
  {
    // FuncTemplate calls ErstelleZeilenPanel each time a panel is built, so no grid instance is
    // shared between hosts.
    return new FuncTemplate<Panel?>(ErstelleZeilenPanel);
  }

  private static Panel? ErstelleZeilenPanel()
  {
    var raster = new UniformGrid();
    // With Rows fixed at 1, the column count follows the item count, so three items give three
    // equal columns; Template priority lets a locally set value override it.
    raster.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
    return raster;
  }

  private Control ErstelleProfilZeile()
  {
    var zeile = new StackPanel();

    var trennlinie = new Border();
    zeile.Children.Add(trennlinie);
    trennlinie.Height = 1d;
    trennlinie.Background = (IBrush?)this.FindResource("PsBrushBorder");
    trennlinie.Opacity = 0.5d;

    var inhalt = new Grid();
    zeile.Children.Add(inhalt);
    inhalt.MinHeight = 40d;
    // The title and bar columns are 140 pixels each, and the name column takes the remaining
    // width.
    inhalt.ColumnDefinitions = new ColumnDefinitions("140,*,140");

    var titel = new TextBlock();
    inhalt.Children.Add(titel);
    titel.Theme = (ControlTheme?)this.FindResource("PsBody");
    titel.FontSize = 13d;
    titel.FontWeight = FontWeight.SemiBold;
    titel.VerticalAlignment = VerticalAlignment.Center;
    titel.Bind(TextBlock.TextProperty, new Binding("Title"));

    var messname = new TextBlock();
    inhalt.Children.Add(messname);
    Grid.SetColumn(messname, 1);
    messname.Theme = (ControlTheme?)this.FindResource("PsMessname");
    messname.VerticalAlignment = VerticalAlignment.Center;
    messname.TextTrimming = TextTrimming.CharacterEllipsis;
    messname.Bind(TextBlock.TextProperty, new Binding("Messname"));

    var balkenRaster = new Grid();
    inhalt.Children.Add(balkenRaster);
    Grid.SetColumn(balkenRaster, 2);
    balkenRaster.Height = 6d;
    balkenRaster.VerticalAlignment = VerticalAlignment.Center;
    // The whole bar, background included, is hidden while Eingeblendet is false.
    balkenRaster.Bind(Visual.IsVisibleProperty, new Binding("Eingeblendet"));

    var balkenHintergrund = new Border();
    balkenRaster.Children.Add(balkenHintergrund);
    balkenHintergrund.CornerRadius = new CornerRadius(2d, 2d, 2d, 2d);
    balkenHintergrund.Background = (IBrush?)this.FindResource("PsBrushInputBg");

    var fahrstilbalken = new Border();
    balkenRaster.Children.Add(fahrstilbalken);
    fahrstilbalken.Theme = (ControlTheme?)this.FindResource("PfFahrstilbalken");
    // Fahrstilanteil never sets Width directly; the PfBalkenbreite converter maps it to a
    // RenderTransform, which leaves the layout of the fixed column unchanged.
    fahrstilbalken.Bind(Visual.RenderTransformProperty, new Binding("Fahrstilanteil")
    {
      Converter = (IValueConverter?)this.FindResource("PfBalkenbreite")
    });
    // Each stage class has its own Stufe binding, and Gleich.Wert receives the stage number as its
    // parameter.
    fahrstilbalken.BindClass("stufe1", new Binding("Stufe")
    {
      Converter = Gleich.Wert,
      ConverterParameter = "1"
    }, null);
    fahrstilbalken.BindClass("stufe2", new Binding("Stufe")
    {
      Converter = Gleich.Wert,
      ConverterParameter = "2"
    }, null);
    fahrstilbalken.BindClass("stufe3", new Binding("Stufe")
    {
      Converter = Gleich.Wert,
      ConverterParameter = "3"
    }, null);

    // Only the outer StackPanel is returned, with the separator line above the content grid.
    return zeile;
  }
}
