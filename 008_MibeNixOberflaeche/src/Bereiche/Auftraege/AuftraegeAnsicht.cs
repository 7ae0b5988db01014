/*
 * Builds, in code rather than markup, one clickable card for an order item: a Button holding a
 * rounded Border with a header row, a route line, a progress bar and a footer row, all bound to
 * the item's properties. BaueAuftragskachel is the builder, and the small helpers beneath it look
 * up static resources, make one-way text runs and bind the status style classes. The `dienste`
 * provider must come from a markup context, because every resource lookup and the "nach" text are
 * resolved through it.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

public partial class AuftraegeAnsicht : UserControl
{
    private static object BaueAuftragskachel(IServiceProvider dienste)
    {
        var knopf = new Button
        {
            Theme = (ControlTheme?)Ressource(dienste, "PsHuelle"),
            Width = 540.0,
            Margin = new Thickness(0.0, 0.0, 14.0, 14.0)
        };
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.OeffneCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var rahmen = new Border();
        knopf.Content = rahmen;
        // The "unterwegs" class is added here unconditionally, while the status classes on the
        // badge are switched by bindings further down.
        rahmen.Classes.Add("unterwegs");
        rahmen.CornerRadius = new CornerRadius(20.0, 20.0, 20.0, 20.0);
        rahmen.Padding = new Thickness(20.0, 16.0, 20.0, 16.0);
        rahmen.Background = (IBrush?)Ressource(dienste, "PsBrushBrandPanel");
        rahmen.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);

        var stapel = new StackPanel();
        rahmen.Child = stapel;

        var kopf = new Grid();
        stapel.Children.Add(kopf);

        var kennung = new TextBlock
        {
            Theme = (ControlTheme?)Ressource(dienste, "PsMessname"),
            FontSize = 12.0,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0.0, 0.0, 100.0, 0.0)
        };
        kopf.Children.Add(kennung);
        kennung.Inlines!.Add(Lauf(new Binding("Nummer")));
        kennung.Inlines.Add(" ");
        kennung.Inlines.Add(new Run { Text = "·" });
        kennung.Inlines.Add(" ");
        kennung.Inlines.Add(Lauf(new Binding("Zeile.SourceCompany")));
        kennung.Inlines.Add(" ");
        kennung.Inlines.Add(Lauf(new Binding("Zeile.TruckName")));

        var marke = new Border
        {
            Theme = (ControlTheme?)Ressource(dienste, "Zustandsmarke"),
            HorizontalAlignment = HorizontalAlignment.Right
        };
        kopf.Children.Add(marke);
        // The badge and its text both get the status classes, so styles can target either element.
        BindeZustandsklassen(marke);

        var zustandstext = new TextBlock
        {
            Theme = (ControlTheme?)Ressource(dienste, "Zustandstext")
        };
        marke.Child = zustandstext;
        BindeZustandsklassen(zustandstext);
        zustandstext.Bind(TextBlock.TextProperty, new Binding("Zeile.Zustand") { Converter = Anzeige.Wort });

        var strecke = new TextBlock
        {
            Margin = new Thickness(0.0, 8.0, 0.0, 0.0),
            FontFamily = (FontFamily)Ressource(dienste, "PsFontDisplay")!,
            FontSize = 20.0,
            FontWeight = FontWeight.SemiBold,
            Foreground = (IBrush?)Ressource(dienste, "PsBrushTextPrimary"),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        stapel.Children.Add(strecke);
        strecke.Inlines!.Add(Lauf(new Binding("Zeile.SourceCity") { Converter = Anzeige.Stadt }));
        strecke.Inlines.Add(" ");
        var nach = new Run();
        // The provided value may be a binding or a plain value. A binding is attached so the text
        // follows its source; any other value is converted to a string once.
        var nachText = new TextExtension("nach").ProvideValue(dienste);
        if (nachText is BindingBase nachBindung)
            nach.Bind(Run.TextProperty, nachBindung);
        else
            nach.Text = Convert.ToString(nachText);
        nach.Foreground = (IBrush?)Ressource(dienste, "PsBrushTextQuiet");
        nach.FontSize = 15.0;
        strecke.Inlines.Add(nach);
        strecke.Inlines.Add(" ");
        strecke.Inlines.Add(Lauf(new Binding("Zeile.DestinationCity") { Converter = Anzeige.Stadt }));

        var balken = new ProgressBar
        {
            Theme = (ControlTheme?)Ressource(dienste, "PsWertBalken"),
            Margin = new Thickness(0.0, 12.0, 0.0, 0.0),
            Height = 6.0,
            Maximum = 1.0
        };
        stapel.Children.Add(balken);
        balken.Bind(ProgressBar.ValueProperty, new Binding("Live.Fortschritt") { FallbackValue = "0" });

        var fuss = new Grid
        {
            Margin = new Thickness(0.0, 8.0, 0.0, 0.0)
        };
        stapel.Children.Add(fuss);

        var besatzung = new TextBlock
        {
            Theme = (ControlTheme?)Ressource(dienste, "PsMessname"),
            FontSize = 12.0,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0.0, 0.0, 160.0, 0.0)
        };
        fuss.Children.Add(besatzung);
        besatzung.Inlines!.Add(Lauf(new Binding("Fahrer")));
        besatzung.Inlines.Add(" ");
        besatzung.Inlines.Add(new Run { Text = "·" });
        besatzung.Inlines.Add(" ");
        besatzung.Inlines.Add(Lauf(new Binding("Zeile.CargoName")));

        var zeiten = new TextBlock
        {
            Theme = (ControlTheme?)Ressource(dienste, "PsMessname"),
            FontSize = 12.0,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        fuss.Children.Add(zeiten);
        // An empty fallback hides this part when the `Live` path cannot be resolved.
        zeiten.Inlines!.Add(Lauf(new Binding("Live.Reststrecke") { FallbackValue = "" }));
        zeiten.Inlines.Add(" ");
        zeiten.Inlines.Add(Lauf(new Binding("Live.EtaText") { FallbackValue = "" }));

        return knopf;
    }

    /// <summary>
    /// Looks up a resource through the same provider as markup would. The result is cast by each
    /// caller, so a missing key gives null for the nullable casts.
    /// </summary>
    private static object? Ressource(IServiceProvider dienste, string schluessel)
        => new StaticResourceExtension(schluessel).ProvideValue(dienste);

    private static Run Lauf(Binding bindung)
    {
        var lauf = new Run();
        // This changes the binding object that was passed in, so every text run only reads from
        // its source.
        bindung.Mode = BindingMode.OneWay;
        lauf.Bind(Run.TextProperty, bindung);
        return lauf;
    }

    private static void BindeZustandsklassen(StyledElement element)
    {
        // Each class is switched on or off by its own binding. That binding runs `Zeile.Zustand`
        // through the converter, with the given state name as the parameter.
        element.BindClass("faehrt", ZustandIst("Fährt"), null);
        element.BindClass("abgerechnet", ZustandIst("Abgerechnet"), null);
        element.BindClass("abgebrochen", ZustandIst("Abgebrochen"), null);
        element.BindClass("pausiert", ZustandIst("Pausiert"), null);
    }

    private static Binding ZustandIst(string zustand)
        => new Binding("Zeile.Zustand") { Converter = Gleich.Wert, ConverterParameter = zustand };
}
