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
        /// <summary>Eine Buchung: die Zeile der übersetzten Form, bei Lohn aufklappbar mit den Abzügen.</summary>
        private static Control ErstelleBuchungszeile(Control quelle) => (Control)Vorlagen.BaueBuchungszeile(null!);
    }

    private partial class Vorlagen
    {
        /// <summary>Ein Abzug der Lohnabrechnung: Name und wofür links, Betrag rechts.</summary>
        public static object BaueAbzugszeile(IServiceProvider dienste)
        {
            var zeile = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 2, 0, 2) };
            var links = new StackPanel { Margin = new Thickness(0, 0, 10, 0) };
            var name = new TextBlock { Theme = Ressource("PsBody") as ControlTheme, TextWrapping = TextWrapping.Wrap };
            name.Bind(TextBlock.TextProperty, new Binding("Name"));
            var wofuer = new TextBlock { Theme = Ressource("PsMessname") as ControlTheme, TextWrapping = TextWrapping.Wrap };
            wofuer.Bind(TextBlock.TextProperty, new Binding("Wofuer"));
            links.Children.Add(name);
            links.Children.Add(wofuer);
            zeile.Children.Add(links);
            var betrag = new TextBlock { Theme = Ressource("PsBody") as ControlTheme, VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(betrag, 1);
            betrag.Bind(TextBlock.TextProperty, new Binding("Betrag") { StringFormat = "{0:N2} €" });
            zeile.Children.Add(betrag);
            return zeile;
        }

        /// <summary>Ein Abzugsposten: was und wo links, Betrag rechts.</summary>
        public static object BaueAbzugspostenzeile(IServiceProvider dienste)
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
