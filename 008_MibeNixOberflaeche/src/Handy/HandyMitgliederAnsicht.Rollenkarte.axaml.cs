/*
 * Builds in code the visual tree of one role card for the phone member view. The card has a header
 * with a colour stripe, the role name, a protected badge and counts, then a list of member rows,
 * an empty hint, and a collapsible editor for name, gross wage, colour and permission groups, with
 * delete and save buttons. Every dynamic part binds by property name to whatever data context the
 * card receives. Theme resources and texts are looked up through the passed service provider, and
 * Setze decides whether each result is bound or set directly.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyMitgliederAnsicht : UserControl
{
    private partial class Vorlagen
    {
        /// <summary>
        /// Each call creates a fresh, unshared tree and returns its outer Border. Because nothing
        /// is shared, the method can serve as a template factory called once per data item.
        /// </summary>
        public static object BaueRollenkarte(IServiceProvider dienste)
        {
            var karte = new Border();
            // Setze is used wherever a resource or text is applied, because the lookup may return
            // a binding instead of a plain value.
            Setze(karte, StyledElement.ThemeProperty, Ressource(dienste, "Handykarte"));

            var inhalt = new StackPanel();
            karte.Child = inhalt;

            // The stripe column sizes to the stripe itself: 4 wide plus a 12 right margin. The
            // title column takes all remaining width.
            var kopf = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            inhalt.Children.Add(kopf);

            var farbstreifen = new Border
            {
                Width = 4,
                Margin = new Thickness(0, 2, 12, 2),
                CornerRadius = new CornerRadius(2),
            };
            // The stripe and the editor's colour swatch both use Farbbindung, so the header and
            // the preview always show the same converted Farbe.
            farbstreifen.Bind(Border.BackgroundProperty, Farbbindung(dienste));
            kopf.Children.Add(farbstreifen);

            var titel = new StackPanel();
            Grid.SetColumn(titel, 1);
            kopf.Children.Add(titel);

            // A WrapPanel lets the badge move to a new line when a long role name fills the width.
            var namenszeile = new WrapPanel { Orientation = Orientation.Horizontal };
            titel.Children.Add(namenszeile);

            var rollenname = new TextBlock();
            rollenname.Bind(TextBlock.TextProperty, new Binding("Name"));
            Setze(rollenname, TextBlock.FontFamilyProperty, Ressource(dienste, "PsFontDisplay"));
            rollenname.FontSize = 16;
            rollenname.FontWeight = FontWeight.SemiBold;
            rollenname.TextWrapping = TextWrapping.Wrap;
            rollenname.Margin = new Thickness(0, 0, 8, 0);
            Setze(rollenname, TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushTextPrimary"));
            namenszeile.Children.Add(rollenname);

            var geschuetzt = new Border
            {
                Padding = new Thickness(6, 1, 6, 1),
                CornerRadius = new CornerRadius(3),
                VerticalAlignment = VerticalAlignment.Center,
                Background = new ImmutableSolidColorBrush(0x2632C8C8),
            };
            // The badge shows only while IstInhaberrolle is true. Its text and colours are fixed.
            geschuetzt.Bind(Visual.IsVisibleProperty, new Binding("IstInhaberrolle"));
            namenszeile.Children.Add(geschuetzt);

            var geschuetztText = new TextBlock();
            Setze(geschuetztText, TextBlock.TextProperty, Uebersetzt(dienste, "GESCHÜTZT"));
            geschuetztText.FontSize = 10;
            geschuetztText.FontWeight = FontWeight.Bold;
            Setze(geschuetztText, TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushAccent"));
            geschuetzt.Child = geschuetztText;

            var kennzahlen = new TextBlock();
            Setze(kennzahlen, StyledElement.ThemeProperty, Ressource(dienste, "Klein"));
            kennzahlen.Margin = new Thickness(0, 2, 0, 0);
            // The count line is built from three runs: bound Mitgliedertext, a fixed " · "
            // separator, then bound Nettolohn. Each run updates on its own.
            var anzahl = new Run();
            anzahl.Bind(Run.TextProperty, new Binding("Mitgliedertext") { Mode = BindingMode.OneWay });
            kennzahlen.Inlines!.Add(anzahl);
            kennzahlen.Inlines.Add(new Run { Text = " · " });
            var gehaltKurz = new Run();
            gehaltKurz.Bind(Run.TextProperty, new Binding("Nettolohn") { Mode = BindingMode.OneWay });
            kennzahlen.Inlines.Add(gehaltKurz);
            titel.Children.Add(kennzahlen);

            var mitglieder = new ItemsControl();
            // Mitglieder drives one generated row per item. An empty or null source simply
            // produces no rows.
            mitglieder.Bind(ItemsControl.ItemsSourceProperty, new Binding("Mitglieder"));
            mitglieder.Margin = new Thickness(0, 8, 0, 0);
            // Each member item gets its own fresh subtree from BaueMitgliedzeile; the template's parameters
            // are ignored because the item arrives as the data context.
            mitglieder.ItemTemplate = new FuncDataTemplate<MitgliedkarteViewModel>((_, _) => (Control)BaueMitgliedzeile(dienste));
            inhalt.Children.Add(mitglieder);

            var leer = new TextBlock();
            Setze(leer, StyledElement.ThemeProperty, Ressource(dienste, "Klein"));
            leer.Margin = new Thickness(0, 4, 0, 0);
            Setze(leer, TextBlock.TextProperty, Uebersetzt(dienste, "Niemand in dieser Rolle."));
            // The empty hint is shown by its own flag and not derived from the member list, so the
            // view model must keep KeineMitglieder in step with Mitglieder.
            leer.Bind(Visual.IsVisibleProperty, new Binding("KeineMitglieder"));
            inhalt.Children.Add(leer);

            // The edit toggle appears only when Aenderbar is true. Its command is KlappCommand,
            // while the arrow and the editor below follow Offen.
            var bearbeitenKnopf = new Button();
            Setze(bearbeitenKnopf, StyledElement.ThemeProperty, Ressource(dienste, "PsKlappzeile"));
            bearbeitenKnopf.Margin = new Thickness(0, 12, 0, 0);
            bearbeitenKnopf.Bind(Visual.IsVisibleProperty, new Binding("Aenderbar"));
            bearbeitenKnopf.Bind(Button.CommandProperty, new Binding("KlappCommand"));
            inhalt.Children.Add(bearbeitenKnopf);

            var bearbeitenZeile = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            bearbeitenKnopf.Content = bearbeitenZeile;

            var bearbeitenPfeil = new Avalonia.Controls.Shapes.Path();
            Setze(bearbeitenPfeil, StyledElement.ThemeProperty, Ressource(dienste, "PsKlapppfeil"));
            // Toggling the "offen" class lets the arrow's theme rotate it; the arrow and the
            // editor both follow Offen, so they cannot drift apart.
            bearbeitenPfeil.BindClass("offen", new Binding("Offen"), null!);
            bearbeitenPfeil.Margin = new Thickness(0, 0, 10, 0);
            bearbeitenZeile.Children.Add(bearbeitenPfeil);

            var bearbeitenText = new TextBlock();
            Grid.SetColumn(bearbeitenText, 1);
            Setze(bearbeitenText, StyledElement.ThemeProperty, Ressource(dienste, "PsLabel"));
            bearbeitenText.Margin = new Thickness(0);
            bearbeitenText.VerticalAlignment = VerticalAlignment.Center;
            Setze(bearbeitenText, TextBlock.TextProperty, Uebersetzt(dienste, "Rolle bearbeiten"));
            bearbeitenZeile.Children.Add(bearbeitenText);

            // Every control added to editor from here on is hidden together while Offen is false.
            var editor = new StackPanel();
            editor.Bind(Visual.IsVisibleProperty, new Binding("Offen"));
            inhalt.Children.Add(editor);

            var nameFeld = new TextBlock();
            Setze(nameFeld, StyledElement.ThemeProperty, Ressource(dienste, "Feldname"));
            Setze(nameFeld, TextBlock.TextProperty, Uebersetzt(dienste, "Name"));
            editor.Children.Add(nameFeld);

            var nameEingabe = new TextBox();
            Setze(nameEingabe, StyledElement.ThemeProperty, Ressource(dienste, "PsTextBox"));
            // The name box writes back to the same Name that feeds the header title, so edits show
            // up in the header once they reach the source.
            nameEingabe.Bind(TextBox.TextProperty, new Binding("Name") { Mode = BindingMode.TwoWay });
            editor.Children.Add(nameEingabe);

            var gehaltBereich = new StackPanel();
            // ZeigeGehalt hides the whole wage block. GehaltAenderbar, bound below, only disables
            // the input, so a wage can be shown but read-only.
            gehaltBereich.Bind(Visual.IsVisibleProperty, new Binding("ZeigeGehalt"));
            editor.Children.Add(gehaltBereich);

            var gehaltFeld = new TextBlock();
            Setze(gehaltFeld, StyledElement.ThemeProperty, Ressource(dienste, "Feldname"));
            Setze(gehaltFeld, TextBlock.TextProperty, Uebersetzt(dienste, "Gehalt im Monat, brutto"));
            gehaltBereich.Children.Add(gehaltFeld);

            var gehaltEingabe = new TextBox();
            Setze(gehaltEingabe, StyledElement.ThemeProperty, Ressource(dienste, "PsTextBox"));
            // The content type only hints the on-screen keyboard toward digits. It does not
            // restrict what can be typed.
            TextInputOptions.SetContentType(gehaltEingabe, TextInputContentType.Number);
            gehaltEingabe.Bind(InputElement.IsEnabledProperty, new Binding("GehaltAenderbar"));
            // N2 shows two decimals with group separators, so 2500 appears as 2,500.00 or 2.500,00
            // depending on culture. LostFocus delays the write-back until the field is left, so
            // the text is not reformatted while the user types.
            gehaltEingabe.Bind(TextBox.TextProperty, new Binding("Bruttolohn")
            {
                Mode = BindingMode.TwoWay,
                StringFormat = "{0:N2}",
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
            });
            gehaltBereich.Children.Add(gehaltEingabe);

            var gehaltHinweis = new TextBlock();
            Setze(gehaltHinweis, StyledElement.ThemeProperty, Ressource(dienste, "Klein"));
            Setze(gehaltHinweis, TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushAccent"));
            // This repeats Nettolohn from the header count line, so the net figure is visible
            // right beside the gross input.
            gehaltHinweis.Bind(TextBlock.TextProperty, new Binding("Nettolohn"));
            gehaltBereich.Children.Add(gehaltHinweis);

            var gehaltErklaerung = new TextBlock();
            Setze(gehaltErklaerung, StyledElement.ThemeProperty, Ressource(dienste, "Klein"));
            gehaltErklaerung.TextWrapping = TextWrapping.Wrap;
            // Gehaltshinweis is bound text and wraps freely, so its length is up to the view
            // model.
            gehaltErklaerung.Bind(TextBlock.TextProperty, new Binding("Gehaltshinweis"));
            gehaltBereich.Children.Add(gehaltErklaerung);

            var farbeFeld = new TextBlock();
            Setze(farbeFeld, StyledElement.ThemeProperty, Ressource(dienste, "Feldname"));
            // The label's example is a # followed by six hex digits, which is what the input below
            // is sized for.
            Setze(farbeFeld, TextBlock.TextProperty, Uebersetzt(dienste, "Farbe, zum Beispiel #32C8C8"));
            editor.Children.Add(farbeFeld);

            var farbzeile = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            editor.Children.Add(farbzeile);

            var farbmuster = new Border
            {
                Width = 44,
                Height = 44,
                Margin = new Thickness(0, 0, 10, 0),
                CornerRadius = new CornerRadius(8),
                BorderThickness = new Thickness(1),
            };
            Setze(farbmuster, Border.BorderBrushProperty, Ressource(dienste, "PsBrushBorder"));
            farbmuster.Bind(Border.BackgroundProperty, Farbbindung(dienste));
            farbzeile.Children.Add(farbmuster);

            var farbeEingabe = new TextBox();
            Grid.SetColumn(farbeEingabe, 1);
            Setze(farbeEingabe, StyledElement.ThemeProperty, Ressource(dienste, "PsTextBox"));
            // A limit of 7 fits exactly "#" plus six hex digits. Longer colour notations cannot be
            // typed into this box.
            farbeEingabe.MaxLength = 7;
            // Typed text goes straight into Farbe, which also feeds the swatch and the header
            // stripe through the converter.
            farbeEingabe.Bind(TextBox.TextProperty, new Binding("Farbe") { Mode = BindingMode.TwoWay });
            farbzeile.Children.Add(farbeEingabe);

            var rechteKnopf = new Button();
            Setze(rechteKnopf, StyledElement.ThemeProperty, Ressource(dienste, "PsKlappzeile"));
            rechteKnopf.Margin = new Thickness(0, 14, 0, 0);
            // The rights toggle sits inside the editor but uses its own command,
            // KlappRechteCommand. Its arrow and the group list follow RechteOffen instead of
            // Offen.
            rechteKnopf.Bind(Button.CommandProperty, new Binding("KlappRechteCommand"));
            editor.Children.Add(rechteKnopf);

            // There are three columns: the arrow, the label taking the free width, and the counter
            // chip pinned to the right edge.
            var rechteZeile = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            rechteKnopf.Content = rechteZeile;

            var rechtePfeil = new Avalonia.Controls.Shapes.Path();
            Setze(rechtePfeil, StyledElement.ThemeProperty, Ressource(dienste, "PsKlapppfeil"));
            rechtePfeil.BindClass("offen", new Binding("RechteOffen"), null!);
            rechtePfeil.Margin = new Thickness(0, 0, 10, 0);
            rechteZeile.Children.Add(rechtePfeil);

            var rechteText = new TextBlock();
            Grid.SetColumn(rechteText, 1);
            Setze(rechteText, StyledElement.ThemeProperty, Ressource(dienste, "PsLabel"));
            rechteText.Margin = new Thickness(0);
            rechteText.VerticalAlignment = VerticalAlignment.Center;
            Setze(rechteText, TextBlock.TextProperty, Uebersetzt(dienste, "Rechte"));
            rechteZeile.Children.Add(rechteText);

            var zaehlerchip = new Border();
            Grid.SetColumn(zaehlerchip, 2);
            Setze(zaehlerchip, StyledElement.ThemeProperty, Ressource(dienste, "PsZaehlerchip"));
            rechteZeile.Children.Add(zaehlerchip);

            var zaehlertext = new TextBlock();
            Setze(zaehlertext, StyledElement.ThemeProperty, Ressource(dienste, "PsZaehlertext"));
            // The chip shows Rechtezaehler even while the groups are collapsed, so the count stays
            // visible.
            zaehlertext.Bind(TextBlock.TextProperty, new Binding("Rechtezaehler"));
            zaehlerchip.Child = zaehlertext;

            var rechtGruppen = new ItemsControl();
            rechtGruppen.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rechtegruppen"));
            // The permission groups hide with RechteOffen, which is independent of
            // Offen, so the list keeps its own open state inside the editor.
            rechtGruppen.Bind(Visual.IsVisibleProperty, new Binding("RechteOffen"));
            // Each permission group gets its own subtree from BaueRechtgruppe. As with the member
            // rows, the template's parameters are ignored.
            rechtGruppen.ItemTemplate = new FuncDataTemplate<RechtGruppe>((_, _) => (Control)BaueRechtgruppe(dienste));
            editor.Children.Add(rechtGruppen);

            var fuehrungHinweis = new TextBlock();
            Setze(fuehrungHinweis, StyledElement.ThemeProperty, Ressource(dienste, "Klein"));
            fuehrungHinweis.Margin = new Thickness(0, 10, 0, 0);
            Setze(fuehrungHinweis, TextBlock.ForegroundProperty, Ressource(dienste, "PsBrushPause"));
            Setze(fuehrungHinweis, TextBlock.TextProperty, Uebersetzt(dienste, "Name, Lohn und Farbe kannst du ändern. Die Rechte bleiben bei der Geschäftsführung immer vollständig."));
            // This hint shows only while ZeigeInhaberhinweis is true, independently of the badge's
            // IstInhaberrolle flag.
            fuehrungHinweis.Bind(Visual.IsVisibleProperty, new Binding("ZeigeInhaberhinweis"));
            editor.Children.Add(fuehrungHinweis);

            // Two equal star columns with a fixed 10 gap between them: delete goes in column 0 and
            // save in column 2.
            var knopfzeile = new Grid { ColumnDefinitions = new ColumnDefinitions("*,10,*") };
            knopfzeile.Margin = new Thickness(0, 14, 0, 0);
            editor.Children.Add(knopfzeile);

            var loeschen = new Button();
            Setze(loeschen, StyledElement.ThemeProperty, Ressource(dienste, "PsQuietButton"));
            loeschen.HorizontalAlignment = HorizontalAlignment.Stretch;
            loeschen.HorizontalContentAlignment = HorizontalAlignment.Center;
            Setze(loeschen, TemplatedControl.ForegroundProperty, Ressource(dienste, "PsBrushDanger"));
            // The delete button's text is bound, so the view model can change its wording.
            // Loeschbar disables the button rather than hiding it, so it keeps its place in the
            // row.
            loeschen.Bind(ContentControl.ContentProperty, new Binding("Loeschknopftext"));
            loeschen.Bind(InputElement.IsEnabledProperty, new Binding("Loeschbar"));
            loeschen.Bind(Button.CommandProperty, new Binding("LoescheCommand"));
            knopfzeile.Children.Add(loeschen);

            var speichern = new Button();
            Grid.SetColumn(speichern, 2);
            Setze(speichern, StyledElement.ThemeProperty, Ressource(dienste, "PsPrimaryButton"));
            speichern.HorizontalAlignment = HorizontalAlignment.Stretch;
            speichern.HorizontalContentAlignment = HorizontalAlignment.Center;
            speichern.Padding = new Thickness(10);
            Setze(speichern, ContentControl.ContentProperty, Uebersetzt(dienste, "Speichern"));
            // Save only runs SpeichereCommand. The gross wage text is already written back once
            // the field loses focus, for example when the user taps this button.
            speichern.Bind(Button.CommandProperty, new Binding("SpeichereCommand"));
            knopfzeile.Children.Add(speichern);

            return karte;
        }

        /// <summary>
        /// A new Binding is created on each call, so the stripe and the swatch each get their own
        /// instance. The converter comes from the PsRollenrand resource. A null lookup leaves no
        /// converter, and a non-null resource that is not an IValueConverter makes the cast throw.
        /// </summary>
        private static Binding Farbbindung(IServiceProvider dienste) =>
            new("Farbe") { Converter = (IValueConverter?)Ressource(dienste, "PsRollenrand") };

        /// <summary>
        /// This resolves a key the same way {StaticResource} does in markup, using the provider
        /// handed to the card. The result may be a plain value or a binding, which is why callers
        /// go through Setze.
        /// </summary>
        private static object? Ressource(IServiceProvider dienste, string schluessel) =>
            new StaticResourceExtension(schluessel).ProvideValue(dienste);

        /// <summary>
        /// Texts go through TextExtension with the same provider. Whatever it returns is applied
        /// via Setze, so a binding result stays live.
        /// </summary>
        private static object? Uebersetzt(IServiceProvider dienste, string text) =>
            new TextExtension(text).ProvideValue(dienste);

        /// <summary>
        /// A BindingBase result is attached as a binding, so it keeps updating. Any other result,
        /// including null, is assigned once with SetValue.
        /// </summary>
        private static void Setze(AvaloniaObject ziel, AvaloniaProperty eigenschaft, object? wert)
        {
            if (wert is BindingBase bindung)
                ziel.Bind(eigenschaft, bindung);
            else
                ziel.SetValue(eigenschaft, wert);
        }
    }
}
