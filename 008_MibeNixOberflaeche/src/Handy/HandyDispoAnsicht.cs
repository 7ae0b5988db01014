/*
 * Builds, in code, one card that shows a single planning entry and lets the user delete its most
 * urgent plan after a confirmation step. BaueDispokarte creates every control and binds it to a
 * data context it never sets itself. The card's content therefore depends on whatever object the
 * caller gives the returned Border as its DataContext. Themes and brushes are attached through
 * BindeRessource. The service provider is passed only to TextExtension to produce the three button
 * labels. Deletion takes two steps: the card's own command opens a question panel, and the command
 * that deletes is fetched from the surrounding HandyDispoAnsicht.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MibeNix.Contracts.Dispo;
using MibeNix.Oberflaeche.Bausteine;
using System;

namespace MibeNix.Oberflaeche.Handy;

public partial class HandyDispoAnsicht : UserControl
{
    private partial class Vorlagen
    {
        /// <summary>
        /// The root Border is both the card's header frame and its return value. Every binding
        /// below resolves against the DataContext later given to that Border.
        /// </summary>
        public static object BaueDispokarte(IServiceProvider serviceProvider)
        {
            var kopf = new Border { Margin = new Thickness(0, 0, 0, 10) };
            BindeRessource(kopf, StyledElement.ThemeProperty, "Kopfzeile");
            // ObjectConverters.Equal turns the comparison into a bool, and BindClass adds the
            // class only while that bool is true. For example, with Item.Planstand equal to
            // Planstand.ueberfaellig, this binding yields false and the next one yields true, so
            // only "ueberfaellig" is set.
            kopf.BindClass("geplant", new Binding("Item.Planstand")
            {
                Converter = ObjectConverters.Equal,
                ConverterParameter = Planstand.geplant
            }, null!);
            kopf.BindClass("ueberfaellig", new Binding("Item.Planstand")
            {
                Converter = ObjectConverters.Equal,
                ConverterParameter = Planstand.ueberfaellig
            }, null!);

            var inhalt = new StackPanel();
            kopf.Child = inhalt;

            // The Auto column is only as wide as the 48-pixel freight image plus its margin, and
            // the star column gives the texts the rest of the width.
            var oben = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
            inhalt.Children.Add(oben);

            var frachtBild = new FrachtBild
            {
                Width = 48,
                Height = 36,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            // The image receives the whole Eintrag object, not a single property of it.
            frachtBild.Bind(FrachtBild.FrachtProperty, new Binding("Eintrag"));
            oben.Children.Add(frachtBild);

            var texte = new StackPanel();
            Grid.SetColumn(texte, 1);
            oben.Children.Add(texte);

            var ort = new TextBlock { FontSize = 16, LineHeight = 22, TextWrapping = TextWrapping.Wrap };
            BindeRessource(ort, StyledElement.ThemeProperty, "PsHeading");
            ort.Bind(TextBlock.TextProperty, new Binding("Ort"));
            texte.Children.Add(ort);

            var zeit = new TextBlock { Margin = new Thickness(0, 2, 0, 0), FontSize = 13.5, TextWrapping = TextWrapping.Wrap };
            BindeRessource(zeit, StyledElement.ThemeProperty, "PsBody");
            zeit.Bind(TextBlock.TextProperty, new Binding("Zeit"));
            texte.Children.Add(zeit);

            // A WrapPanel moves badges onto a new row when the card is too narrow for all three
            // side by side.
            var abzeichen = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 10, 0, 0) };
            inhalt.Children.Add(abzeichen);

            var belade = new Border();
            BindeRessource(belade, StyledElement.ThemeProperty, "Abzeichen");
            var beladeText = new TextBlock();
            BindeRessource(beladeText, StyledElement.ThemeProperty, "Klein");
            beladeText.Bind(TextBlock.TextProperty, new Binding("Eintrag.Belade.Bezeichnung"));
            belade.Child = beladeText;
            abzeichen.Children.Add(belade);

            var anlage = new Border();
            BindeRessource(anlage, StyledElement.ThemeProperty, "Abzeichen");
            var anlageText = new TextBlock();
            BindeRessource(anlageText, StyledElement.ThemeProperty, "Klein");
            anlageText.Bind(TextBlock.TextProperty, new Binding("Item.Anlage.Bezeichnung"));
            anlage.Child = anlageText;
            abzeichen.Children.Add(anlage);

            var mitarbeiter = new Border();
            BindeRessource(mitarbeiter, StyledElement.ThemeProperty, "Abzeichen");
            // Only the employee badge can be hidden; the load and asset badges always take space,
            // even when their text is empty.
            mitarbeiter.Bind(Visual.IsVisibleProperty, new Binding("HatMitarbeiter"));
            var mitarbeiterText = new TextBlock();
            BindeRessource(mitarbeiterText, StyledElement.ThemeProperty, "Klein");
            mitarbeiterText.Bind(TextBlock.TextProperty, new Binding("Mitarbeiter.Vorname"));
            mitarbeiter.Child = mitarbeiterText;
            abzeichen.Children.Add(mitarbeiter);

            // The plan-state text uses the same two class bindings as the header, so styles can
            // colour both alike from one Planstand value.
            var planstand = new TextBlock { Margin = new Thickness(0, 2, 0, 0) };
            BindeRessource(planstand, StyledElement.ThemeProperty, "Planstandtext");
            planstand.BindClass("geplant", new Binding("Item.Planstand")
            {
                Converter = ObjectConverters.Equal,
                ConverterParameter = Planstand.geplant
            }, null!);
            planstand.BindClass("ueberfaellig", new Binding("Item.Planstand")
            {
                Converter = ObjectConverters.Equal,
                ConverterParameter = Planstand.ueberfaellig
            }, null!);
            planstand.Bind(TextBlock.TextProperty, new Binding("PlanstandText"));
            inhalt.Children.Add(planstand);

            var menge = new TextBlock { Margin = new Thickness(0, 2, 0, 0) };
            BindeRessource(menge, StyledElement.ThemeProperty, "Klein");
            // Two bound runs and one fixed separator share a single TextBlock, so the line reads
            // as "AnlagenEinmal · MengeProTag" and wraps as one piece of text.
            var anlagenEinmal = new Run();
            // OneWay is set explicitly so the run only reads the value and never writes back to
            // the source.
            anlagenEinmal.Bind(Run.TextProperty, new Binding("AnlagenEinmal") { Mode = BindingMode.OneWay });
            menge.Inlines!.Add(anlagenEinmal);
            menge.Inlines.Add(new Run(" · "));
            var mengeProTag = new Run();
            mengeProTag.Bind(Run.TextProperty, new Binding("MengeProTag") { Mode = BindingMode.OneWay });
            menge.Inlines.Add(mengeProTag);
            inhalt.Children.Add(menge);

            var hinweis = new TextBlock();
            BindeRessource(hinweis, StyledElement.ThemeProperty, "Klein");
            hinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
            hinweis.Bind(Visual.IsVisibleProperty, new Binding("HatHinweis"));
            inhalt.Children.Add(hinweis);

            var rhythmus = new TextBlock();
            BindeRessource(rhythmus, StyledElement.ThemeProperty, "Klein");
            rhythmus.Bind(TextBlock.TextProperty, new Binding("Rhythmus"));
            inhalt.Children.Add(rhythmus);

            var anzahl = new TextBlock();
            BindeRessource(anzahl, StyledElement.ThemeProperty, "Klein");
            anzahl.Bind(TextBlock.TextProperty, new Binding("AnzahlEinsaetze"));
            inhalt.Children.Add(anzahl);

            var fehlend = new TextBlock();
            BindeRessource(fehlend, StyledElement.ThemeProperty, "Klein");
            // A second resource sets the foreground on top of the "Klein" theme, marking the
            // missing-assignments line as a warning.
            BindeRessource(fehlend, TextBlock.ForegroundProperty, "PsBrushDanger");
            fehlend.Bind(TextBlock.TextProperty, new Binding("FehlendeEinsaetze"));
            fehlend.Bind(Visual.IsVisibleProperty, new Binding("HatFehlendeEinsaetze"));
            inhalt.Children.Add(fehlend);

            // The backup line shows only the first name of Springer.Mitarbeiter, and HatSpringer
            // hides it when there is nothing to show.
            var springer = new TextBlock();
            BindeRessource(springer, StyledElement.ThemeProperty, "Klein");
            BindeRessource(springer, TextBlock.ForegroundProperty, "PsBrushDanger");
            springer.Bind(TextBlock.TextProperty, new Binding("Springer.Mitarbeiter.Vorname"));
            springer.Bind(Visual.IsVisibleProperty, new Binding("HatSpringer"));
            inhalt.Children.Add(springer);

            // The title takes the star column, and the delete button stays at its natural width on
            // the right.
            var dringend = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 8, 0, 0)
            };
            inhalt.Children.Add(dringend);

            var dringendTitel = new TextBlock
            {
                FontSize = 18,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindeRessource(dringendTitel, StyledElement.ThemeProperty, "PsBody");
            BindeRessource(dringendTitel, TextBlock.ForegroundProperty, "PsBrushPause");
            dringendTitel.Bind(TextBlock.TextProperty, new Binding("DringendsterPlan.Eintrag.Titel"));
            dringend.Children.Add(dringendTitel);

            // This button does not delete anything. It runs the card's LoeschenFragenBefehl, which
            // is expected to open the question panel below, and it is visible only while
            // HatDringendenPlan is true.
            var loeschen = new Button { Padding = new Thickness(16, 10, 16, 10) };
            Grid.SetColumn(loeschen, 1);
            BindeRessource(loeschen, StyledElement.ThemeProperty, "PsQuietButton");
            BindeRessource(loeschen, Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, "PsBrushDanger");
            loeschen.Content = new TextExtension("Löschen").ProvideValue(serviceProvider);
            loeschen.Bind(Visual.IsVisibleProperty, new Binding("HatDringendenPlan"));
            loeschen.Bind(Button.CommandProperty, new Binding("LoeschenFragenBefehl"));
            dringend.Children.Add(loeschen);

            // The question panel stays in the tree but is hidden until LoeschenFrageOffen turns
            // true, so opening it only changes visibility.
            var frage = new Border
            {
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(12, 10, 12, 10),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1)
            };
            BindeRessource(frage, Border.BackgroundProperty, "PsBrushDangerZart");
            BindeRessource(frage, Border.BorderBrushProperty, "PsBrushDangerRand");
            frage.Bind(Visual.IsVisibleProperty, new Binding("LoeschenFrageOffen"));
            inhalt.Children.Add(frage);

            var frageInhalt = new StackPanel();
            frage.Child = frageInhalt;

            var frageText = new TextBlock { FontSize = 13.5, TextWrapping = TextWrapping.Wrap };
            BindeRessource(frageText, StyledElement.ThemeProperty, "PsBody");
            frageText.Bind(TextBlock.TextProperty, new Binding("LoeschenFrage"));
            frageInhalt.Children.Add(frageText);

            // Two equal star columns with a fixed 10-pixel gap between them. The yes button sits
            // in column 0 and the keep button in column 2.
            var antworten = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,10,*"),
                Margin = new Thickness(0, 10, 0, 0)
            };
            frageInhalt.Children.Add(antworten);

            var jaLoeschen = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(10)
            };
            BindeRessource(jaLoeschen, StyledElement.ThemeProperty, "PsGefahrButton");
            jaLoeschen.Content = new TextExtension("Ja, löschen").ProvideValue(serviceProvider);
            // The command comes from the DataContext of the nearest HandyDispoAnsicht ancestor,
            // not from the card. This binding resolves only once the card sits inside that view,
            // and the button has no command before then.
            jaLoeschen.Bind(Button.CommandProperty, new Binding("DataContext.DringendenWildPlanLoeschenBefehl")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(HandyDispoAnsicht)
                }
            });
            // A Binding with no path passes the card's own DataContext as the parameter, so the
            // view-level command learns which entry to delete.
            jaLoeschen.Bind(Button.CommandParameterProperty, new Binding());
            antworten.Children.Add(jaLoeschen);

            var behalten = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumn(behalten, 2);
            BindeRessource(behalten, StyledElement.ThemeProperty, "PsQuietButton");
            behalten.Content = new TextExtension("Behalten").ProvideValue(serviceProvider);
            // The keep button runs Item.Entferne from the card's data; it does not simply close
            // the question panel.
            behalten.Bind(Button.CommandProperty, new Binding("Item.Entferne"));
            antworten.Children.Add(behalten);

            return kopf;
        }

        /// <summary>
        /// Binds a property to a resource looked up from the control's own position. Built controls
        /// are not yet in a tree, so a one-time lookup here could find nothing. The observable
        /// reports the value once the control is attached and again whenever that resource changes.
        /// </summary>
        private static void BindeRessource(Control control, AvaloniaProperty property, string key)
        {
            control.Bind(property, control.GetResourceObservable(key));
        }
    }
}
