/*
 * Builds a branch card entirely in code, with its DataContext set to one branch entry. Text and
 * figure bindings read from that entry. Buttons take their commands and permissions from the
 * enclosing control's DataContext through PanelBindung, and pass the entry itself as the command
 * parameter. SetzeRessource resolves brushes, fonts and themes from the application resources
 * once, at the moment each element is created.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>Die Karte einer Niederlassung auf der Firmenseite: Stadt, Spiel, Firma und die Stellplätze.</summary>
public partial class SpeditionenTeil : UserControl
{
    /// <summary>Baut die Karte einer Niederlassung; der DataContext ist der jeweilige Eintrag.</summary>
    private static Control BaueNiederlassungskarte()
    {
        // The right and bottom margins space cards apart when several sit next to each other in a
        // wrapping list.
        var karte = new Border
        {
            Margin = new Thickness(0, 0, 12, 12),
            Padding = new Thickness(14),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1)
        };
        // Each resource is looked up only during this call and stored as a plain value, not as a
        // dynamic reference.
        SetzeRessource(karte, Border.BorderBrushProperty, "PsBrushBorder");
        SetzeRessource(karte, Border.BackgroundProperty, "PsBrushSurfaceDicht");

        var inhalt = new StackPanel();
        karte.Child = inhalt;

        // Kopfzeile: Aktionen rechts, Titel und Besitzer links
        var kopf = new DockPanel();
        inhalt.Children.Add(kopf);

        var aktionen = new WrapPanel { VerticalAlignment = VerticalAlignment.Top };
        // The action panel is added to the dock before the title area, so the title takes the
        // remaining left-hand space.
        DockPanel.SetDock(aktionen, Dock.Right);
        kopf.Children.Add(aktionen);

        var firmaAendern = new Button { Content = "Firma ändern" };
        SetzeRessource(firmaAendern, StyledElement.ThemeProperty, "Kleinknopf");
        firmaAendern.Bind(Button.CommandProperty, PanelBindung("FrageFirmaCommand"));
        // A binding with no path yields the DataContext itself, so the command receives the whole
        // branch entry.
        firmaAendern.Bind(Button.CommandParameterProperty, new Binding());
        // The button stays visible but disabled when the permission is false.
        firmaAendern.Bind(InputElement.IsEnabledProperty, PanelBindung("DarfFirmaAendern"));
        ToolTip.SetTip(firmaAendern, "Erst ab Moderator");
        // Without this, Avalonia shows no tooltip on a disabled control, and the reason for the
        // lock would stay hidden.
        ToolTip.SetShowOnDisabled(firmaAendern, true);
        aktionen.Children.Add(firmaAendern);

        var ausbautenKorrigieren = new Button { Content = "Ausbauten korrigieren" };
        SetzeRessource(ausbautenKorrigieren, StyledElement.ThemeProperty, "Kleinknopf");
        ausbautenKorrigieren.Bind(Button.CommandProperty, PanelBindung("FrageAusbautenCommand"));
        ausbautenKorrigieren.Bind(Button.CommandParameterProperty, new Binding());
        // Unlike the company button, this one is hidden entirely rather than disabled when the
        // permission is missing.
        ausbautenKorrigieren.Bind(Visual.IsVisibleProperty, PanelBindung("DarfAusbautenKorrigieren"));
        aktionen.Children.Add(ausbautenKorrigieren);

        var titelBereich = new StackPanel();
        kopf.Children.Add(titelBereich);

        var titel = new TextBlock
        {
            FontSize = 17,
            FontWeight = FontWeight.SemiBold
        };
        SetzeRessource(titel, TextBlock.FontFamilyProperty, "PsFont");
        SetzeRessource(titel, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
        titel.Bind(TextBlock.TextProperty, new Binding("Stadt"));
        titelBereich.Children.Add(titel);

        var unterzeile = new TextBlock();
        SetzeRessource(unterzeile, StyledElement.ThemeProperty, "Leise");
        var typ = new Run();
        typ.Bind(Run.TextProperty, new Binding("Spiel"));
        // Three runs form one line reading "game · bei company", with only the company name in
        // bold.
        unterzeile.Inlines!.Add(typ);
        unterzeile.Inlines.Add(new Run { Text = " · bei " });
        var besitzer = new Run { FontWeight = FontWeight.SemiBold };
        SetzeRessource(besitzer, TextElement.ForegroundProperty, "PsBrushTextPrimary");
        besitzer.Bind(Run.TextProperty, new Binding("Firma"));
        unterzeile.Inlines.Add(besitzer);
        titelBereich.Children.Add(unterzeile);

        // Kennzahlen der Ausbauten
        var kennzahlen = new UniformGrid
        {
            Columns = 5,
            Margin = new Thickness(0, 10, 0, 0)
        };
        // Each call binds one tile to a property of the entry by name. The first four tiles get a
        // right margin; the fifth does not, so the row ends flush with the card edge.
        kennzahlen.Children.Add(BaueKennzahl("Lkw", "LKW-Plätze", true));
        kennzahlen.Children.Add(BaueKennzahl("Anhaenger", "Anhänger", true));
        kennzahlen.Children.Add(BaueKennzahl("Werkstatt", "Werkstatt", true));
        kennzahlen.Children.Add(BaueKennzahl("Lager", "Lagerregale", true));
        kennzahlen.Children.Add(BaueKennzahl("Tankstelle", "Tankstelle", false));
        inhalt.Children.Add(kennzahlen);

        // Fußzeile mit Verweis in den Fuhrpark
        var fuss = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 8, 0, 0)
        };
        inhalt.Children.Add(fuss);

        var hinweis = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        SetzeRessource(hinweis, StyledElement.ThemeProperty, "Leise");
        // The text comes ready-made from the entry; nothing here formats it.
        hinweis.Bind(TextBlock.TextProperty, new Binding("Fahrzeugzeile"));
        fuss.Children.Add(hinweis);

        var imFuhrpark = new Button
        {
            Padding = new Thickness(6, 0, 6, 0),
            Margin = new Thickness(4, 0, 0, 0),
            FontSize = 12.5,
            Content = "Im Fuhrpark ansehen"
        };
        SetzeRessource(imFuhrpark, StyledElement.ThemeProperty, "Adminknopf");
        SetzeRessource(imFuhrpark, TemplatedControl.ForegroundProperty, "PsBrushAccentBright");
        imFuhrpark.Bind(Button.CommandProperty, PanelBindung("ZeigeNiederlassungImFuhrparkCommand"));
        // The command opens the fleet view for this branch and receives the entry as its
        // parameter.
        imFuhrpark.Bind(Button.CommandParameterProperty, new Binding());
        fuss.Children.Add(imFuhrpark);

        return karte;
    }

    /// <summary>
    /// The pfad argument is a binding path on the branch entry, shown large above the fixed caption
    /// beschriftung. mitAbstand adds 8 px of space to the right.
    /// </summary>
    private static Control BaueKennzahl(string pfad, string beschriftung, bool mitAbstand)
    {
        var kachel = new Border
        {
            Padding = new Thickness(8),
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1)
        };
        if (mitAbstand)
            kachel.Margin = new Thickness(0, 0, 8, 0);
        SetzeRessource(kachel, Border.BorderBrushProperty, "PsBrushBorder");
        SetzeRessource(kachel, Border.BackgroundProperty, "PsBrushSurface");

        var stapel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
        kachel.Child = stapel;

        var wert = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        SetzeRessource(wert, StyledElement.ThemeProperty, "Kennzahl");
        wert.Bind(TextBlock.TextProperty, new Binding(pfad));
        stapel.Children.Add(wert);

        var text = new TextBlock
        {
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            Text = beschriftung
        };
        SetzeRessource(text, StyledElement.ThemeProperty, "Leise");
        stapel.Children.Add(text);

        return kachel;
    }

    /// <summary>
    /// For example, "FrageFirmaCommand" becomes the path "DataContext.FrageFirmaCommand", resolved
    /// on the nearest UserControl ancestor instead of on the branch entry.
    /// </summary>
    private static Binding PanelBindung(string pfad) => new("DataContext." + pfad)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// This uses the application's current theme variant.
    /// </summary>
    private static void SetzeRessource(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string schluessel)
    {
        var app = Application.Current;
        // If there is no Application, or the key is not found, nothing is set and the property
        // keeps its default.
        if (app != null && app.TryFindResource(schluessel, app.ActualThemeVariant, out var wert))
            ziel.SetValue(eigenschaft, wert);
    }
}
