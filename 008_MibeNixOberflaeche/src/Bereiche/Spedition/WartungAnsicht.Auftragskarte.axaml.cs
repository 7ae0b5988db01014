/*
 * Builds, in code, the card for one order entry: a three-column grid with a part image on the
 * left, text details in the middle, and the amount and a cancel button on the right. Nearly every
 * element binds to the entry's own data context. The exceptions are the company badge's
 * visibility, which reads the enclosing WartungAnsicht's DataContext, and the cancel command,
 * which comes from the nearest ItemsControl's DataContext. Theme resources are resolved once
 * through SetzeRessource, and localized texts go through SetzeWert, which either binds or sets the
 * value depending on what the text extension returns.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Oberflaeche.Bausteine;
namespace MibeNix.Oberflaeche.Bereiche.Spedition;
public partial class WartungAnsicht : UserControl
{
    /// <summary>
    /// Returns a fresh control tree on every call and gives it no DataContext of its own, so all
    /// relative bindings resolve against the context the card inherits where it is placed. dienste
    /// is only used to let TextExtension resolve the localized words.
    /// </summary>
    private Control BaueAuftragsEintrag(IServiceProvider dienste)
    {
        var karte = new Border
        {
            Margin = new Thickness(0, 0, 0, 8),
            Padding = new Thickness(12, 10, 12, 10),
            CornerRadius = new CornerRadius(14),
        };
        SetzeRessource(karte, Border.BackgroundProperty, "PsBrushInputBg");

        // The image and right columns size to their content, while the middle column takes
        // whatever width is left.
        var raster = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        karte.Child = raster;

        var teilebild = new Image
        {
            Width = 44,
            Height = 44,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Top,
        };
        // The converter is taken from the view's resources. If the key is missing or the resource
        // is not an IValueConverter, the as-cast yields null and Teil is bound without conversion.
        teilebild.Bind(
            Image.SourceProperty,
            new Binding("Teil") { Converter = this.FindResource("WaTeilebild") as IValueConverter }
        );
        raster.Children.Add(teilebild);

        var mitte = new StackPanel { Margin = new Thickness(12, 0, 10, 0) };
        Grid.SetColumn(mitte, 1);
        raster.Children.Add(mitte);

        var firmenschild = new Border
        {
            Margin = new Thickness(0, 0, 0, 4),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        SetzeRessource(firmenschild, StyledElement.ThemeProperty, "PsFirmenschild");
        // Adds the "bus" style class while IstBus is true, so the badge theme can style bus
        // entries differently. The text below gets the same class so both parts stay in step.
        firmenschild.BindClass("bus", new Binding("IstBus"), null);
        // Visibility follows a setting on the whole view, not on the entry, so one switch shows or
        // hides the badge on every card.
        firmenschild.Bind(
            Visual.IsVisibleProperty,
            new Binding("DataContext.FirmenAnzeigen")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(WartungAnsicht),
                },
            }
        );
        var firmenText = new TextBlock();
        SetzeRessource(firmenText, StyledElement.ThemeProperty, "PsFirmenschildText");
        firmenText.BindClass("bus", new Binding("IstBus"), null);
        firmenText.Bind(TextBlock.TextProperty, new Binding("Firma"));
        firmenschild.Child = firmenText;
        mitte.Children.Add(firmenschild);

        var route = new TextBlock { FontSize = 13.5, FontWeight = FontWeight.SemiBold };
        SetzeRessource(route, StyledElement.ThemeProperty, "PsBody");
        var bezeichnung = new Run();
        bezeichnung.Bind(Run.TextProperty, new Binding("Bezeichnung") { Mode = BindingMode.OneWay });
        route.Inlines!.Add(bezeichnung);
        route.Inlines.Add(" ");
        var nach = new Run();
        // With the runs around it, the line reads as "Bezeichnung nach Stadt", where only "nach"
        // is a localized text rather than a binding.
        SetzeWert(nach, Run.TextProperty, new TextExtension("nach").ProvideValue(dienste));
        route.Inlines.Add(nach);
        route.Inlines.Add(" ");
        var ziel = new Run();
        // Ziel is not shown raw but passed through the Anzeige.Stadt converter.
        ziel.Bind(
            Run.TextProperty,
            new Binding("Ziel") { Mode = BindingMode.OneWay, Converter = Anzeige.Stadt }
        );
        route.Inlines.Add(ziel);
        mitte.Children.Add(route);

        var angaben = new TextBlock { Margin = new Thickness(0, 2, 0, 0), TextWrapping = TextWrapping.Wrap };
        SetzeRessource(angaben, StyledElement.ThemeProperty, "PsMessname");
        var status = new Run();
        status.Bind(Run.TextProperty, new Binding("Status") { Mode = BindingMode.OneWay });
        angaben.Inlines!.Add(status);
        angaben.Inlines.Add(" ");
        // A middle dot separates the two values, giving "Status · Zeitpunkt".
        angaben.Inlines.Add(new Run { Text = "\u00B7" });
        angaben.Inlines.Add(" ");
        var zeitpunkt = new Run();
        zeitpunkt.Bind(Run.TextProperty, new Binding("Zeitpunkt") { Mode = BindingMode.OneWay });
        angaben.Inlines.Add(zeitpunkt);
        mitte.Children.Add(angaben);

        var hinweis = new TextBlock
        {
            FontSize = 12.5,
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap,
        };
        SetzeRessource(hinweis, StyledElement.ThemeProperty, "PsBody");
        SetzeRessource(hinweis, TextBlock.ForegroundProperty, "PsBrushAccent");
        hinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("HatHinweis"));
        mitte.Children.Add(hinweis);

        var detail = new TextBlock { Margin = new Thickness(0, 2, 0, 0), TextWrapping = TextWrapping.Wrap };
        SetzeRessource(detail, StyledElement.ThemeProperty, "PsMessname");
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        // Bound to HatHinweis just like the hint above, so the hint and its detail always appear
        // or disappear together.
        detail.Bind(Visual.IsVisibleProperty, new Binding("HatHinweis"));
        mitte.Children.Add(detail);

        var fortschrittsBereich = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        // The whole progress area, bar and text, is shown only while LaeuftGerade is true.
        fortschrittsBereich.Bind(Visual.IsVisibleProperty, new Binding("LaeuftGerade"));
        // With Minimum 0 and Maximum 100, Fortschritt is read as a percentage; a value of 25 fills
        // a quarter of the bar.
        var fortschritt = new ProgressBar
        {
            Height = 6,
            CornerRadius = new CornerRadius(2),
            MinHeight = 6,
            Minimum = 0,
            Maximum = 100,
            BorderThickness = new Thickness(0),
        };
        SetzeRessource(fortschritt, ProgressBar.BackgroundProperty, "PsBrushBorder");
        SetzeRessource(fortschritt, ProgressBar.ForegroundProperty, "PsBrushAccent");
        fortschritt.Bind(ProgressBar.ValueProperty, new Binding("Fortschritt") { Mode = BindingMode.OneWay });
        fortschrittsBereich.Children.Add(fortschritt);
        var fortschrittText = new TextBlock { Margin = new Thickness(0, 4, 0, 0) };
        SetzeRessource(fortschrittText, StyledElement.ThemeProperty, "PsMessname");
        fortschrittText.Bind(TextBlock.TextProperty, new Binding("FortschrittText"));
        fortschrittsBereich.Children.Add(fortschrittText);
        mitte.Children.Add(fortschrittsBereich);

        var rechts = new StackPanel { HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(rechts, 2);
        raster.Children.Add(rechts);

        var betrag = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            FontSize = 13,
            FontWeight = FontWeight.SemiBold,
        };
        betrag.Bind(TextBlock.TextProperty, new Binding("Betrag"));
        SetzeRessource(betrag, StyledElement.ThemeProperty, "PsBody");
        rechts.Children.Add(betrag);

        var abbrechen = new Button
        {
            Margin = new Thickness(0, 8, 0, 0),
            Padding = new Thickness(12, 4, 12, 4),
        };
        SetzeRessource(abbrechen, StyledElement.ThemeProperty, "PsQuietButton");
        SetzeWert(abbrechen, ContentControl.ContentProperty, new TextExtension("Abbrechen").ProvideValue(dienste));
        abbrechen.Bind(Visual.IsVisibleProperty, new Binding("KannAbbrechen"));
        // The command lives on the list's view model, found through the nearest ItemsControl, not
        // on the entry itself.
        abbrechen.Bind(
            Button.CommandProperty,
            new Binding("DataContext.AbbrechenCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl),
                },
            }
        );
        // An empty Binding passes the card's own data context, the entry, as the parameter, which
        // tells the shared command which order to cancel.
        abbrechen.Bind(Button.CommandParameterProperty, new Binding());
        rechts.Children.Add(abbrechen);

        return karte;
    }

    /// <summary>
    /// Looks the resource up once, at the time of the call, and stores the result as a local value.
    /// Later changes to that resource therefore do not reach the control.
    /// </summary>
    private void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        ziel.SetValue(eigenschaft, this.FindResource(schluessel));
    }

    /// <summary>
    /// A markup extension may return either a binding or a plain value. A BindingBase is attached
    /// as a binding so it can keep updating, and anything else is set directly.
    /// </summary>
    private static void SetzeWert(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
    {
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
