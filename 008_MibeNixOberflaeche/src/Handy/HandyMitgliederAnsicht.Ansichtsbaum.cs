/*
 * Builds the whole visual tree of the phone members view in code. It registers three deferred
 * themes and gives buttons, combo boxes, text boxes and check boxes a minimum touch size of 44.
 * Inside a vertical scroller it then stacks status texts, a requests card, the role and
 * broadcast-message sections and the role list. Nearly every element takes its visibility, text,
 * enabled state or command from a binding to a data-context property by name, so the view keeps no
 * state of its own and follows the bound object as it changes. Themes and brushes come through
 * Ressource, and fixed texts go through SetzeText, which may turn them into bindings.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Spedition;
#nullable enable
namespace MibeNix.Oberflaeche.Handy
{
    public partial class HandyMitgliederAnsicht : UserControl
    {
        /// <summary>
        /// Fills a freshly created view. It is static and takes the service provider so the item
        /// templates and text extensions can use it. All building happens between BeginInit and
        /// EndInit, and the name scope is attached only after EndInit.
        /// </summary>
        private static void Befuellen(IServiceProvider dienste, HandyMitgliederAnsicht ansicht)
        {
            var namensraum = new NameScope();
            ansicht.BeginInit();

            var ressourcen = (ResourceDictionary)ansicht.Resources;
            // Exactly three entries follow, so the capacity grows by three up front.
            ressourcen.EnsureCapacity(ressourcen.Count + 3);
            // AddDeferred stores factories, and each theme is built the first time it is looked
            // up. These keys must be registered before any Thema call uses them, because Ressource
            // throws KeyNotFoundException for an unknown key.
            ressourcen.AddDeferred("Handykarte", _ => Vorlagen.BaueKartenthema(dienste));
            ressourcen.AddDeferred("Klein", _ => Vorlagen.BaueKleinthema(dienste));
            ressourcen.AddDeferred("Feldname", _ => Vorlagen.BaueFeldnamenthema(dienste));

            // Each style applies to every matching control in this view.
            ansicht.Styles.Add(new Style(x => x.OfType<Button>())
            {
                Setters = { new Setter(Layoutable.MinHeightProperty, 44d) }
            });
            ansicht.Styles.Add(new Style(x => x.OfType<ComboBox>())
            {
                Setters = { new Setter(Layoutable.MinHeightProperty, 44d) }
            });
            ansicht.Styles.Add(new Style(x => x.OfType<TextBox>())
            {
                Setters = { new Setter(Layoutable.MinHeightProperty, 44d) }
            });
            // Check boxes also get a minimum width of 44, so the small box has a full-size hit
            // area and not just the label.
            ansicht.Styles.Add(new Style(x => x.OfType<CheckBox>())
            {
                Setters =
                {
                    new Setter(Layoutable.MinHeightProperty, 44d),
                    new Setter(Layoutable.MinWidthProperty, 44d),
                }
            });

            // The bottom margin of 16 leaves space under the role list. Because horizontal
            // scrolling is disabled, the content is held to the viewport width, which lets the
            // TextWrapping settings below take effect.
            var inhalt = new StackPanel { Margin = new Thickness(0, 4, 0, 16) };
            ansicht.Content = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Content = inhalt,
            };

            // Thema returns null when the key exists but holds no ControlTheme, which leaves the
            // default look. Only a missing key throws.
            var keinZugriff = new TextBlock
            {
                Theme = Thema(ansicht, "PsMessname"),
                Margin = new Thickness(4, 4, 0, 8),
                TextWrapping = TextWrapping.Wrap,
            };
            inhalt.Children.Add(keinZugriff);
            // The "!" in the path negates the bool, so this line appears exactly when the other
            // sections bound to DarfSehen stay hidden.
            keinZugriff.Bind(Visual.IsVisibleProperty, new Binding("!DarfSehen"));
            SetzeText(keinZugriff, TextBlock.TextProperty, "Deine Rolle darf die Mitglieder nicht sehen.", dienste);

            var hinweis = new TextBlock
            {
                Theme = Thema(ansicht, "PsError"),
                Margin = new Thickness(4, 0, 0, 8),
                TextWrapping = TextWrapping.Wrap,
            };
            inhalt.Children.Add(hinweis);
            // The error line shows only when Fehler is neither null nor empty, so setting Fehler
            // to null or "" hides it. Meldung below follows the same rule.
            hinweis.Bind(Visual.IsVisibleProperty, new Binding("Fehler") { Converter = StringConverters.IsNotNullOrEmpty });
            hinweis.Bind(TextBlock.TextProperty, new Binding("Fehler"));

            var meldung = new TextBlock
            {
                Theme = Thema(ansicht, "PsBody"),
                Margin = new Thickness(4, 0, 0, 8),
                TextWrapping = TextWrapping.Wrap,
                Foreground = Pinsel(ansicht, "PsBrushFahrt"),
            };
            inhalt.Children.Add(meldung);
            meldung.Bind(Visual.IsVisibleProperty, new Binding("Meldung") { Converter = StringConverters.IsNotNullOrEmpty });
            meldung.Bind(TextBlock.TextProperty, new Binding("Meldung"));

            var anfragenKarte = new Border
            {
                Theme = Thema(ansicht, "Handykarte"),
                Background = Pinsel(ansicht, "PsBrushPauseZart"),
                BorderBrush = Pinsel(ansicht, "PsBrushPauseRand"),
            };
            inhalt.Children.Add(anfragenKarte);
            // The requests card is visible only while HatAnfragen is true, independent of
            // DarfSehen.
            anfragenKarte.Bind(Visual.IsVisibleProperty, new Binding("HatAnfragen"));

            var anfragenInhalt = new StackPanel();
            anfragenKarte.Child = anfragenInhalt;

            var anfragenTitel = new TextBlock
            {
                Theme = Thema(ansicht, "PsLabel"),
                Foreground = Pinsel(ansicht, "PsBrushPause"),
                TextWrapping = TextWrapping.Wrap,
            };
            anfragenInhalt.Children.Add(anfragenTitel);
            SetzeText(anfragenTitel, TextBlock.TextProperty, "Anfragen vom MibeNix-Team", dienste);

            var anfragenErklaerung = new TextBlock
            {
                Theme = Thema(ansicht, "Klein"),
                Margin = new Thickness(0, 4, 0, 6),
            };
            anfragenInhalt.Children.Add(anfragenErklaerung);
            SetzeText(anfragenErklaerung, TextBlock.TextProperty, "Das Team möchte eine Rolle wechseln. Erst wenn ihr annehmt, gilt sie. Ohne Antwort verfällt die Anfrage nach sieben Tagen.", dienste);

            var anfragenListe = new ItemsControl();
            anfragenInhalt.Children.Add(anfragenListe);
            anfragenListe.Bind(ItemsControl.ItemsSourceProperty, new Binding("Anfragen"));
            // The template matches only Rollenwechselanfrage items. Its lambda ignores both
            // arguments and builds a fresh row per item, and that row takes the item as its data
            // context, so the row's own bindings read from that request.
            anfragenListe.ItemTemplate = new FuncDataTemplate<Rollenwechselanfrage>((_, _) => (Control)Vorlagen.BaueAnfragezeile(dienste));

            var rollenBereich = new StackPanel();
            inhalt.Children.Add(rollenBereich);
            // This section and the message section below each depend only on their own flag
            // (DarfVerwalten, DarfMitteilung), not on DarfSehen.
            rollenBereich.Bind(Visual.IsVisibleProperty, new Binding("DarfVerwalten"));
            rollenBereich.Margin = new Thickness(0, 0, 0, 10);

            var neueRolle = new Button
            {
                Theme = Thema(ansicht, "PsQuietButton"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            rollenBereich.Children.Add(neueRolle);
            SetzeText(neueRolle, ContentControl.ContentProperty, "Neue Rolle anlegen", dienste);
            // The negated binding disables the create button while Laedt is true.
            neueRolle.Bind(InputElement.IsEnabledProperty, new Binding("!Laedt"));
            neueRolle.Bind(Button.CommandProperty, new Binding("LegeAnCommand"));

            var reihenfolgeHinweis = new TextBlock
            {
                Theme = Thema(ansicht, "Klein"),
                Margin = new Thickness(4, 6, 0, 0),
            };
            rollenBereich.Children.Add(reihenfolgeHinweis);
            SetzeText(reihenfolgeHinweis, TextBlock.TextProperty, "Die Reihenfolge der Rollen änderst du am PC.", dienste);

            var mitteilungBereich = new StackPanel();
            inhalt.Children.Add(mitteilungBereich);
            mitteilungBereich.Bind(Visual.IsVisibleProperty, new Binding("DarfMitteilung"));
            mitteilungBereich.Margin = new Thickness(0, 0, 0, 10);

            var mitteilungOeffnen = new Button
            {
                Theme = Thema(ansicht, "PsQuietButton"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            mitteilungBereich.Children.Add(mitteilungOeffnen);
            SetzeText(mitteilungOeffnen, ContentControl.ContentProperty, "Mitteilung an alle", dienste);
            // The open button and the card below bind to the same flag in opposite sense, so
            // exactly one of them is visible. MitteilungOffen false shows the button, and true
            // shows the form.
            mitteilungOeffnen.Bind(Visual.IsVisibleProperty, new Binding("!MitteilungOffen"));
            mitteilungOeffnen.Bind(Button.CommandProperty, new Binding("OeffneMitteilungCommand"));

            var mitteilungKarte = new Border
            {
                Theme = Thema(ansicht, "Handykarte"),
                Margin = new Thickness(0),
            };
            mitteilungBereich.Children.Add(mitteilungKarte);
            mitteilungKarte.Bind(Visual.IsVisibleProperty, new Binding("MitteilungOffen"));

            var mitteilungInhalt = new StackPanel();
            mitteilungKarte.Child = mitteilungInhalt;

            var mitteilungTitel = new TextBlock { Theme = Thema(ansicht, "PsLabel") };
            mitteilungInhalt.Children.Add(mitteilungTitel);
            SetzeText(mitteilungTitel, TextBlock.TextProperty, "Mitteilung an alle", dienste);

            var titelName = new TextBlock { Theme = Thema(ansicht, "Feldname") };
            mitteilungInhalt.Children.Add(titelName);
            SetzeText(titelName, TextBlock.TextProperty, "Titel", dienste);

            // MaxLength limits typed input to 80 characters here and to 1000 in the text field.
            // The two-way bindings write edits back to MitteilungTitel and MitteilungText.
            var titelFeld = new TextBox
            {
                Theme = Thema(ansicht, "PsTextBox"),
                MaxLength = 80,
            };
            mitteilungInhalt.Children.Add(titelFeld);
            titelFeld.Bind(TextBox.TextProperty, new Binding("MitteilungTitel") { Mode = BindingMode.TwoWay });

            var textName = new TextBlock { Theme = Thema(ansicht, "Feldname") };
            mitteilungInhalt.Children.Add(textName);
            SetzeText(textName, TextBlock.TextProperty, "Text", dienste);

            var textFeld = new TextBox
            {
                Theme = Thema(ansicht, "PsTextBox"),
                Height = 110,
                Padding = new Thickness(10, 8, 10, 8),
                MaxLength = 1000,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
            };
            mitteilungInhalt.Children.Add(textFeld);
            // The attached scroll-bar setting and top alignment make the fixed-height, multi-line
            // field scroll inside itself. Its text also starts at the top instead of being centred
            // vertically.
            ScrollViewer.SetVerticalScrollBarVisibility(textFeld, ScrollBarVisibility.Auto);
            textFeld.VerticalContentAlignment = VerticalAlignment.Top;
            textFeld.Bind(TextBox.TextProperty, new Binding("MitteilungText") { Mode = BindingMode.TwoWay });

            var mitteilungFehler = new TextBlock
            {
                Theme = Thema(ansicht, "PsError"),
                Margin = new Thickness(0, 8, 0, 0),
                TextWrapping = TextWrapping.Wrap,
            };
            mitteilungInhalt.Children.Add(mitteilungFehler);
            // The message form shows its own error separately from the page-wide Fehler line,
            // under the same null-or-empty rule.
            mitteilungFehler.Bind(Visual.IsVisibleProperty, new Binding("MitteilungFehler") { Converter = StringConverters.IsNotNullOrEmpty });
            mitteilungFehler.Bind(TextBlock.TextProperty, new Binding("MitteilungFehler"));

            // "*,10,*" splits the row into two equal halves with a 10-unit gap. Senden stays in
            // column 0 by default, and Abbrechen is moved to column 2.
            var knopfleiste = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,10,*"),
                Margin = new Thickness(0, 10, 0, 0),
            };
            mitteilungInhalt.Children.Add(knopfleiste);

            var senden = new Button
            {
                Theme = Thema(ansicht, "PsPrimaryButton"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            knopfleiste.Children.Add(senden);
            SetzeText(senden, ContentControl.ContentProperty, "Senden", dienste);
            // Senden is disabled while MitteilungSendet is true, so tapping it again during a send
            // has no effect. Abbrechen has no such gate.
            senden.Bind(InputElement.IsEnabledProperty, new Binding("!MitteilungSendet"));
            senden.Bind(Button.CommandProperty, new Binding("SendeMitteilungCommand"));

            var abbrechen = new Button();
            knopfleiste.Children.Add(abbrechen);
            Grid.SetColumn(abbrechen, 2);
            abbrechen.Theme = Thema(ansicht, "PsQuietButton");
            abbrechen.HorizontalAlignment = HorizontalAlignment.Stretch;
            abbrechen.HorizontalContentAlignment = HorizontalAlignment.Center;
            SetzeText(abbrechen, ContentControl.ContentProperty, "Abbrechen", dienste);
            abbrechen.Bind(Button.CommandProperty, new Binding("BrichMitteilungAbCommand"));

            var keineRollen = new TextBlock
            {
                Theme = Thema(ansicht, "PsMessname"),
                Margin = new Thickness(4, 4, 0, 8),
                TextWrapping = TextWrapping.Wrap,
            };
            inhalt.Children.Add(keineRollen);
            SetzeText(keineRollen, TextBlock.TextProperty, "Gerade sind keine Rollen geladen. Tippe oben noch einmal auf Mitglieder.", dienste);
            // Shown only when all three inputs are true. For example, with DarfSehen true,
            // Laedt false and Karten.Count 0, the negated count is true and the hint shows.
            // With Count 3 it is false and the hint stays hidden.
            keineRollen.Bind(Visual.IsVisibleProperty, new MultiBinding
            {
                Converter = BoolConverters.And,
                Bindings =
                {
                    new Binding("DarfSehen"),
                    new Binding("!Laedt"),
                    new Binding("!Karten.Count"),
                },
            });

            var rollenListe = new ItemsControl();
            inhalt.Children.Add(rollenListe);
            // The same Karten collection drives the empty-list hint above through its Count. Each
            // card is built per RollenkarteViewModel by BaueRollenkarte.
            rollenListe.Bind(ItemsControl.ItemsSourceProperty, new Binding("Karten"));
            rollenListe.ItemTemplate = new FuncDataTemplate<RollenkarteViewModel>((_, _) => (Control)Vorlagen.BaueRollenkarte(dienste));

            // This closes the BeginInit at the top. The name scope is set on the view and
            // completed only after that.
            ansicht.EndInit();
            NameScope.SetNameScope(ansicht, namensraum);
            namensraum.Complete();
        }

        /// <summary>
        /// Looks in the view first and asks Application.Current only when the view does not find
        /// the key. For example, a key absent from the view is looked up in the application. If no
        /// application exists, or it lacks the key too, a KeyNotFoundException naming the key is
        /// thrown, and building the view fails.
        /// </summary>
        private static object? Ressource(HandyMitgliederAnsicht ansicht, string schluessel)
        {
            if (ansicht.TryFindResource(schluessel, out var wert))
                return wert;
            if (Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out wert))
                return wert;
            throw new KeyNotFoundException($"Static resource '{schluessel}' not found.");
        }

        /// <summary>
        /// The as-cast turns a resource of the wrong type into null rather than an exception. So a
        /// missing key fails loudly, but a mismatched type silently yields a null theme.
        /// </summary>
        private static ControlTheme? Thema(HandyMitgliederAnsicht ansicht, string schluessel)
            => Ressource(ansicht, schluessel) as ControlTheme;

        /// <summary>
        /// Same pattern as Thema: a found resource that is not an IBrush gives null, and the
        /// control then keeps its default brush.
        /// </summary>
        private static IBrush? Pinsel(HandyMitgliederAnsicht ansicht, string schluessel)
            => Ressource(ansicht, schluessel) as IBrush;

        /// <summary>
        /// Passes the given text to TextExtension and applies whatever ProvideValue returns. A
        /// BindingBase is attached with Bind, so the shown text can change later through that
        /// binding. Any other value is set once with SetValue.
        /// </summary>
        private static void SetzeText(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string text, IServiceProvider dienste)
        {
            var wert = new TextExtension(text).ProvideValue(dienste);
            if (wert is BindingBase bindung)
                ziel.Bind(eigenschaft, bindung);
            else
                ziel.SetValue(eigenschaft, wert);
        }
    }
}
