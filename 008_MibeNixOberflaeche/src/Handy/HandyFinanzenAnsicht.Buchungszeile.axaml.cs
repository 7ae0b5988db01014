/*
 * Builds one booking row of a phone finance view entirely in code: a top-bordered stack holding a
 * header button and a details panel beneath it. The header grid shows the purpose and a
 * time-and-counterpart line on the left, the formatted amount in the middle and an arrow on the
 * right. Every binding resolves against the row's DataContext: pressing the header runs
 * KlappCommand, Offen controls whether the details show, and Aufklappbar decides whether the arrow
 * appears. Styling comes through Ressource, which reads the current application's resources for
 * the active theme variant and yields null when a key is not found.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Companies;
using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Handy {

    public partial class HandyFinanzenAnsicht : Avalonia.Controls.UserControl
    {
        private partial class Vorlagen
        {

            /// <summary>
            /// Builds one booking row as a tree of controls; every binding path assumes the
            /// DataContext exposes Buchung, Offen, Aufklappbar and KlappCommand.
            /// </summary>
            public static object BaueBuchungszeile(System.IServiceProvider prov)
            {
                // Only the top edge is one unit thick, so stacked rows are separated by a single
                // line; the brush is null if the resource is absent or not an IBrush.
                var rahmen = new Border
                {
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    BorderBrush = Ressource("PsBrushBorder") as IBrush
                };

                var inhalt = new StackPanel();
                rahmen.Child = inhalt;

                // The whole header is a button, so a tap anywhere on it runs KlappCommand; the
                // stretch settings let the grid fill the row's width.
                var kopf = new Button
                {
                    Theme = Ressource("PsKlappknopf") as ControlTheme,
                    Padding = new Thickness(0, 8, 0, 8),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                };
                kopf.Bind(Button.CommandProperty, new Binding("KlappCommand"));
                inhalt.Children.Add(kopf);

                // The star column gives the texts all the width left after the amount and the
                // arrow take their natural size; texte sits in column 0 by default.
                var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
                kopf.Content = raster;

                var texte = new StackPanel
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 10, 0)
                };
                raster.Children.Add(texte);

                var beschreibung = new TextBlock
                {
                    Theme = Ressource("PsBody") as ControlTheme,
                    FontSize = 13.5,
                    TextWrapping = TextWrapping.Wrap
                };
                beschreibung.Bind(TextBlock.TextProperty, new Binding("Buchung.Zweck"));
                texte.Children.Add(beschreibung);

                var zusatz = new TextBlock { Theme = Ressource("Klein") as ControlTheme };
                texte.Children.Add(zusatz);

                var zeit = new Run();
                // The format keeps only the clock time, for example 14:05, and drops the date.
                zeit.Bind(Run.TextProperty, new Binding("Buchung.CreatedAt") { StringFormat = "{0:HH:mm}", Mode = BindingMode.OneWay });
                // The three runs form one line such as "14:05 · " followed by the Gegenseite text.
                zusatz.Inlines!.Add(zeit);
                zusatz.Inlines.Add(new Run(" · "));
                var kategorie = new Run();
                kategorie.Bind(Run.TextProperty, new Binding("Buchung.Gegenseite") { Mode = BindingMode.OneWay });
                zusatz.Inlines.Add(kategorie);

                var betrag = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = 14,
                    FontWeight = FontWeight.SemiBold
                };
                raster.Children.Add(betrag);
                Grid.SetColumn(betrag, 1);
                betrag.Classes.Add("betrag");
                // The fixed "betrag" class is always set, while "einnahme" is added only while
                // Buchung.IstEinnahme is true, so styles can tell incomes apart.
                betrag.BindClass("einnahme", new Binding("Buchung.IstEinnahme"), null);
                // The font is replaced only when the resource really is a FontFamily; otherwise
                // the inherited font stays.
                if (Ressource("PsFont") is FontFamily schrift)
                {
                    betrag.FontFamily = schrift;
                }
                // N2 gives two decimals with the current culture's group separators, so Betrag
                // 1234.5 with Zeichen X shows "1,234.50 X" under en-US.
                betrag.Bind(TextBlock.TextProperty, new MultiBinding
                {
                    StringFormat = "{0:N2} {1}",
                    Bindings =
                    {
                        new Binding("Buchung.Betrag"),
                        new Binding("Buchung.Zeichen")
                    }
                });

                var pfeil = new Path
                {
                    Theme = Ressource("PsKlapppfeil") as ControlTheme,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(10, 0, 0, 0)
                };
                raster.Children.Add(pfeil);
                Grid.SetColumn(pfeil, 2);
                pfeil.BindClass("offen", new Binding("Offen"), null);
                // When Aufklappbar is false only the arrow is hidden; the header button is still
                // bound to KlappCommand.
                pfeil.Bind(Visual.IsVisibleProperty, new Binding("Aufklappbar"));

                var details = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
                inhalt.Children.Add(details);
                // The details panel follows Offen, which also drives the arrow's "offen" class,
                // so both stay in step.
                details.Bind(Visual.IsVisibleProperty, new Binding("Offen"));

                var hinweis = new TextBlock
                {
                    Theme = Ressource("Klein") as ControlTheme,
                    Margin = new Thickness(0, 0, 0, 6)
                };
                hinweis.Bind(TextBlock.TextProperty, new Binding("Buchung.Lohnkurz"));
                details.Children.Add(hinweis);

                var abzuege = new ItemsControl();
                details.Children.Add(abzuege);
                abzuege.Bind(ItemsControl.ItemsSourceProperty, new Binding("Buchung.Aufschluesselung"));
                // Each deduction item is built by BaueAbzugszeile with the same service provider; the
                // items are expected to be Abzug instances.
                abzuege.ItemTemplate = new FuncDataTemplate<Abzug>((_, _) => (Control)BaueAbzugszeile(prov));

                // The border is the root of the tree, so the caller receives the whole row through
                // it.
                return rahmen;
            }

            /// <summary>
            /// Returns null when there is no running application or the key is not found; looking
            /// up with ActualThemeVariant picks the entry that matches the active theme variant.
            /// </summary>
            private static object? Ressource(string schluessel)
            {
                return Application.Current is { } anwendung
                    && anwendung.TryGetResource(schluessel, anwendung.ActualThemeVariant, out var wert)
                    ? wert
                    : null;
            }
        }
    }
}
