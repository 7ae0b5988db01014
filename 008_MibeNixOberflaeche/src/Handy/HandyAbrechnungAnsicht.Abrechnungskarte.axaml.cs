/*
 * Builds, in code rather than markup, the visual tree of one billing card for a job: a title with
 * the net amount, a description, a route line, a toggle that opens a detail table, and an action
 * row for deleting or billing. All shown values come from bindings against the data context
 * (Titel, DetailsOffen, AktionenSichtbar, Auftrag.* and the two commands), so the card keeps no
 * job data of its own. Brushes, control themes and texts are resolved through the given service
 * provider by the static resource and text extensions. Small helpers create themed text blocks,
 * bound runs and two-column rows. Deleting takes two steps: the Löschen toggle only reveals a
 * confirmation box, and that box's button runs the delete command.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyAbrechnungAnsicht : UserControl
{
    /// <summary>
    /// No data context is set anywhere in this method, so every binding below resolves against the
    /// context the returned Border inherits from where it is placed.
    /// </summary>
    private static Control BaueAbrechnungskarte(IServiceProvider dienste)
    {
        var titel = Textblock("PsBody", dienste);
        titel.FontWeight = FontWeight.SemiBold;
        titel.TextTrimming = TextTrimming.CharacterEllipsis;
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));

        var betrag = Textblock("PsBody", dienste);
        betrag.Margin = new Thickness(10, 0, 0, 0);
        betrag.FontWeight = FontWeight.SemiBold;
        // Ressource returns object?, so the `as` cast leaves Foreground null when the key does not
        // resolve to a brush.
        betrag.Foreground = Ressource("PsBrushFahrt", dienste) as IBrush;
        // Binds the same NettoText as the Netto row inside the details, so the net amount stays
        // visible while the details are collapsed.
        betrag.Bind(TextBlock.TextProperty, new Binding("Auftrag.NettoText"));

        var beschreibung = Textblock("PsBody", dienste);
        beschreibung.Margin = new Thickness(0, 6, 0, 0);
        beschreibung.TextWrapping = TextWrapping.Wrap;
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Auftrag.Beschreibung"));

        var strecke = Textblock("PsMessname", dienste);
        strecke.Margin = new Thickness(0, 2, 0, 0);
        strecke.TextWrapping = TextWrapping.Wrap;
        // The route is assembled from separate runs so each part binds on its own: start, arrow,
        // destination, dot, kilometres. Start and Ziel pass through Anzeige.Stadt as the value
        // converter.
        strecke.Inlines!.Add(Lauf("Auftrag.Start", Anzeige.Stadt));
        strecke.Inlines.Add(" ");
        strecke.Inlines.Add(new Run("→"));
        strecke.Inlines.Add(" ");
        strecke.Inlines.Add(Lauf("Auftrag.Ziel", Anzeige.Stadt));
        strecke.Inlines.Add(" ");
        strecke.Inlines.Add(new Run("·"));
        strecke.Inlines.Add(" ");
        // The format string goes through Lokal before use; with N0 a distance of 1234.5 is rounded
        // to whole numbers, e.g. "1,235 km", with the group separator taken from the current
        // culture.
        strecke.Inlines.Add(Lauf("Auftrag.Kilometer", format: Lokal("{0:N0} km", dienste)));

        var detailsKnopf = new ToggleButton
        {
            Theme = Ressource("PsAufklappknopf", dienste) as ControlTheme,
            Margin = new Thickness(0, 10, 0, 0),
            Padding = new Thickness(10, 8),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = Lokal("Details", dienste)
        };
        // TwoWay writes the toggle state back into DetailsOffen; the details panel reads the same
        // property, so button and panel stay in step through the data context rather than through
        // a direct link.
        detailsKnopf.Bind(ToggleButton.IsCheckedProperty, new Binding("DetailsOffen") { Mode = BindingMode.TwoWay });

        var details = new StackPanel { Margin = new Thickness(0, 10, 0, 0) };
        details.Bind(Visual.IsVisibleProperty, new Binding("DetailsOffen"));

        var bruttoWert = Textblock("PsBody", dienste);
        bruttoWert.FontWeight = FontWeight.SemiBold;
        // Unlike the other amounts, which bind ready-made *Text properties, this formats the raw
        // value here: 1234.5 becomes "1,234.50 €", separators depending on culture.
        bruttoWert.Bind(TextBlock.TextProperty, new Binding("Auftrag.Bruttoerloes") { StringFormat = "{0:N2} €" });
        details.Children.Add(Zeile(Beschriftung("Bruttoerlös", dienste), bruttoWert, new Thickness(0, 0, 0, 5)));

        // The rate in the label is fixed text; the row is shown only while Auftrag.HatSteuer is
        // true.
        var steuer = Zeile(Beschriftung("Steuer 19 %", dienste), Messwert("Auftrag.SteuerText", dienste, "PsBrushDanger"), new Thickness(0, 0, 0, 5));
        steuer.Bind(Visual.IsVisibleProperty, new Binding("Auftrag.HatSteuer"));
        details.Children.Add(steuer);

        // Here the label is bound too, so the deduction's name comes from the data and not from a
        // fixed text.
        details.Children.Add(Zeile(Messwert("Auftrag.AbzugBezeichnung", dienste), Messwert("Auftrag.AbzugText", dienste, "PsBrushDanger"), new Thickness(0, 0, 0, 5)));
        details.Children.Add(Zeile(Messwert("Auftrag.WeitererAbzugBezeichnung", dienste), Messwert("Auftrag.WeitererAbzugText", dienste, "PsBrushDanger"), new Thickness(0, 0, 0, 5)));
        details.Children.Add(Zeile(Beschriftung("Kraftstoff", dienste), Messwert("Auftrag.KraftstoffText", dienste, "PsBrushDanger"), new Thickness(0, 0, 0, 5)));
        details.Children.Add(Zeile(Beschriftung("Maut", dienste), Messwert("Auftrag.MautText", dienste, "PsBrushDanger"), new Thickness(0, 0, 0, 5)));

        // A one-pixel high Border serves as the divider line above the Netto row.
        details.Children.Add(new Border
        {
            Height = 1,
            Margin = new Thickness(0, 4, 0, 6),
            Background = Ressource("PsBrushBorder", dienste) as IBrush
        });

        var nettoBeschriftung = Textblock("PsBody", dienste);
        nettoBeschriftung.FontWeight = FontWeight.SemiBold;
        nettoBeschriftung.Text = Lokal("Netto", dienste);
        var nettoWert = Textblock("PsBody", dienste);
        nettoWert.FontWeight = FontWeight.SemiBold;
        nettoWert.Foreground = Ressource("PsBrushAccent", dienste) as IBrush;
        nettoWert.Bind(TextBlock.TextProperty, new Binding("Auftrag.NettoText"));
        details.Children.Add(Zeile(nettoBeschriftung, nettoWert, new Thickness(0, 0, 0, 5)));

        // Plate and model are joined by a space run; the ellipsis cuts the end when the row is too
        // narrow.
        var fahrzeug = Textblock("PsMessname", dienste);
        fahrzeug.TextTrimming = TextTrimming.CharacterEllipsis;
        fahrzeug.Inlines!.Add(Lauf("Auftrag.FahrzeugKennzeichen"));
        fahrzeug.Inlines.Add(new Run(" "));
        fahrzeug.Inlines.Add(Lauf("Auftrag.FahrzeugModell"));
        details.Children.Add(Zeile(Beschriftung("Fahrzeug", dienste), fahrzeug, new Thickness(0, 8, 0, 5)));

        details.Children.Add(Zeile(Beschriftung("Schaden", dienste), Messwert("Auftrag.SchadenText", dienste), new Thickness(0, 0, 0, 5)));

        var zeitraum = Textblock("PsMessname", dienste);
        zeitraum.Inlines!.Add(Lauf("Auftrag.Von"));
        // The spaces around " bis " are part of the text handed to Lokal, so the lookup key
        // includes them.
        zeitraum.Inlines.Add(new Run(Lokal(" bis ", dienste)));
        zeitraum.Inlines.Add(Lauf("Auftrag.Bis"));
        details.Children.Add(Zeile(Beschriftung("Zeitraum", dienste), zeitraum, new Thickness(0, 0, 0, 5)));

        var auftragsnummer = Textblock("PsMessname", dienste);
        // "#{0}" prefixes the number, e.g. 4711 is shown as "#4711".
        auftragsnummer.Bind(TextBlock.TextProperty, new Binding("Auftrag.Auftragsnummer") { StringFormat = "#{0}" });
        details.Children.Add(Zeile(Beschriftung("Auftragsnummer", dienste), auftragsnummer, new Thickness(0, 0, 0, 5)));

        // Two equal star columns put delete on the left and billing on the right; the whole row is
        // hidden unless AktionenSichtbar is true.
        var aktionen = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(0, 12, 0, 0)
        };
        aktionen.Bind(Visual.IsVisibleProperty, new Binding("AktionenSichtbar"));

        // This is a toggle with no command bound: checking it only opens the confirmation box
        // below.
        var loeschfrage = new ToggleButton
        {
            Name = "Loeschfrage",
            Theme = Ressource("PsAufklappknopf", dienste) as ControlTheme,
            Margin = new Thickness(0, 0, 5, 0),
            Padding = new Thickness(10),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Foreground = Ressource("PsBrushDanger", dienste) as IBrush,
            Content = Lokal("Löschen", dienste)
        };
        Grid.SetColumn(loeschfrage, 0);
        loeschfrage.Bind(Visual.IsVisibleProperty, new Binding("KannLoeschen"));
        aktionen.Children.Add(loeschfrage);

        var abrechnen = new Button
        {
            Theme = Ressource("PsPrimaryButton", dienste) as ControlTheme,
            Margin = new Thickness(5, 0, 0, 0),
            Padding = new Thickness(10),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Content = Lokal("Abrechnen", dienste)
        };
        Grid.SetColumn(abrechnen, 1);
        abrechnen.Bind(Visual.IsVisibleProperty, new Binding("KannAbrechnen"));
        abrechnen.Bind(Button.CommandProperty, new Binding("AbrechnenCommand"));
        aktionen.Children.Add(abrechnen);

        var loeschbestaetigung = new Border
        {
            Margin = new Thickness(0, 10, 0, 0),
            Padding = new Thickness(12, 10),
            CornerRadius = new CornerRadius(10),
            Background = Ressource("PsBrushDangerZart", dienste) as IBrush,
            BorderThickness = new Thickness(1),
            BorderBrush = Ressource("PsBrushDanger", dienste) as IBrush
        };
        // Bound by Source to the toggle itself, not to the data context, so whether the
        // confirmation is open lives in the control and is not stored in the item.
        loeschbestaetigung.Bind(Visual.IsVisibleProperty, new Binding(nameof(ToggleButton.IsChecked)) { Source = loeschfrage });

        var frage = Textblock("PsBody", dienste);
        frage.TextWrapping = TextWrapping.Wrap;
        frage.Text = Lokal("Diesen Auftrag wirklich löschen? Das lässt sich nicht rückgängig machen.", dienste);

        var jaLoeschen = new Button
        {
            Theme = Ressource("PsPrimaryButton", dienste) as ControlTheme,
            Margin = new Thickness(0, 10, 0, 0),
            Padding = new Thickness(10),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Background = Ressource("PsBrushDanger", dienste) as IBrush,
            Content = Lokal("Ja, löschen", dienste)
        };
        // The only control in this card that binds LoeschenCommand, so deletion runs only after
        // the confirmation box has been opened.
        jaLoeschen.Bind(Button.CommandProperty, new Binding("LoeschenCommand"));

        loeschbestaetigung.Child = new StackPanel { Children = { frage, jaLoeschen } };

        var inhalt = new StackPanel();
        // default Thickness means this top row gets no outer margin, unlike the detail rows.
        inhalt.Children.Add(Zeile(titel, betrag, default));
        inhalt.Children.Add(beschreibung);
        inhalt.Children.Add(strecke);
        inhalt.Children.Add(detailsKnopf);
        inhalt.Children.Add(details);
        inhalt.Children.Add(aktionen);
        inhalt.Children.Add(loeschbestaetigung);

        return new Border
        {
            Theme = Ressource("Handykarte", dienste) as ControlTheme,
            Child = inhalt
        };
    }

    /// <summary>
    /// Creates a new StaticResourceExtension on each call and resolves the key through the given
    /// provider; the result is untyped and each caller casts it.
    /// </summary>
    private static object? Ressource(string schluessel, IServiceProvider dienste) =>
        new StaticResourceExtension(schluessel).ProvideValue(dienste);

    /// <summary>
    /// When the text extension yields anything other than a string, such as a binding, the given
    /// text is used as it stands.
    /// </summary>
    private static string Lokal(string text, IServiceProvider dienste) =>
        new TextExtension(text).ProvideValue(dienste) as string ?? text;

    /// <summary>
    /// Theme stays null when the key does not resolve to a ControlTheme, and the block then keeps
    /// its default look.
    /// </summary>
    private static TextBlock Textblock(string thema, IServiceProvider dienste) =>
        new TextBlock { Theme = Ressource(thema, dienste) as ControlTheme };

    private static TextBlock Beschriftung(string text, IServiceProvider dienste)
    {
        var block = Textblock("PsMessname", dienste);
        block.Text = Lokal(text, dienste);
        return block;
    }

    /// <summary>
    /// pinsel is an optional brush key; without it the text keeps the foreground from the
    /// PsMessname theme.
    /// </summary>
    private static TextBlock Messwert(string pfad, IServiceProvider dienste, string? pinsel = null)
    {
        var block = Textblock("PsMessname", dienste);
        if (pinsel != null)
            block.Foreground = Ressource(pinsel, dienste) as IBrush;
        block.Bind(TextBlock.TextProperty, new Binding(pfad));
        return block;
    }

    /// <summary>
    /// With umwandler and format left null, the run shows the bound value's plain text; OneWay is
    /// set explicitly since the run only displays data.
    /// </summary>
    private static Run Lauf(string pfad, IValueConverter? umwandler = null, string? format = null)
    {
        var lauf = new Run();
        lauf.Bind(Run.TextProperty, new Binding(pfad)
        {
            Mode = BindingMode.OneWay,
            Converter = umwandler,
            StringFormat = format
        });
        return lauf;
    }

    /// <summary>
    /// The left control stays in column 0, the star column that takes the remaining width; the
    /// right control goes into the Auto column sized to its content, so values sit right-aligned
    /// next to their labels.
    /// </summary>
    private static Grid Zeile(Control links, Control rechts, Thickness rand)
    {
        var zeile = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = rand
        };
        // Only the right control needs a column set, since the left one keeps the default column
        // 0.
        Grid.SetColumn(rechts, 1);
        zeile.Children.Add(links);
        zeile.Children.Add(rechts);
        return zeile;
    }
}
