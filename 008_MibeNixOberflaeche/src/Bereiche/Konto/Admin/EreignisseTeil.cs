/*
 * Builds two chart templates in code: a panel template that lays items out in one row of 24 equal
 * columns, and an item template that draws each item as a bar rising from the bottom, with a
 * tooltip, an optional highlight, a dashed marker and a label. The item template reads Title,
 * Height, Sichtbar, WerWarDa and Beschriftung by binding, so bound items must expose those names.
 * Brushes and font come from dynamic resources.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class EreignisseTeil : UserControl
    {
        private static FuncTemplate<Panel?> StundenRasterVorlage()
        {
            return new FuncTemplate<Panel?>(() =>
            {
                // One row of 24 columns gives each cell an equal share of the width; for example,
                // 480 units wide gives 20 units per hour.
                var @return = new UniformGrid()
                {
                    Rows = 1,
                    Columns = 24,
                };
                return @return;
            });
        }

        private static FuncDataTemplate<object> StundenBalkenVorlage()
        {
            // The false argument turns off recycling, so each item gets a newly built control tree
            // instead of a reused one.
            return new FuncDataTemplate<object>((_, _) =>
            {
                // The background is fully transparent but not null, so the whole cell responds to
                // hit testing and the Title tooltip also shows above a short bar.
                var @return = new Grid()
                {
                    [!ToolTip.TipProperty] = new Binding("Title"),
                    Background = new ImmutableSolidColorBrush(Color.FromArgb(0, 255, 255, 255)),
                    Children =
                    {
                        new Grid()
                        {
                            // Bottom alignment makes bars grow upward from the baseline, and the
                            // 1.5 side margins leave a 3-unit gap between neighbouring hours.
                            VerticalAlignment = VerticalAlignment.Bottom,
                            Margin = new Thickness(1.5, 0, 1.5, 0),
                            Children =
                            {
                                new Border()
                                {
                                    // Both borders bind the same Height and share one cell, so
                                    // when Sichtbar is true the danger layer covers the accent bar
                                    // exactly. Only the top corners are rounded.
                                    CornerRadius = new CornerRadius(2, 2, 0, 0),
                                    [!Layoutable.HeightProperty] = new Binding("Height"),
                                    [!Border.BackgroundProperty] = new DynamicResourceExtension("PsBrushAccent"),
                                    [Visual.OpacityProperty] = 0.45,
                                },
                                new Border()
                                {
                                    CornerRadius = new CornerRadius(2, 2, 0, 0),
                                    [!Layoutable.HeightProperty] = new Binding("Height"),
                                    [!Border.BackgroundProperty] = new DynamicResourceExtension("PsBrushDanger"),
                                    [Visual.OpacityProperty] = 0.7,
                                    [!Visual.IsVisibleProperty] = new Binding("Sichtbar"),
                                },
                            },
                        },
                        new Line()
                        {
                            StartPoint = new Point(0, 0),
                            EndPoint = new Point(0, 120),
                            [!Shape.StrokeProperty] = new DynamicResourceExtension("PsBrushPause"),
                            [Shape.StrokeThicknessProperty] = 1.0,
                            StrokeDashArray = new AvaloniaList<double>(2)
                            {
                                3,
                                3,
                            },
                            HorizontalAlignment = HorizontalAlignment.Left,
                            [!Visual.IsVisibleProperty] = new Binding("WerWarDa"),
                        },
                        new Canvas()
                        {
                            [!Visual.IsVisibleProperty] = new Binding("WerWarDa"),
                            Children =
                            {
                                new TextBlock()
                                {
                                    // The label sits 4 units right of the dashed line, which runs
                                    // along the cell's left edge for a fixed 120 units whatever
                                    // the bar height.
                                    [Canvas.LeftProperty] = 4.0,
                                    [Canvas.TopProperty] = 0.0,
                                    [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("PsFont"),
                                    [TextBlock.FontSizeProperty] = 11.0,
                                    [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("PsBrushPause"),
                                    [!TextBlock.TextProperty] = new Binding("Beschriftung"),
                                },
                            },
                        },
                    },
                };
                return @return;
            }, false);
        }
    }
}
