#nullable disable
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using MibeNix.Contracts.Companies;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung
{
    public partial class FinanzenAnsicht : UserControl
    {
        private partial class XamlClosure_62
        {
            public static object BaueBuchungseintrag(System.IServiceProvider dienste)
            {
                var root = new StackPanel();

                var gesamtzeile = new Button();
                gesamtzeile.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("FinZeilenknopf"));
                gesamtzeile.BindClass("klickbar", new Binding("Aufklappbar"), null);
                gesamtzeile.Bind(Button.CommandProperty, new Binding("KlappCommand"));
                root.Children.Add(gesamtzeile);

                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
                };
                gesamtzeile.Content = grid;

                var kreis = new Panel
                {
                    Width = 40,
                    Height = 40,
                    Margin = new Thickness(0, 0, 14, 0)
                };
                Grid.SetColumn(kreis, 0);
                grid.Children.Add(kreis);

                var hintergrund = new Ellipse();
                hintergrund.Classes.Add("buchungsgrund");
                hintergrund.BindClass("einnahme", new Binding("Buchung.IstEinnahme"), null);
                kreis.Children.Add(hintergrund);

                var symbol = new Path
                {
                    Width = 24,
                    Height = 24,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    StrokeThickness = 1.6,
                    StrokeLineCap = PenLineCap.Round,
                    StrokeJoin = PenLineJoin.Round
                };
                symbol.Classes.Add("buchungsbild");
                symbol.BindClass("einnahme", new Binding("Buchung.IstEinnahme"), null);
                symbol.BindClass("lohn", new Binding("Buchung.IstLohn"), null);
                kreis.Children.Add(symbol);

                var titelblock = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(titelblock, 1);
                grid.Children.Add(titelblock);

                var titelzeile = new TextBlock
                {
                    FontSize = 13.5,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                titelzeile.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("PsBody"));
                titelzeile.Bind(TextBlock.TextProperty, new Binding("Buchung.Zweck"));
                titelblock.Children.Add(titelzeile);

                var untertitel = new TextBlock
                {
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                untertitel.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("PsMessname"));
                untertitel.Bind(TextBlock.TextProperty, new Binding("Buchung.Gegenseite"));
                titelblock.Children.Add(untertitel);

                var wertfeld = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(12, 0, 0, 0)
                };
                Grid.SetColumn(wertfeld, 2);
                grid.Children.Add(wertfeld);

                var betrag = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    FontSize = 14,
                    FontWeight = FontWeight.SemiBold
                };
                betrag.Classes.Add("betrag");
                betrag.BindClass("einnahme", new Binding("Buchung.IstEinnahme"), null);
                betrag.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("PsFont"));
                betrag.Bind(TextBlock.TextProperty, new MultiBinding
                {
                    StringFormat = "{0:+#,##0.00;-#,##0.00;0.00} {1}",
                    Bindings =
                    {
                        new Binding("Buchung.Betrag"),
                        new Binding("Buchung.Zeichen")
                    }
                });
                wertfeld.Children.Add(betrag);

                var uhr = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                uhr.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("PsMessname"));
                uhr.Bind(TextBlock.TextProperty, new Binding("Buchung.CreatedAt") { StringFormat = "{0:HH:mm} Uhr" });
                wertfeld.Children.Add(uhr);

                var pfeil = new Path
                {
                    Margin = new Thickness(14, 0, 2, 0)
                };
                Grid.SetColumn(pfeil, 3);
                pfeil.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("PsKlapppfeil"));
                pfeil.BindClass("offen", new Binding("Offen"), null);
                pfeil.Bind(Visual.IsVisibleProperty, new Binding("Aufklappbar"));
                grid.Children.Add(pfeil);

                var zeitzeile = new Border
                {
                    Margin = new Thickness(66, 0, 14, 12),
                    Padding = new Thickness(14, 4, 0, 4),
                    BorderThickness = new Thickness(2, 0, 0, 0)
                };
                zeitzeile.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("PsBrushAccent"));
                zeitzeile.Bind(Visual.IsVisibleProperty, new Binding("Offen"));
                root.Children.Add(zeitzeile);

                var abzugsblock = new StackPanel();
                zeitzeile.Child = abzugsblock;

                var titel = new TextBlock
                {
                    Margin = new Thickness(0, 0, 0, 8)
                };
                titel.Bind(StyledElement.ThemeProperty, new DynamicResourceExtension("PsMessname"));
                titel.Bind(TextBlock.TextProperty, new Binding("Buchung.Lohnkurz"));
                abzugsblock.Children.Add(titel);

                var abzuege = new ItemsControl
                {
                    ItemTemplate = new FuncDataTemplate<Abzug>((_, _) => (Control)BaueAbzugszeile(dienste))
                };
                abzuege.Bind(ItemsControl.ItemsSourceProperty, new Binding("Buchung.Aufschluesselung"));
                abzugsblock.Children.Add(abzuege);

                return root;
            }
        }
    }
}
