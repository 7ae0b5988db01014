/*
 * Builds the trip filter chips of the admin panel in code rather than markup. The items flow into
 * a WrapPanel, and each chip becomes a button that runs the panel's WaehleFahrtenfilterCommand
 * with the chip's Filter. The button holds a selected and an unselected frame from
 * ErstelleFahrtRahmen.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

#nullable enable
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;
    public partial class FahrtenTeil : UserControl
    {
      /// <summary>
      /// The expression body returns a new template on every read, and each use produces a fresh
      /// WrapPanel.
      /// </summary>
      private ITemplate<Panel?> FahrtenPanelVorlage => new FuncTemplate<Panel?>(() => new WrapPanel());

      /// <summary>
      /// The factory ignores the item and the namescope; bindings inside the button resolve against
      /// the chip it is generated for.
      /// </summary>
      private IDataTemplate FahrtVorlage => new FuncDataTemplate<object>((_, _) => ErstelleFahrtKnopf());

      private Button ErstelleFahrtKnopf()
      {
        var knopf = new Button
        {
          Theme = this.FindResource("PsHuelle") as ControlTheme,
          Padding = new Thickness(0, 0, 0, 0),
          Margin = new Thickness(0, 0, 6, 6)
        };
        // The command is looked up on the enclosing UserControl's DataContext, because each tile's
        // own DataContext is the filter chip, not the admin panel.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.WaehleFahrtenfilterCommand")
        {
          RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A relative path, so the parameter comes from the chip and not from the panel.
        knopf.Bind(Button.CommandParameterProperty, new Binding("Filter"));

        var raster = new Grid();
        knopf.Content = raster;
        // Both frames sit stacked in one Grid cell; Gewaehlt decides which one
        // shows, so the tile keeps its size when the choice changes.
        raster.Children.Add(ErstelleFahrtRahmen("PsBrushBorder", null, "PsBrushTextQuiet", "!Gewaehlt"));
        // The selected frame uses accent brushes and gets a background.
        raster.Children.Add(ErstelleFahrtRahmen("PsBrushAccent", "PsBrushReiterAktiv", "PsBrushAccentBright", "Gewaehlt"));
        return knopf;
      }

      private Border ErstelleFahrtRahmen(string randPinsel, string? hintergrundPinsel, string schriftPinsel, string sichtbarkeitsPfad)
      {
        var rahmen = new Border
        {
          CornerRadius = new CornerRadius(4, 4, 4, 4),
          Padding = new Thickness(12, 5, 12, 5),
          BorderThickness = new Thickness(1, 1, 1, 1),
          BorderBrush = this.FindResource(randPinsel) as IBrush
        };
        // A null brush key leaves Background unset, so the unselected frame only draws its border.
        if (hintergrundPinsel != null)
          rahmen.Background = this.FindResource(hintergrundPinsel) as IBrush;
        rahmen.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeitsPfad));

        var text = new TextBlock
        {
          FontFamily = this.FindResource("PsFont") as FontFamily ?? FontFamily.Default,
          FontSize = 12,
          Foreground = this.FindResource(schriftPinsel) as IBrush
        };
        text.Bind(TextBlock.TextProperty, new Binding("Text"));
        rahmen.Child = text;
        return rahmen;
      }
    }
