using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Finanzen;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Die Zeilen, die die Karten der Finanzansicht bauen, und die Vorlage der Tagesliste.</summary>
public partial class HandyFinanzenAnsicht
{
    protected override void OnInitialized()
    {
        base.OnInitialized();
        Tagesliste.ItemTemplate = new FuncDataTemplate<Buchungstag>((_, _) => FinanzKarte.Erstellen(this));
    }

    private static partial class FinanzKarte
    {
        /// <summary>Eine Buchung: Zweck und Gegenseite links, Betrag und Zeit rechts.</summary>
        private static Control ErstelleBuchungszeile(Control quelle)
        {
            var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 4, 0, 4) };
            var links = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
            var zweck = new TextBlock { Theme = quelle.FindResource("PsBody") as ControlTheme, TextWrapping = TextWrapping.Wrap };
            zweck.Bind(TextBlock.TextProperty, new Binding("Buchung.Reference"));
            var gegenseite = new TextBlock { Theme = quelle.FindResource("Klein") as ControlTheme };
            gegenseite.Bind(TextBlock.TextProperty, new Binding("Buchung.FromLabel"));
            links.Children.Add(zweck);
            links.Children.Add(gegenseite);
            zeile.Children.Add(links);

            var rechts = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetColumn(rechts, 1);
            var betrag = new TextBlock { Theme = quelle.FindResource("PsBody") as ControlTheme, HorizontalAlignment = HorizontalAlignment.Right };
            betrag.Bind(TextBlock.TextProperty, new MultiBinding
            {
                StringFormat = "{0:N2} {1}",
                Bindings = { new Binding("Buchung.Betrag"), new Binding("Buchung.Zeichen") }
            });
            var zeit = new TextBlock { Theme = quelle.FindResource("Klein") as ControlTheme, HorizontalAlignment = HorizontalAlignment.Right };
            zeit.Bind(TextBlock.TextProperty, new Binding("Buchung.CreatedAt") { StringFormat = "{0:dd.MM.yyyy HH:mm}" });
            rechts.Children.Add(betrag);
            rechts.Children.Add(zeit);
            zeile.Children.Add(rechts);
            return zeile;
        }
    }

    private partial class XamlClosure_71
    {
        /// <summary>Ein Abzugsposten: was und wo links, Betrag rechts.</summary>
        public static object Build_11(IServiceProvider dienste)
        {
            var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 2, 0, 2) };
            var links = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
            var was = new TextBlock { Theme = Ressource("PsBody", dienste) as ControlTheme, TextWrapping = TextWrapping.Wrap };
            was.Bind(TextBlock.TextProperty, new Binding("Was"));
            var wann = new TextBlock { Theme = Ressource("Klein", dienste) as ControlTheme };
            wann.Bind(TextBlock.TextProperty, new Binding("Am") { StringFormat = "{0:dd.MM.yyyy}" });
            links.Children.Add(was);
            links.Children.Add(wann);
            zeile.Children.Add(links);
            var betrag = new TextBlock
            {
                Theme = Ressource("PsBody", dienste) as ControlTheme,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Ressource("PsBrushDanger", dienste) as IBrush
            };
            Grid.SetColumn(betrag, 1);
            betrag.Bind(TextBlock.TextProperty, new Binding("Betragtext"));
            zeile.Children.Add(betrag);
            return zeile;
        }
    }

    /// <summary>Ein Tarif im Vertrag: Name und Beitragsrechnung, der aktuelle hervorgehoben.</summary>
    private Control BaueTarifzeile(IServiceProvider dienste)
    {
        var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 2, 0, 2) };
        var name = new TextBlock { Theme = this.FindResource("PsBody") as ControlTheme, TextWrapping = TextWrapping.Wrap };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        name.Bind(TextBlock.FontWeightProperty, new Binding("Aktuell") { Converter = new FuncValueConverter<bool, FontWeight>(aktuell => aktuell ? FontWeight.SemiBold : FontWeight.Normal) });
        zeile.Children.Add(name);
        var beitrag = new TextBlock { Theme = this.FindResource("Klein") as ControlTheme, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(beitrag, 1);
        beitrag.Bind(TextBlock.TextProperty, new Binding("Beitragsrechnung"));
        zeile.Children.Add(beitrag);
        return zeile;
    }
}
