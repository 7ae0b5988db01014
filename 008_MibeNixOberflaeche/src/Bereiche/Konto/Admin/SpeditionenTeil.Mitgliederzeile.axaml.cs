/*
 * Builds one row of a member list in code as a bordered seven-column Grid whose cells bind to the
 * row's data item: Name, Rolle, Fahrten, Bussgelder, Gehalt and Zuletzt. The three buttons call
 * commands on the DataContext of the nearest enclosing UserControl and pass the row's item as the
 * parameter. Brushes, fonts and themes are bound through resource keys, so they pick up later
 * resource changes. VieleBussgelder switches between paired elements that share a cell: the status
 * badges and the Zuletzt texts.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class SpeditionenTeil : UserControl
    {
        private partial class XamlClosure_28
        {
            /// <summary>
            /// Baut eine Zeile der Speditionen-Liste im Adminpanel.
            /// </summary>
            public static object BaueMitgliederzeile(System.IServiceProvider _)
            {
                // Only the bottom edge has a border width, so stacked rows are divided by a single
                // line. The padding is vertical only, so cells span the full row width.
                var row = new Border
                {
                    Padding = new Thickness(0, 8, 0, 8),
                    BorderThickness = new Thickness(0, 0, 0, 1)
                };
                // Binding to GetResourceObservable resolves the key once the row is in a visual
                // tree and pushes the brush again whenever the resource changes. A plain
                // assignment would keep the first brush it found.
                row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("PsBrushBorder"));

                var grid = new Grid();
                row.Child = grid;
                // The first column is star-sized and gets whatever the fixed columns leave. Those
                // add up to 140+100+100+110+90+170 = 710 px, so a row 1000 px wide leaves 290 px
                // for the name.
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(140, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(100, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(90, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(170, GridUnitType.Pixel))
                };

                var openButton = new Button();
                // No Grid.SetColumn call is made here, so the button stays in column 0, the name
                // column.
                grid.Children.Add(openButton);
                openButton.Bind(StyledElement.ThemeProperty, openButton.GetResourceObservable("PsHuelle"));
                // With zero padding and left alignment, the name text starts at the same edge as
                // the other cells and does not fill the column.
                openButton.Padding = new Thickness(0, 0, 0, 0);
                openButton.HorizontalAlignment = HorizontalAlignment.Left;
                ToolTip.SetTip(openButton, "Unter Benutzer öffnen");
                // The source is the ancestor UserControl rather than the row, so the path has to
                // begin with DataContext to reach the command on that control's view model. The
                // row's own DataContext is the list item, which has no such command.
                openButton.Bind(Button.CommandProperty, new Binding("DataContext.OeffneFirmenmitgliedCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                // An empty Binding resolves to the row's DataContext itself, so the command
                // receives the whole item rather than one of its properties.
                openButton.Bind(Button.CommandParameterProperty, new Binding());
                var nameText = new TextBlock();
                openButton.Content = nameText;
                nameText.Bind(StyledElement.ThemeProperty, nameText.GetResourceObservable("Zelle"));
                nameText.FontWeight = FontWeight.SemiBold;
                nameText.Bind(TextBlock.TextProperty, new Binding("Name"));

                // The grid has no row or column definitions, so both badges are placed in its
                // single cell on top of each other.
                var statusGrid = new Grid();
                grid.Children.Add(statusGrid);
                Grid.SetColumn(statusGrid, 1);
                statusGrid.HorizontalAlignment = HorizontalAlignment.Left;
                statusGrid.VerticalAlignment = VerticalAlignment.Center;

                // The badge shape is rounded with a 1 px outline. Its colours come from the
                // overdue resource keys below, while the normal badge uses quiet text and default
                // border brushes.
                var overdueBadge = new Border
                {
                    CornerRadius = new CornerRadius(4, 4, 4, 4),
                    Padding = new Thickness(8, 1, 8, 1),
                    BorderThickness = new Thickness(1, 1, 1, 1)
                };
                statusGrid.Children.Add(overdueBadge);
                overdueBadge.Bind(Border.BorderBrushProperty, overdueBadge.GetResourceObservable("PsBrushUeberfaelligRand"));
                // The two badges share one cell and one status text. The plain and negated
                // bindings on VieleBussgelder keep exactly one of them visible, so they
                // differ only in their brushes.
                overdueBadge.Bind(Visual.IsVisibleProperty, new Binding("VieleBussgelder"));
                var overdueStatusText = new TextBlock();
                overdueBadge.Child = overdueStatusText;
                overdueStatusText.Bind(TextBlock.FontFamilyProperty, overdueStatusText.GetResourceObservable("PsFont"));
                overdueStatusText.FontSize = 11;
                overdueStatusText.Bind(TextBlock.ForegroundProperty, overdueStatusText.GetResourceObservable("PsBrushUeberfaellig"));
                overdueStatusText.Bind(TextBlock.TextProperty, new Binding("Rolle"));

                var normalBadge = new Border
                {
                    CornerRadius = new CornerRadius(4, 4, 4, 4),
                    Padding = new Thickness(8, 1, 8, 1),
                    BorderThickness = new Thickness(1, 1, 1, 1)
                };
                statusGrid.Children.Add(normalBadge);
                normalBadge.Bind(Border.BorderBrushProperty, normalBadge.GetResourceObservable("PsBrushBorder"));
                normalBadge.Bind(Visual.IsVisibleProperty, new Binding("!VieleBussgelder"));
                var normalStatusText = new TextBlock();
                normalBadge.Child = normalStatusText;
                normalStatusText.Bind(TextBlock.FontFamilyProperty, normalStatusText.GetResourceObservable("PsFont"));
                normalStatusText.FontSize = 11;
                normalStatusText.Bind(TextBlock.ForegroundProperty, normalStatusText.GetResourceObservable("PsBrushTextQuiet"));
                normalStatusText.Bind(TextBlock.TextProperty, new Binding("Rolle"));

                // Fahrten is right-aligned within its 100 px column.
                var kuText = new TextBlock();
                grid.Children.Add(kuText);
                Grid.SetColumn(kuText, 2);
                kuText.Bind(StyledElement.ThemeProperty, kuText.GetResourceObservable("Zelle"));
                kuText.HorizontalAlignment = HorizontalAlignment.Right;
                kuText.Bind(TextBlock.TextProperty, new Binding("Fahrten"));

                var ziText = new TextBlock();
                grid.Children.Add(ziText);
                Grid.SetColumn(ziText, 3);
                ziText.Bind(StyledElement.ThemeProperty, ziText.GetResourceObservable("Zelle"));
                // Unlike its right-aligned neighbours, this cell keeps the default left alignment
                // and uses a 12 px left margin to stay clear of column 2.
                ziText.Margin = new Thickness(12, 0, 0, 0);
                ziText.Bind(TextBlock.TextProperty, new Binding("Bussgelder"));

                var slText = new TextBlock();
                grid.Children.Add(slText);
                Grid.SetColumn(slText, 4);
                slText.Bind(StyledElement.ThemeProperty, slText.GetResourceObservable("Zelle"));
                slText.HorizontalAlignment = HorizontalAlignment.Right;
                slText.Bind(TextBlock.TextProperty, new Binding("Gehalt"));

                // This text and overdueDaysText both sit in column 5 and use opposite
                // VieleBussgelder bindings, so only one of them shows. The visible one differs
                // only in whether the PsBrushDanger foreground is applied.
                var daysText = new TextBlock();
                grid.Children.Add(daysText);
                Grid.SetColumn(daysText, 5);
                daysText.Bind(StyledElement.ThemeProperty, daysText.GetResourceObservable("Zelle"));
                daysText.HorizontalAlignment = HorizontalAlignment.Right;
                daysText.Bind(TextBlock.TextProperty, new Binding("Zuletzt"));
                daysText.Bind(Visual.IsVisibleProperty, new Binding("!VieleBussgelder"));

                var overdueDaysText = new TextBlock();
                grid.Children.Add(overdueDaysText);
                Grid.SetColumn(overdueDaysText, 5);
                overdueDaysText.Bind(StyledElement.ThemeProperty, overdueDaysText.GetResourceObservable("Zelle"));
                overdueDaysText.HorizontalAlignment = HorizontalAlignment.Right;
                overdueDaysText.Bind(TextBlock.ForegroundProperty, overdueDaysText.GetResourceObservable("PsBrushDanger"));
                overdueDaysText.Bind(TextBlock.TextProperty, new Binding("Zuletzt"));
                overdueDaysText.Bind(Visual.IsVisibleProperty, new Binding("VieleBussgelder"));

                // If both buttons do not fit on one line within the 170 px column, the WrapPanel
                // moves the second button to a new line, which makes the row taller.
                var actions = new WrapPanel();
                grid.Children.Add(actions);
                Grid.SetColumn(actions, 6);
                actions.HorizontalAlignment = HorizontalAlignment.Right;
                actions.VerticalAlignment = VerticalAlignment.Center;

                var roleButton = new Button();
                actions.Children.Add(roleButton);
                // The Kleinknopf theme is bound from resources, just like the cell themes, so both
                // action buttons follow changes to that resource.
                roleButton.Bind(StyledElement.ThemeProperty, roleButton.GetResourceObservable("Kleinknopf"));
                roleButton.Content = "Rolle";
                roleButton.Bind(Button.CommandProperty, new Binding("DataContext.FrageFirmenrolleCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                // As with the name button, the command receives the row item, so the view model
                // knows which member's role to change.
                roleButton.Bind(Button.CommandParameterProperty, new Binding());
                // Each action depends on its own ZeigeRolle/ZeigeEntfernen. When both are false, the actions
                // column stays empty but keeps its 170 px.
                roleButton.Bind(Visual.IsVisibleProperty, new Binding("ZeigeRolle"));

                var removeButton = new Button();
                actions.Children.Add(removeButton);
                removeButton.Bind(StyledElement.ThemeProperty, removeButton.GetResourceObservable("Kleinknopf"));
                // This binding is set directly on the button, so it takes precedence over any
                // foreground the Kleinknopf theme sets, and the remove button keeps its danger
                // colour.
                removeButton.Bind(Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, removeButton.GetResourceObservable("PsBrushDanger"));
                removeButton.Content = "Entfernen";
                // This uses the same ancestor lookup as the other buttons, reaching
                // FrageMitgliedEntfernenCommand with the row item as its parameter.
                removeButton.Bind(Button.CommandProperty, new Binding("DataContext.FrageMitgliedEntfernenCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                removeButton.Bind(Button.CommandParameterProperty, new Binding());
                removeButton.Bind(Visual.IsVisibleProperty, new Binding("ZeigeEntfernen"));

                // The method never sets a DataContext, so every relative binding resolves against
                // whatever data context the returned Border inherits once the caller places it in
                // the list.
                return row;
            }
        }
    }
}
