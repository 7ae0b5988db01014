namespace MibeNix.Oberflaeche.Bereiche.Fahren
{
    using global::System;
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Shapes;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::MibeNix.Oberflaeche.Bausteine;

    public partial class DashboardAnsicht
            : global::Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_7
        {
            public static global::System.Object BaueSchadensraster(global::System.IServiceProvider owner)
            {
                var raster = new UniformGrid();
                raster.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
                return raster;
            }

            public static global::System.Object BaueMessring(global::System.IServiceProvider owner)
            {
                var stapel = new StackPanel
                {
                    Margin = new Thickness(0, 0, 8, 0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                };

                var ring = new Grid
                {
                    Width = 34,
                    Height = 34,
                    HorizontalAlignment = HorizontalAlignment.Center,
                };
                stapel.Children.Add(ring);

                var rand = new Ellipse
                {
                    StrokeThickness = 2.5,
                    Margin = new Thickness(1.25, 1.25, 1.25, 1.25),
                };
                ring.Children.Add(rand);
                rand.Bind(Shape.StrokeProperty, rand.GetResourceObservable("PsBrushBorder"));

                var bogen = new Ringbogen();
                ring.Children.Add(bogen);
                bogen.Bind(StyledElement.ThemeProperty, bogen.GetResourceObservable("Messring"));
                bogen.BindClass("Mittel", new ReflectionBinding("Stufe")
                {
                    Converter = Gleich.Wert,
                    ConverterParameter = "Mittel",
                }, null);
                bogen.BindClass("Schlecht", new ReflectionBinding("Stufe")
                {
                    Converter = Gleich.Wert,
                    ConverterParameter = "Schlecht",
                }, null);
                bogen.BindClass("unbekannt", new ReflectionBinding("Unbekannt"), null);
                bogen.Bind(Ringbogen.AnteilProperty, new ReflectionBinding("Anteil")
                {
                    Mode = BindingMode.OneWay,
                });

                var symbol = new Path();
                ring.Children.Add(symbol);
                symbol.Bind(StyledElement.ThemeProperty, symbol.GetResourceObservable("Messsymbol"));
                symbol.BindClass("Tank", new ReflectionBinding("Name")
                {
                    Converter = Gleich.Wert,
                    ConverterParameter = "Tank",
                }, null);
                symbol.BindClass("Lkw", new ReflectionBinding("Name")
                {
                    Converter = Gleich.Wert,
                    ConverterParameter = "LKW",
                }, null);
                symbol.BindClass("Anhaenger", new ReflectionBinding("Name")
                {
                    Converter = Gleich.Wert,
                    ConverterParameter = "Anhänger",
                }, null);
                symbol.BindClass("unbekannt", new ReflectionBinding("Unbekannt"), null);

                var wert = new TextBlock();
                stapel.Children.Add(wert);
                wert.Bind(TextBlock.TextProperty, new ReflectionBinding("Text"));
                wert.Bind(StyledElement.ThemeProperty, wert.GetResourceObservable("Messwertzahl"));
                wert.BindClass("unbekannt", new ReflectionBinding("Unbekannt"), null);
                wert.Margin = new Thickness(0, 5, 0, 0);
                wert.Bind(ToolTip.TipProperty, new ReflectionBinding("Name"));

                return stapel;
            }
        }
    }
}
