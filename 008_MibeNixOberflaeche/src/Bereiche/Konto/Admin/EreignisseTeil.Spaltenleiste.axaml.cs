/*
 * Supplies a panel template that lays out items in one row of six equal-width cells.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class EreignisseTeil : UserControl
{
   /// <summary>
   /// Each build creates a new grid, so all instances can share this one static template.
   /// </summary>
   private static readonly ITemplate<Panel?> EreignisPanelVorlage =
      new FuncTemplate<Panel?>(() => new UniformGrid { Rows = 1, Columns = 6 });

}
