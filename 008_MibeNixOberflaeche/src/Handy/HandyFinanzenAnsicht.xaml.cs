/*
 * Builds in code the card for one tariff entry: a bordered stack with a header row of name and
 * price, an accent label for recommended tariffs, a list of service lines, a note, a switch button
 * and a label for the current tariff. Every shown value comes from a binding against the card's
 * inherited DataContext, so nothing appears until an item is assigned, and the eintrag and bereich
 * parameters are not read. Fixed texts come from TextExtension and pass through SetzeWert, which
 * either binds or sets them depending on what the extension returns.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Finanzen;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyFinanzenAnsicht : UserControl
    {
        private Control ErstelleTarifKarte(object? eintrag, INameScope? bereich)
        {
            var karte = new Border
            {
                Margin = new Thickness(0, 0, 0, 8),
                Padding = new Thickness(12, 10, 12, 10),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1),
                BorderBrush = Ressource<IBrush>("PsBrushBorder")
            };

            var inhalt = new StackPanel();
            karte.Child = inhalt;

            // The star column takes the remaining width so a long name wraps, while the Auto
            // column keeps the price at its natural width.
            var kopf = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            inhalt.Children.Add(kopf);

            var titel = new TextBlock
            {
                Theme = Ressource<ControlTheme>("PsBody"),
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            titel.Bind(TextBlock.TextProperty, new Binding("Name"));
            kopf.Children.Add(titel);

            var preis = new TextBlock
            {
                Theme = Ressource<ControlTheme>("PsBody"),
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // Without this the price would sit in column 0 on top of the title.
            Grid.SetColumn(preis, 1);
            preis.Bind(TextBlock.TextProperty, new Binding("Preis"));
            kopf.Children.Add(preis);

            var empfohlen = new TextBlock
            {
                Theme = Ressource<ControlTheme>("Klein"),
                Foreground = Ressource<IBrush>("PsBrushAccent")
            };
            // ProvideValue gets no service provider, and its result may be a binding or a plain
            // value, so SetzeWert decides how to apply it.
            SetzeWert(empfohlen, TextBlock.TextProperty, new TextExtension("Empfohlen").ProvideValue(null!));
            // The label is only visible while the item's IstEmpfohlen is true.
            empfohlen.Bind(Visual.IsVisibleProperty, new Binding("IstEmpfohlen"));
            inhalt.Children.Add(empfohlen);

            var leistungen = new ItemsControl
            {
                Margin = new Thickness(0, 6, 0, 0)
            };
            leistungen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Leistungen"));
            // Each entry of Leistungen is built as a string.
            leistungen.ItemTemplate = new FuncDataTemplate<string>((_, _) =>
            {
                var zeile = new TextBlock
                {
                    Theme = Ressource<ControlTheme>("Klein"),
                    TextWrapping = TextWrapping.Wrap
                };
                // A path-less Binding binds to the item itself, so each line shows its own string.
                zeile.Bind(TextBlock.TextProperty, new Binding());
                return zeile;
            });
            inhalt.Children.Add(leistungen);

            var hinweis = new TextBlock
            {
                Theme = Ressource<ControlTheme>("Klein"),
                Margin = new Thickness(0, 6, 0, 8),
                TextWrapping = TextWrapping.Wrap
            };
            hinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
            inhalt.Children.Add(hinweis);

            var wechseln = new Button
            {
                Theme = Ressource<ControlTheme>("PsQuietButton"),
                Padding = new Thickness(14, 6, 14, 6),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            SetzeWert(wechseln, ContentControl.ContentProperty, new TextExtension("Wechseln").ProvideValue(null!));
            wechseln.Bind(Visual.IsVisibleProperty, new Binding("KannWechseln"));
            // The command lives on an outer view model rather than on the tariff item;
            // AncestorLevel 2 skips the nearest ItemsControl above the card and uses the
            // DataContext of the next one, so changing how lists are nested changes which command
            // is found.
            wechseln.Bind(Button.CommandProperty, new Binding("DataContext.TarifWechselnCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl),
                    AncestorLevel = 2
                }
            });
            // Passes the whole tariff item as the parameter, so the command knows which tariff to
            // switch to.
            wechseln.Bind(Button.CommandParameterProperty, new Binding());
            inhalt.Children.Add(wechseln);

            var aktuell = new TextBlock
            {
                Theme = Ressource<ControlTheme>("Klein")
            };
            SetzeWert(aktuell, TextBlock.TextProperty, new TextExtension("Aktueller Tarif").ProvideValue(null!));
            aktuell.Bind(Visual.IsVisibleProperty, new Binding("IstAktuell"));
            inhalt.Children.Add(aktuell);

            return karte;
        }

        /// <summary>
        /// A BindingBase is attached with Bind so the property follows its source; any other value,
        /// null included, is stored directly with SetValue.
        /// </summary>
        private static void SetzeWert(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            if (wert is BindingBase bindung)
                ziel.Bind(eigenschaft, bindung);
            else
                ziel.SetValue(eigenschaft, wert);
        }
    }
}
