/*
 * Builds the visual tree for one tester card in code. The root is a stretched button whose content
 * is a rounded border holding a vertical stack of rows: a header, a description, a clock, status
 * texts and a row of buttons. Each piece binds to the card's data context, either by property name
 * or through an empty binding to the whole item, which templates found by resource key then
 * render. A helper binds colours, fonts, the theme and the templates to resource observables.
 * Clicking the card runs a command taken from the nearest enclosing UserControl's data context.
 */
namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin {
  using global::System;
  using global::Avalonia;
  using global::Avalonia.Controls;
  using global::Avalonia.Data;
  using global::Avalonia.Layout;
  using global::Avalonia.Media;

  public partial class BetatesterTeil : global::Avalonia.Controls.UserControl
  {
    private partial class XamlClosure_18
    {
      /// <summary>
      /// Creates controls from outer to inner, attaching each one to its parent, and returns the
      /// outer button as the root of the card.
      /// </summary>
      public static object BaueTesterkarte(global::System.IServiceProvider serviceProvider)
      {
        // Zero padding leaves spacing to the inner border, and the 8-unit bottom margin separates
        // stacked cards. Stretch alignment lets the border fill the button's width.
        var knopf = new Button
        {
          Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
          Margin = new Thickness(0.0, 0.0, 0.0, 8.0),
          HorizontalAlignment = HorizontalAlignment.Stretch,
          HorizontalContentAlignment = HorizontalAlignment.Stretch,
          VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        Ressource(knopf, StyledElement.ThemeProperty, "PsHuelle");
        ToolTip.SetTip(knopf, "Profil öffnen");
        // The command lives on the enclosing UserControl's data context, not on the card's item,
        // so the binding climbs to the first UserControl ancestor.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.OeffneBetatesterCommand")
        {
          RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        });
        // An empty binding path yields the data context itself, so the command receives the whole
        // tester item.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var rahmen = new Border
        {
          CornerRadius = new CornerRadius(12.0, 12.0, 12.0, 12.0),
          Padding = new Thickness(12.0, 10.0, 12.0, 10.0),
          BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0),
        };
        knopf.Content = rahmen;
        Ressource(rahmen, Border.BorderBrushProperty, "PsBrushBorder");
        Ressource(rahmen, Border.BackgroundProperty, "PsBrushSurfaceDicht");

        // Rows stack top to bottom in the order they are added, and rows hidden by their
        // visibility bindings take no space.
        var inhalt = new StackPanel();
        rahmen.Child = inhalt;

        var kopf = new DockPanel();
        inhalt.Children.Add(kopf);

        // The chip is added first and docked right, so it keeps its natural width. The title, as
        // the dock panel's last child, fills what remains, which is why it trims with an ellipsis.
        var statuschip = new ContentControl { Margin = new Thickness(8.0, 0.0, 0.0, 0.0) };
        kopf.Children.Add(statuschip);
        DockPanel.SetDock(statuschip, Dock.Right);
        statuschip.Bind(ContentControl.ContentProperty, new Binding());
        Ressource(statuschip, ContentControl.ContentTemplateProperty, "Betastatuschip");

        var titel = NeuerText(13.0, "PsBrushTextPrimary");
        kopf.Children.Add(titel);
        titel.FontWeight = FontWeight.SemiBold;
        titel.VerticalAlignment = VerticalAlignment.Center;
        titel.TextTrimming = TextTrimming.CharacterEllipsis;
        titel.Bind(TextBlock.TextProperty, new Binding("TitelText"));

        var beschreibungsbereich = new StackPanel();
        inhalt.Children.Add(beschreibungsbereich);
        // The check chips and the description show or hide together through ZeigtBeschreibung.
        beschreibungsbereich.Bind(Visual.IsVisibleProperty, new Binding("ZeigtBeschreibung"));

        var pruefchips = new ContentControl();
        beschreibungsbereich.Children.Add(pruefchips);
        pruefchips.Bind(ContentControl.ContentProperty, new Binding());
        Ressource(pruefchips, ContentControl.ContentTemplateProperty, "Betapruefchips");

        var beschreibung = NeuerText(12.5, "PsBrushTextQuiet");
        beschreibungsbereich.Children.Add(beschreibung);
        beschreibung.TextWrapping = TextWrapping.Wrap;
        beschreibung.Margin = new Thickness(0.0, 4.0, 0.0, 0.0);
        beschreibung.Bind(TextBlock.TextProperty, new Binding("BeschreibungText"));

        var uhrbereich = new StackPanel();
        inhalt.Children.Add(uhrbereich);
        uhrbereich.Bind(Visual.IsVisibleProperty, new Binding("ZeigtUhr"));

        var uhr = new ContentControl();
        uhrbereich.Children.Add(uhr);
        uhr.Bind(ContentControl.ContentProperty, new Binding());
        Ressource(uhr, ContentControl.ContentTemplateProperty, "Betauhr");

        // The pause hint sits inside the clock area, so it shows only when ZeigtUhr and
        // ZeigtPauseVorschlag are both true. Its text is fixed; only its visibility is bound.
        var pausenrahmen = new Border
        {
          CornerRadius = new CornerRadius(4.0, 4.0, 4.0, 4.0),
          Padding = new Thickness(8.0, 1.0, 8.0, 1.0),
          Margin = new Thickness(0.0, 4.0, 0.0, 0.0),
          HorizontalAlignment = HorizontalAlignment.Left,
          BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0),
        };
        uhrbereich.Children.Add(pausenrahmen);
        Ressource(pausenrahmen, Border.BorderBrushProperty, "PsBrushPauseRand");
        pausenrahmen.Bind(Visual.IsVisibleProperty, new Binding("ZeigtPauseVorschlag"));

        var pausentext = NeuerText(11.0, "PsBrushPause");
        pausenrahmen.Child = pausentext;
        pausentext.Text = "neue Sterne";

        var reif = NeuerText(12.5, "PsBrushTextQuiet");
        inhalt.Children.Add(reif);
        reif.TextWrapping = TextWrapping.Wrap;
        reif.Bind(TextBlock.TextProperty, new Binding("ReifText"));
        reif.Bind(Visual.IsVisibleProperty, new Binding("ZeigtReifText"));

        var zeit = NeuerText(12.5, "PsBrushTextQuiet");
        inhalt.Children.Add(zeit);
        zeit.TextWrapping = TextWrapping.Wrap;
        zeit.Bind(TextBlock.TextProperty, new Binding("ZeitText"));
        // Text and visibility come from separate properties, ZeitText and ZeigtVorDrei, so text
        // can be set while the row stays hidden.
        zeit.Bind(Visual.IsVisibleProperty, new Binding("ZeigtVorDrei"));

        var hinweis = NeuerText(12.5, "PsBrushTextQuiet");
        inhalt.Children.Add(hinweis);
        hinweis.TextWrapping = TextWrapping.Wrap;
        hinweis.Bind(TextBlock.TextProperty, new Binding("HinweisText"));
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("ZeigtHinweis"));

        var knoepfe = new ContentControl { Margin = new Thickness(0.0, 6.0, 0.0, 0.0) };
        inhalt.Children.Add(knoepfe);
        knoepfe.Bind(ContentControl.ContentProperty, new Binding());
        Ressource(knoepfe, ContentControl.ContentTemplateProperty, "Betaknoepfe");
        // The Betaknoepfe template renders the whole item, but only while
        // IstPauschaleBeschreibungOffen is true.
        knoepfe.Bind(Visual.IsVisibleProperty, new Binding("IstPauschaleBeschreibungOffen"));

        return knopf;
      }

      /// <summary>
      /// Gives each text block the shared font resource and a caller-chosen colour resource. Size
      /// comes from the caller, for example 11 for the pause label and 12.5 for body lines.
      /// </summary>
      private static TextBlock NeuerText(double schriftgroesse, string farbschluessel)
      {
        var text = new TextBlock { FontSize = schriftgroesse };
        Ressource(text, TextBlock.FontFamilyProperty, "PsFont");
        Ressource(text, TextBlock.ForegroundProperty, farbschluessel);
        return text;
      }

      /// <summary>
      /// Binds the property to the resource observable instead of reading the resource once, so the
      /// value follows the resource as it is looked up from the target control.
      /// </summary>
      private static void Ressource(Control ziel, AvaloniaProperty eigenschaft, string schluessel)
      {
        ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
      }
    }
  }
}
