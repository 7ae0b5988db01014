using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Finanzen;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyFinanzenAnsicht : UserControl
    {
        private partial class Vorlagen
        {
            /// <summary>
            /// Builds the collapsible deductions section and returns the outer Border. The header
            /// button runs AbzuegeUmschaltenCommand, and the item list below it shows only while
            /// AbzuegeOffen is true.
            /// </summary>
            public static object BaueAbzugsbereich(IServiceProvider dienste)
            {
                var rahmen = new Border
                {
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    BorderBrush = Ressource("PsBrushBorder", dienste) as IBrush
                };

                var stapel = new StackPanel();
                rahmen.Child = stapel;

                var knopf = new Button
                {
                    Theme = Ressource("PsKlappknopf", dienste) as ControlTheme,
                    Padding = new Thickness(0, 8, 0, 8),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                };
                knopf.Bind(Button.CommandProperty, new Binding("AbzuegeUmschaltenCommand"));
                stapel.Children.Add(knopf);

                var raster = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto")
                };
                knopf.Content = raster;

                var textStapel = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                raster.Children.Add(textStapel);

                var titel = new TextBlock
                {
                    Theme = Ressource("PsBody", dienste) as ControlTheme,
                    TextWrapping = TextWrapping.Wrap
                };
                titel.Bind(TextBlock.TextProperty, new Binding("Abzuege.Titel"));
                textStapel.Children.Add(titel);

                var untertitel = new TextBlock
                {
                    Theme = Ressource("Klein", dienste) as ControlTheme
                };
                untertitel.Bind(TextBlock.TextProperty, new Binding("Abzuege.Untertitel"));
                textStapel.Children.Add(untertitel);

                var summe = new TextBlock
                {
                    Theme = Ressource("PsBody", dienste) as ControlTheme,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = Ressource("PsBrushDanger", dienste) as IBrush
                };
                Grid.SetColumn(summe, 1);
                summe.Bind(TextBlock.TextProperty, new Binding("Abzuege.SummeText"));
                raster.Children.Add(summe);

                var pfeil = new Path
                {
                    Theme = Ressource("PsKlapppfeil", dienste) as ControlTheme,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Grid.SetColumn(pfeil, 2);
                // The arrow carries the "offen" class only while AbzuegeOffen is true, so styles
                // can target the open state. The list visibility uses the same flag, which keeps
                // the two in step.
                pfeil.BindClass("offen", new Binding("AbzuegeOffen"), null);
                raster.Children.Add(pfeil);

                var postenListe = new ItemsControl
                {
                    Margin = new Thickness(0, 0, 0, 8),
                    ItemTemplate = new FuncDataTemplate<Abzugsposten>((posten, bereich) => (Control)BaueAbzugspostenzeile(dienste))
                };
                postenListe.Bind(ItemsControl.ItemsSourceProperty, new Binding("Abzuege.Posten"));
                postenListe.Bind(Visual.IsVisibleProperty, new Binding("AbzuegeOffen"));
                stapel.Children.Add(postenListe);

                return rahmen;
            }

            private static object Ressource(string schluessel, IServiceProvider dienste)
            {
                // The "as" casts at each call site give null if a resource has a different type.
                return new StaticResourceExtension(schluessel).ProvideValue(dienste);
            }
        }
    }
}
