/*
 * Builds parts of the dispatch column in code: a pointer handler passes a pressed trailer row to
 * the view model, a factory creates the selection card for an empty run, and a data template
 * produces trailer rows. The card's texts bind to the item in its DataContext, but its command is
 * looked up on the enclosing UserControl's DataContext. The card therefore only works inside such
 * a control whose view model provides LeerfahrtWaehlenCommand. Fixed labels go through SetzeText,
 * which accepts either a binding or a plain value.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

/// <summary>
/// Die Dispositions-Spalte auf der Verwaltungs-Seite mit Wahlkarten und Trailer-Zeilen.
/// </summary>
public partial class DispoAnsicht : UserControl
{
    /// <summary>
    /// Oeffnet den Zeilen-Sortier-Verlauf fuer die Trailer-Zeile unter der Maus –
    /// entschieden wird in <see cref="DispoViewModel.TrailerzeileWarumGetippt"/>.
    /// </summary>
    private void SortierGetippt(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Nothing happens unless the pressed control's row has a Fracht and this view's
        // DataContext is a DispoViewModel, so rows without freight ignore the press.
        if (sender is Control taste && taste.DataContext is Trailerzeile { Fracht: not null } zeile
            && DataContext is DispoViewModel dv)
            dv.TrailerzeileWarumGetippt(zeile);
    }

    /// <summary>
    /// Wahlkarte fuer eine Leerfahrt: Frachtbild, Zielstadt und Angaben.
    /// Gesperrte Karten zeigen ihren Grund auch im deaktivierten Zustand als Tooltip.
    /// </summary>
    private Button BaueLeerfahrtKarte()
    {
        var karte = new Button { Theme = this.FindResource("Wahlkarte") as ControlTheme };
        // The "gesperrt" class is on exactly when Moeglich is false, so blocked styling follows
        // the bound item.
        karte.BindClass("gesperrt", new Binding("!Moeglich"), null);
        karte.Bind(ToolTip.TipProperty, new Binding("Sperrgrund"));
        // Disabled controls normally hide their tooltip, so this keeps Sperrgrund readable if the
        // card is disabled.
        ToolTip.SetShowOnDisabled(karte, true);
        // The card's own DataContext is the item, so the command has to come from the nearest
        // ancestor UserControl's DataContext.
        karte.Bind(Button.CommandProperty, new Binding("DataContext.LeerfahrtWaehlenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A path-less Binding passes the card's whole item as the command parameter.
        karte.Bind(Button.CommandParameterProperty, new Binding());

        var reihe = new StackPanel { Orientation = Orientation.Horizontal };
        karte.Content = reihe;

        reihe.Children.Add(new FrachtBild
        {
            Width = 40,
            Height = 30,
            VerticalAlignment = VerticalAlignment.Center,
            Fracht = "Leerfahrt"
        });

        var angaben = new StackPanel
        {
            Margin = new Thickness(10, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        reihe.Children.Add(angaben);

        var titel = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("PsBrushAccentBright") as IBrush
        };
        SetzeText(titel, TextBlock.TextProperty, "Leerfahrt");
        angaben.Children.Add(titel);

        var ziel = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            FontSize = 12
        };
        var nach = new Run();
        SetzeText(nach, Run.TextProperty, "nach");
        ziel.Inlines!.Add(nach);
        ziel.Inlines.Add(" ");
        var stadt = new Run
        {
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("PsBrushTextPrimary") as IBrush
        };
        // Anzeige.Stadt turns the Ziel value into the displayed city text.
        stadt.Bind(Run.TextProperty, new Binding("Ziel") { Mode = BindingMode.OneWay, Converter = Anzeige.Stadt });
        ziel.Inlines.Add(stadt);
        ziel.Inlines.Add(" ");
        var entfernung = new Run();
        entfernung.Bind(Run.TextProperty, new Binding("Entfernung") { Mode = BindingMode.OneWay });
        ziel.Inlines.Add(entfernung);
        angaben.Children.Add(ziel);

        var ankunft = new TextBlock
        {
            Theme = this.FindResource("Messname") as ControlTheme,
            FontSize = 12
        };
        ankunft.Bind(TextBlock.TextProperty, new Binding("Ankunft"));
        angaben.Children.Add(ankunft);

        return karte;
    }

    /// <summary>
    /// Vorlage fuer die Trailer-Zeilen.
    /// </summary>
    private IDataTemplate BaueTrailerzeilenVorlage()
    {
        // Both template arguments are ignored, so every row gets the same control tree and takes
        // its content from bindings to its DataContext.
        return new FuncDataTemplate<Trailerzeile>((_, _) => BaueTrailerzeile());
    }

    private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        // The extension is evaluated without a service provider, and its result decides the path:
        // a binding is attached so the text can update later, while any other value is set once.
        var wert = new TextExtension(schluessel).ProvideValue(null!);
        if (wert is BindingBase bindung)
            ziel.Bind(eigenschaft, bindung);
        else
            ziel.SetValue(eigenschaft, wert);
    }
}
