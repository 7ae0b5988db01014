/*
 * Builds the visual tree for one entry in the admin panel's beta tester list in code.
 * EintragVorlage hands out a template that calls BaueEintrag for each item. BaueEintrag stacks a
 * header, the text, an optional note and two buttons. The helpers set font, brush and theme values
 * looked up from this control's resources. Entry fields bind to the item's data context, while the
 * button commands bind to the data context of an enclosing UserControl.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Modul &#8222;Betatester&#8220; im Adminpanel.
/// </summary>
public partial class BetatesterTeil : UserControl
{
  /// <summary>
  /// Vorlage f&#252;r einen Eintrag: Kopfzeile mit Absender, Zeitpunkt und &#8222;neu&#8220;-Marke,
  /// darunter der Text, eine hervorgehobene Anmerkung und die Knöpfe.
  /// </summary>
  internal IDataTemplate EintragVorlage => new FuncDataTemplate<object>((_, _) => BaueEintrag());

  /// <summary>
  /// Called once per item by the template, so every entry gets its own set of controls and none are
  /// shared between items.
  /// </summary>
  private Control BaueEintrag()
  {
    var absender = Textzeile(13, "PsBrushPause");
    absender.Margin = new Thickness(0, 0, 8, 0);
    absender.VerticalAlignment = VerticalAlignment.Center;
    absender.Bind(TextBlock.TextProperty, new Binding("Absender"));

    var zeitpunkt = Textzeile(12.5, "PsBrushTextQuiet");
    zeitpunkt.Margin = new Thickness(0, 0, 8, 0);
    zeitpunkt.VerticalAlignment = VerticalAlignment.Center;
    // The format drops the year. For example, 14:05 on 3 March shows as "03.03. 14:05".
    zeitpunkt.Bind(TextBlock.TextProperty, new Binding("Zeitpunkt") { StringFormat = "{0:dd.MM. HH:mm}" });

    var neuText = Textzeile(11, "PsBrushPause");
    neuText.Text = "neu";

    var neuMarke = new Border
    {
      CornerRadius = new CornerRadius(4),
      Padding = new Thickness(8, 1),
      VerticalAlignment = VerticalAlignment.Center,
      BorderThickness = new Thickness(1),
      Child = neuText
    };
    neuMarke.SetValue(Border.BorderBrushProperty, Ressource("PsBrushPauseRand"));
    // The "neu" marker and the "Gelesen" button both bind to IstNeu, so they show and hide
    // together.
    neuMarke.Bind(Visual.IsVisibleProperty, new Binding("IstNeu"));

    var kopf = new WrapPanel();
    kopf.Children.Add(absender);
    kopf.Children.Add(zeitpunkt);
    kopf.Children.Add(neuMarke);

    var text = Textzeile(13, "PsBrushTextPrimary");
    text.TextWrapping = TextWrapping.Wrap;
    text.Margin = new Thickness(0, 4, 0, 0);
    text.Bind(TextBlock.TextProperty, new Binding("Text"));

    var anmerkungText = Textzeile(12.5, "PsBrushTextQuiet");
    anmerkungText.TextWrapping = TextWrapping.Wrap;
    anmerkungText.Bind(TextBlock.TextProperty, new Binding("Anmerkung"));

    // The border is drawn only on the left edge and the corners are rounded only on the right,
    // which gives the note the look of an accent bar.
    var anmerkung = new Border
    {
      Margin = new Thickness(0, 6, 0, 0),
      Padding = new Thickness(9, 6),
      CornerRadius = new CornerRadius(0, 8, 8, 0),
      BorderThickness = new Thickness(2, 0, 0, 0),
      Child = anmerkungText
    };
    anmerkung.SetValue(Border.BorderBrushProperty, Ressource("PsBrushAccent"));
    anmerkung.SetValue(Border.BackgroundProperty, Ressource("PsBrushReiterAktiv"));
    anmerkung.Bind(Visual.IsVisibleProperty, new Binding("HatAnmerkung"));

    var gelesen = Adminknopf();
    gelesen.Margin = new Thickness(0, 0, 6, 0);
    gelesen.Content = "Gelesen";
    gelesen.Bind(Button.CommandProperty, AdminBefehl("AlsGelesenMarkierenCommand"));
    // An empty Binding passes the entry item itself as the parameter, which tells the command
    // which entry was clicked.
    gelesen.Bind(Button.CommandParameterProperty, new Binding());
    gelesen.Bind(Visual.IsVisibleProperty, new Binding("IstNeu"));

    var aktion = Adminknopf();
    // Unlike "Gelesen", this button has no visibility binding, so it always shows. Its label comes
    // from the item's AktionText.
    aktion.Bind(ContentControl.ContentProperty, new Binding("AktionText"));
    aktion.Bind(Button.CommandProperty, AdminBefehl("AktionCommand"));
    aktion.Bind(Button.CommandParameterProperty, new Binding());

    var knoepfe = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
    knoepfe.Children.Add(gelesen);
    knoepfe.Children.Add(aktion);

    var inhalt = new StackPanel();
    inhalt.Children.Add(kopf);
    inhalt.Children.Add(text);
    inhalt.Children.Add(anmerkung);
    inhalt.Children.Add(knoepfe);

    var eintrag = new Border
    {
      Margin = new Thickness(0, 8, 0, 0),
      CornerRadius = new CornerRadius(12),
      Padding = new Thickness(12, 10),
      BorderThickness = new Thickness(1),
      Child = inhalt
    };
    eintrag.SetValue(Border.BorderBrushProperty, Ressource("PsBrushBorder"));
    eintrag.SetValue(Border.BackgroundProperty, Ressource("PsBrushSurface"));
    return eintrag;
  }

  /// <summary>
  /// Shared by every text line in the entry. The caller chooses the size and the brush resource
  /// key, and the font always comes from the "PsFont" resource.
  /// </summary>
  private TextBlock Textzeile(double groesse, string farbe)
  {
    var zeile = new TextBlock { FontSize = groesse };
    zeile.SetValue(TextBlock.FontFamilyProperty, Ressource("PsFont"));
    zeile.SetValue(TextBlock.ForegroundProperty, Ressource(farbe));
    return zeile;
  }

  private Button Adminknopf()
  {
    var knopf = new Button { Padding = new Thickness(9, 3), FontSize = 12 };
    knopf.SetValue(StyledElement.ThemeProperty, Ressource("Adminknopf"));
    return knopf;
  }

  /// <summary>
  /// Inside the template the data context is the entry, so the binding walks up to the nearest
  /// ancestor UserControl and reads the command from its DataContext. For example, "AktionCommand"
  /// becomes the path "DataContext.AktionCommand".
  /// </summary>
  private static Binding AdminBefehl(string befehl) =>
    new Binding("DataContext." + befehl)
    {
      RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

  /// <summary>
  /// The lookup happens while the entry is being built, and SetValue stores the result as a fixed
  /// value rather than a reference that tracks later resource changes.
  /// </summary>
  private object? Ressource(string schluessel) => this.FindResource(schluessel);
}
