/*
 * Builds the complete visual tree of an experience-points and badge-appearance page in code,
 * directly onto an existing view, with no markup. Aufbauen first gives the view its own resource
 * dictionary and class-based styles, then stacks the page: a tile row, a two-column grid with an
 * appearance card and an XP-sources card, a rewards card and a recent-entries card. Almost every
 * value is bound by property path to the DataContext the view inherits, so the view model supplies
 * the content and flags. Item lists get their panels and item templates from separate builder
 * methods, each passed the same service provider. The fixed texts go through TextZuweisen.
 */
namespace MibeNix.Oberflaeche.Bereiche.Spedition {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Shapes;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using Avalonia.Styling;
    using MibeNix.Spedition;

    public partial class SpeditionsxpAnsicht : UserControl {
        
        /// <summary>
        /// Fills the passed view in place and returns nothing. The order of steps matters: the
        /// resource dictionary is assigned before any style, theme or template is looked up.
        /// Lookups through Ressource can then find keys from the merged GemeinsameRessourcen and
        /// the deferred entries on the view itself. If resources were assigned later, those lookups
        /// would reach only Application.Current and could come back empty.
        /// </summary>
        private static void Aufbauen(System.IServiceProvider dienste, SpeditionsxpAnsicht ansicht) {
            // Looks on the view first, which covers the dictionary assigned below. Only if that
            // fails does it ask the running application. When there is no current application, the
            // null-conditional makes the result null.
            object? Ressource(string schluessel) =>
                ansicht.TryFindResource(schluessel, out var wert) ? wert : Application.Current?.FindResource(schluessel);

            // The 'as' cast turns a missing key or a value of another type into null rather than
            // throwing, so a control built with it keeps its default theme.
            ControlTheme? Thema(string schluessel) => Ressource(schluessel) as ControlTheme;

            // Same pattern as Thema. A missing or non-brush resource yields null, and the property
            // it is assigned to is then simply left without a brush.
            IBrush? Pinsel(string schluessel) => Ressource(schluessel) as IBrush;

            // No Source is given, so every binding made with this helper resolves against the
            // DataContext of the control it is set on, inherited from the view.
            // BindingMode.Default leaves the direction to the target property's own default.
            static BindingBase Bindung(string pfad, BindingMode modus = BindingMode.Default) => new Binding(pfad) { Mode = modus };

            // Creates a new TextExtension for each call and asks it for a value with the view's
            // service provider. If the extension hands back a binding, the target is bound so that
            // later changes reach it. Any other result is stored once with SetValue.
            void TextZuweisen(AvaloniaObject ziel, AvaloniaProperty eigenschaft, string text) {
                var wert = new Bausteine.TextExtension(text).ProvideValue(dienste);
                if (wert is BindingBase bindung) {
                    ziel.Bind(eigenschaft, bindung);
                }
                else {
                    ziel.SetValue(eigenschaft, wert);
                }
            }

            // Alpha is zero, so the background is invisible. Unlike a null background, a
            // transparent brush still makes the view's whole area hit-testable for pointer input.
            ansicht.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);

            // Each call gets a fresh dictionary, so views built this way do not share entries
            // through it.
            var ressourcen = new ResourceDictionary();
            // Shared keys come in as a merged dictionary. Entries added directly to this
            // dictionary are checked before the merged ones.
            ressourcen.MergedDictionaries.Add(GemeinsameRessourcen(dienste));
            // Each deferred factory runs only when its key is first looked up, and the result is
            // then kept. Here that happens when the item controls below ask for Sperrzeile,
            // Rahmenwahl, Namensfarbwahl and the others by key.
            ressourcen.AddDeferred("Sperrzeile", d => SperrzeileBauen(d));
            ressourcen.AddDeferred("Rahmenwahl", d => RahmenwahlBauen(d));
            ressourcen.AddDeferred("Namensfarbwahl", d => NamensfarbwahlBauen(d));
            ressourcen.AddDeferred("Akzentwahl", d => AkzentwahlBauen(d));
            ressourcen.AddDeferred("Symbolwahl", d => SymbolwahlBauen(d));
            ressourcen.AddDeferred("Stilwahl", d => StilwahlBauen(d));
            ansicht.Resources = ressourcen;

            // The brush is fetched once while the style is built and stored as a fixed value in
            // the setter. Swapping the resource afterwards does not change the fill of existing
            // ellipses.
            ansicht.Styles.Add(new Style(x => x.OfType<Ellipse>().Class("textfarbe")) {
                Setters = { new Setter(Shape.FillProperty, Ressource("PsBrushTextPrimary")) }
            });
            ansicht.Styles.Add(new Style(x => x.OfType<Ellipse>().Class("akzentfarbe")) {
                Setters = { new Setter(Shape.FillProperty, Ressource("PsBrushAccent")) }
            });
            ansicht.Styles.Add(new Style(x => x.OfType<Path>().Class("symbolform")) {
                Setters = { new Setter(Shape.FillProperty, Ressource("PsBrushTextPrimary")) }
            });
            // Added after the plain symbolform style and with a second class in the selector. A
            // Path carrying both symbolform and gewaehlt therefore gets the brighter accent fill.
            ansicht.Styles.Add(new Style(x => x.OfType<Path>().Class("symbolform").Class("gewaehlt")) {
                Setters = { new Setter(Shape.FillProperty, Ressource("PsBrushAccentBright")) }
            });
            // Base look shared by both free colour choices. The gewaehlt and gesperrt styles that
            // follow only change the border brush or the opacity on top of it. All three selectors
            // need the freiwahl class.
            ansicht.Styles.Add(new Style(x => x.OfType<Border>().Class("freiwahl")) {
                Setters = {
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 8)),
                    new Setter(Decorator.PaddingProperty, new Thickness(10, 6, 10, 6)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Top),
                    new Setter(Border.BorderBrushProperty, Ressource("PsBrushBorder")),
                    new Setter(Border.BackgroundProperty, Ressource("PsBrushAbteilung"))
                }
            });
            ansicht.Styles.Add(new Style(x => x.OfType<Border>().Class("freiwahl").Class("gewaehlt")) {
                Setters = { new Setter(Border.BorderBrushProperty, Ressource("PsBrushAccent")) }
            });
            // Only lowers opacity: a locked free choice still receives input unless its picker's
            // IsEnabled binding turns it off.
            ansicht.Styles.Add(new Style(x => x.OfType<Border>().Class("freiwahl").Class("gesperrt")) {
                Setters = { new Setter(Visual.OpacityProperty, 0.42) }
            });

            // The page stacks its parts vertically in the order they are added: tiles, then the
            // two-card grid, then rewards, then entries.
            var seite = new StackPanel();
            ansicht.Content = seite;

            // Kacheln oben
            var kacheln = new ItemsControl {
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)KachelflaecheBauen(dienste)),
                ItemTemplate = new FuncDataTemplate<Xpkachel>((_, _) => (Control)KachelBauen(dienste))
            };
            // The tiles at the top take their items from Kacheln, while each tile is built by
            // KachelBauen as a Xpkachel template.
            kacheln.Bind(ItemsControl.ItemsSourceProperty, Bindung("Kacheln"));
            // The (Panel) and (Control) casts in these templates throw InvalidCastException if a
            // builder returns another type. The item template applies to Xpkachel items.
            seite.Children.Add(kacheln);

            // Column 0 takes 1.6 star parts, column 1 is a fixed 14-pixel gap and column 2 takes
            // one part. At 534 pixels, 520 remain after the gap, and 520 / 2.6 = 200 per part, so
            // the columns get 320 and 200.
            var raster = new Grid {
                Margin = new Thickness(0, 14, 0, 0),
                ColumnDefinitions = new ColumnDefinitions("1.6*,14,*")
            };
            seite.Children.Add(raster);

            // Karte: Aussehen
            var gestaltungskarte = new Border { Theme = Thema("XpKarte"), VerticalAlignment = VerticalAlignment.Top };
            Grid.SetColumn(gestaltungskarte, 0);
            raster.Children.Add(gestaltungskarte);
            var gestaltung = new StackPanel();
            gestaltungskarte.Child = gestaltung;

            // In a DockPanel the order of children counts. The title box is added first and docked
            // right. The text stack added last fills the remaining width because the last child
            // fills by default.
            var kopf = new DockPanel();
            gestaltung.Children.Add(kopf);
            var titelkasten = new Border {
                Theme = Thema("XpKasten"),
                VerticalAlignment = VerticalAlignment.Top,
                BorderBrush = Pinsel("PsBrushAccent")
            };
            DockPanel.SetDock(titelkasten, Dock.Right);
            kopf.Children.Add(titelkasten);
            var titel = new TextBlock { Theme = Thema("XpEtikett"), Foreground = Pinsel("PsBrushAccentBright") };
            // Rollenchip is bound rather than assigned, so the label in the accent-bordered box
            // follows changes on the view model.
            titel.Bind(TextBlock.TextProperty, Bindung("Rollenchip"));
            titelkasten.Child = titel;
            var kopftexte = new StackPanel();
            kopf.Children.Add(kopftexte);
            var ueberschrift = new TextBlock { Theme = Thema("XpKartentitel") };
            // Fixed heading text, so it goes through TextZuweisen and may arrive as a binding or
            // as a plain value.
            TextZuweisen(ueberschrift, TextBlock.TextProperty, "Aussehen");
            kopftexte.Children.Add(ueberschrift);
            var beschreibung = new TextBlock {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(0, 2, 12, 0),
                TextWrapping = TextWrapping.Wrap
            };
            TextZuweisen(beschreibung, TextBlock.TextProperty, "Rahmen, Farben, Symbol, Slogan und Stil des Ausweises. Gesperrtes schaltest du mit Level frei.");
            kopftexte.Children.Add(beschreibung);

            // This notice box uses the PsBrushPause brush for both its border and its text,
            // separating it from the other boxes on the card.
            var weisungsrand = new Border {
                Margin = new Thickness(0, 12, 0, 0),
                Padding = new Thickness(12, 9, 12, 9),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1),
                BorderBrush = Pinsel("PsBrushPause"),
                Background = Pinsel("PsBrushAbteilung")
            };
            // The notice border is shown only while NurAnsehen is true; its text comes from
            // Ansehenhinweis.
            weisungsrand.Bind(Visual.IsVisibleProperty, Bindung("NurAnsehen"));
            gestaltung.Children.Add(weisungsrand);
            var weisung = new TextBlock {
                Theme = Thema("PsMessname"),
                TextWrapping = TextWrapping.Wrap,
                Foreground = Pinsel("PsBrushPause")
            };
            weisung.Bind(TextBlock.TextProperty, Bindung("Ansehenhinweis"));
            weisungsrand.Child = weisung;

            // Logo-Rahmen
            var rahmentitel = new TextBlock { Theme = Thema("XpAbschnitt"), Margin = new Thickness(0, 16, 0, 8) };
            TextZuweisen(rahmentitel, TextBlock.TextProperty, "Logo-Rahmen");
            gestaltung.Children.Add(rahmentitel);
            // The Rahmenwahl lookup runs right here, which triggers the deferred factory. If the
            // result is not an IDataTemplate, the 'as' cast leaves ItemTemplate null.
            var rahmen = new ItemsControl {
                ItemTemplate = Ressource("Rahmenwahl") as IDataTemplate,
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)RahmenflaecheBauen(dienste))
            };
            // Frames come from Rahmenoptionen and are laid out on the panel RahmenflaecheBauen
            // creates.
            rahmen.Bind(ItemsControl.ItemsSourceProperty, Bindung("Rahmenoptionen"));
            gestaltung.Children.Add(rahmen);

            // Namensfarbe
            var namensfarbtitel = new TextBlock { Theme = Thema("XpAbschnitt"), Margin = new Thickness(0, 8, 0, 8) };
            TextZuweisen(namensfarbtitel, TextBlock.TextProperty, "Namensfarbe");
            gestaltung.Children.Add(namensfarbtitel);
            // The preset colours and the free choice share one WrapPanel. The free-colour border
            // is added after the preset list, so it follows the presets and wraps to the next row
            // when the width runs out.
            var namensfarben = new WrapPanel();
            gestaltung.Children.Add(namensfarben);
            var namensfarbwahl = new ItemsControl {
                ItemTemplate = Ressource("Namensfarbwahl") as IDataTemplate,
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)NamensfarbflaecheBauen(dienste))
            };
            // Preset name colours come from Farboptionen; each item is drawn by the deferred
            // Namensfarbwahl template.
            namensfarbwahl.Bind(ItemsControl.ItemsSourceProperty, Bindung("Farboptionen"));
            namensfarben.Children.Add(namensfarbwahl);

            var freieNamensfarbe = new Border();
            // The freiwahl class is set once and never removed. Without it, the gewaehlt and
            // gesperrt class bindings below would match no style, since each of those selectors
            // also requires freiwahl.
            freieNamensfarbe.Classes.Add("freiwahl");
            // These bindings resolve against the same DataContext as the page, not against a list
            // item, so NamensfarbeFreiGewaehlt, NamensfarbeFreiGesperrt and FreieNamensfarbe must exist on the page's view model.
            freieNamensfarbe.BindClass("gewaehlt", Bindung("NamensfarbeFreiGewaehlt"), null);
            freieNamensfarbe.BindClass("gesperrt", Bindung("NamensfarbeFreiGesperrt"), null);
            namensfarben.Children.Add(freieNamensfarbe);
            var namensfarbzeile = new StackPanel { Orientation = Orientation.Horizontal };
            freieNamensfarbe.Child = namensfarbzeile;
            var namensfarbwaehler = new Bausteine.Farbwaehler { VerticalAlignment = VerticalAlignment.Center };
            // TwoWay, so a colour chosen in the picker writes FreieNamensfarbe back. IsEnabled is bound
            // separately to NamensfarbeFreiBedienbar, so the picker can be enabled or disabled independently
            // of the gesperrt class.
            namensfarbwaehler.Bind(Bausteine.Farbwaehler.FarbeProperty, Bindung("FreieNamensfarbe", BindingMode.TwoWay));
            namensfarbwaehler.Bind(InputElement.IsEnabledProperty, Bindung("NamensfarbeFreiBedienbar"));
            namensfarbzeile.Children.Add(namensfarbwaehler);
            var namensfarbtexte = new StackPanel { Margin = new Thickness(8, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
            namensfarbzeile.Children.Add(namensfarbtexte);
            var freieFarbeText = new TextBlock { Theme = Thema("PsMessname"), FontSize = 12 };
            TextZuweisen(freieFarbeText, TextBlock.TextProperty, "Freie Farbe");
            namensfarbtexte.Children.Add(freieFarbeText);
            // Shows NamensfarbeFreiAb in a slightly smaller font than the Freie Farbe label above
            // it.
            var farbcode = new TextBlock { Theme = Thema("PsMessname"), FontSize = 11 };
            farbcode.Bind(TextBlock.TextProperty, Bindung("NamensfarbeFreiAb"));
            // The unlock level is visible exactly when NamensfarbeFreiGesperrt is true; the freiwahl border is
            // dimmed under the same condition.
            farbcode.Bind(Visual.IsVisibleProperty, Bindung("NamensfarbeFreiGesperrt"));
            namensfarbtexte.Children.Add(farbcode);

            // Akzentfarbe
            var akzentkopf = new DockPanel { Margin = new Thickness(0, 8, 0, 8) };
            gestaltung.Children.Add(akzentkopf);
            var akzenttitel = new TextBlock { Theme = Thema("XpAbschnitt") };
            TextZuweisen(akzenttitel, TextBlock.TextProperty, "Akzentfarbe");
            akzentkopf.Children.Add(akzenttitel);
            var akzentkasten = new Border {
                Theme = Thema("XpKasten"),
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // The box showing AkzentfarbeAb appears only while AkzentfarbeGesperrt is true.
            akzentkasten.Bind(Visual.IsVisibleProperty, Bindung("AkzentfarbeGesperrt"));
            akzentkopf.Children.Add(akzentkasten);
            var akzentvorschau = new TextBlock { Theme = Thema("XpEtikett") };
            akzentvorschau.Bind(TextBlock.TextProperty, Bindung("AkzentfarbeAb"));
            akzentkasten.Child = akzentvorschau;

            var akzente = new WrapPanel();
            gestaltung.Children.Add(akzente);
            var akzentwahl = new ItemsControl {
                ItemTemplate = Ressource("Akzentwahl") as IDataTemplate,
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)AkzentflaecheBauen(dienste))
            };
            // Preset accents come from Akzentoptionen. As with name colours, the free-choice
            // border is added to the same WrapPanel after this list.
            akzentwahl.Bind(ItemsControl.ItemsSourceProperty, Bindung("Akzentoptionen"));
            akzente.Children.Add(akzentwahl);

            var freierAkzent = new Border();
            // Needed for the same reason as on the name-colour border: the selected and locked
            // styles only match Borders that also carry freiwahl.
            freierAkzent.Classes.Add("freiwahl");
            freierAkzent.BindClass("gewaehlt", Bindung("AkzentfarbeFreiGewaehlt"), null);
            // The gesperrt class follows AkzentfarbeGesperrt, the same property that shows the accent
            // unlock box. Input on the picker is governed separately by AkzentfarbeBedienbar.
            freierAkzent.BindClass("gesperrt", Bindung("AkzentfarbeGesperrt"), null);
            akzente.Children.Add(freierAkzent);
            var akzentzeile = new StackPanel { Orientation = Orientation.Horizontal };
            freierAkzent.Child = akzentzeile;
            var akzentwaehler = new Bausteine.Farbwaehler { VerticalAlignment = VerticalAlignment.Center };
            // Writes back to FreieAkzentfarbe, a property separate from the name colour's FreieNamensfarbe.
            akzentwaehler.Bind(Bausteine.Farbwaehler.FarbeProperty, Bindung("FreieAkzentfarbe", BindingMode.TwoWay));
            akzentwaehler.Bind(InputElement.IsEnabledProperty, Bindung("AkzentfarbeBedienbar"));
            akzentzeile.Children.Add(akzentwaehler);
            var freierAkzentText = new TextBlock {
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Theme = Thema("PsMessname"),
                FontSize = 12
            };
            TextZuweisen(freierAkzentText, TextBlock.TextProperty, "Freie Farbe");
            akzentzeile.Children.Add(freierAkzentText);

            // Symbol
            var symbolkopf = new DockPanel { Margin = new Thickness(0, 8, 0, 8) };
            gestaltung.Children.Add(symbolkopf);
            var symboltitel = new TextBlock { Theme = Thema("XpAbschnitt") };
            TextZuweisen(symboltitel, TextBlock.TextProperty, "Symbol hinter dem Namen");
            symbolkopf.Children.Add(symboltitel);
            var symbolname = new TextBlock {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // SymbolHinweis fills the text beside the section title; it is bound, so it changes
            // with the current selection on the view model.
            symbolname.Bind(TextBlock.TextProperty, Bindung("SymbolHinweis"));
            symbolkopf.Children.Add(symbolname);
            var symbole = new ItemsControl {
                ItemTemplate = Ressource("Symbolwahl") as IDataTemplate,
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)SymbolflaecheBauen(dienste))
            };
            // Symbols come from Symboloptionen. Selected items depend on the symbolform and
            // gewaehlt classes, whose fills are set by the styles above.
            symbole.Bind(ItemsControl.ItemsSourceProperty, Bindung("Symboloptionen"));
            gestaltung.Children.Add(symbole);

            // Slogan
            var slogankopf = new DockPanel { Margin = new Thickness(0, 8, 0, 8) };
            gestaltung.Children.Add(slogankopf);
            var slogantitel = new TextBlock { Theme = Thema("XpAbschnitt") };
            TextZuweisen(slogantitel, TextBlock.TextProperty, "Slogan im Ausweis");
            slogankopf.Children.Add(slogantitel);
            var slogankasten = new Border {
                Theme = Thema("XpKasten"),
                Margin = new Thickness(8, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left
            };
            // The locked box and the hint text use two separate flags, SloganGesperrt and
            // SloganFrei. Whether both can show at once depends only on those view-model values.
            slogankasten.Bind(Visual.IsVisibleProperty, Bindung("SloganGesperrt"));
            slogankopf.Children.Add(slogankasten);
            var sloganvorschau = new TextBlock { Theme = Thema("XpEtikett") };
            sloganvorschau.Bind(TextBlock.TextProperty, Bindung("SloganAb"));
            slogankasten.Child = sloganvorschau;
            var sloganhinweis = new TextBlock {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            sloganhinweis.Bind(TextBlock.TextProperty, Bindung("SloganHinweis"));
            sloganhinweis.Bind(Visual.IsVisibleProperty, Bindung("SloganFrei"));
            slogankopf.Children.Add(sloganhinweis);

            // The counter is added first and docked right. The text box, added last, fills the
            // remaining width.
            var sloganeingabe = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            gestaltung.Children.Add(sloganeingabe);
            var sloganzeichen = new TextBlock {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(10, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // Docking right keeps the counter at the far edge, whatever width the text box ends up
            // with.
            DockPanel.SetDock(sloganzeichen, Dock.Right);
            sloganzeichen.Bind(TextBlock.TextProperty, Bindung("SloganZaehler"));
            sloganeingabe.Children.Add(sloganzeichen);
            var sloganfeld = new TextBox { Theme = Thema("PsTextBox") };
            // MaxLength comes from SloganLaenge, so the limit can change with the level. A value
            // of 0 means no length limit in an Avalonia TextBox.
            sloganfeld.Bind(TextBox.MaxLengthProperty, Bindung("SloganLaenge"));
            // Editing is switched by SloganBearbeitbar, independent of the lock box and hint
            // visibility above.
            sloganfeld.Bind(InputElement.IsEnabledProperty, Bindung("SloganBearbeitbar"));
            // TwoWay, so typing updates Slogan directly. The character counter shown beside the
            // box is a separate SloganZaehler property.
            sloganfeld.Bind(TextBox.TextProperty, Bindung("Slogan", BindingMode.TwoWay));
            sloganeingabe.Children.Add(sloganfeld);

            // Ausweis-Stil
            var stiltitel = new TextBlock { Theme = Thema("XpAbschnitt"), Margin = new Thickness(0, 8, 0, 8) };
            TextZuweisen(stiltitel, TextBlock.TextProperty, "Ausweis-Stil");
            gestaltung.Children.Add(stiltitel);
            var stile = new ItemsControl {
                ItemTemplate = Ressource("Stilwahl") as IDataTemplate,
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)StilflaecheBauen(dienste))
            };
            // The items bind to Stiloptionen; Stilwahl is the resource key of their template.
            stile.Bind(ItemsControl.ItemsSourceProperty, Bindung("Stiloptionen"));
            gestaltung.Children.Add(stile);

            // Fusszeile mit Speichern und Verwerfen
            var fussrand = new Border {
                Margin = new Thickness(0, 10, 0, 0),
                Padding = new Thickness(0, 14, 0, 0),
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = Pinsel("PsBrushBorder")
            };
            // A top-only 1-pixel border draws a separator line above the footer.
            gestaltung.Children.Add(fussrand);
            var fuss = new DockPanel();
            fussrand.Child = fuss;
            // The buttons are docked right before the feedback stack is added, so the messages
            // take the width left of the buttons.
            var knoepfe = new StackPanel { Orientation = Orientation.Horizontal };
            DockPanel.SetDock(knoepfe, Dock.Right);
            fuss.Children.Add(knoepfe);
            var verwerfen = new Button {
                Theme = Thema("PsQuietButton"),
                Padding = new Thickness(14, 8, 14, 8),
                FontSize = 12
            };
            // The caption goes into Content, so the button shows it as text or through a binding,
            // depending on what TextZuweisen gets.
            TextZuweisen(verwerfen, ContentControl.ContentProperty, "Verwerfen");
            // Bound commands also control whether the button is enabled, through the command's
            // CanExecute.
            verwerfen.Bind(Button.CommandProperty, Bindung("VerwirfCommand"));
            knoepfe.Children.Add(verwerfen);
            var speichern = new Button {
                Theme = Thema("PsPrimaryButton"),
                Margin = new Thickness(10, 0, 0, 0),
                Padding = new Thickness(16, 8, 16, 8)
            };
            TextZuweisen(speichern, ContentControl.ContentProperty, "Speichern");
            speichern.Bind(Button.CommandProperty, Bindung("SpeichereCommand"));
            knoepfe.Children.Add(speichern);

            // Meldung, Fehler and Speicherinfo are stacked in this order. An empty string still leaves
            // its TextBlock in the panel.
            var rueckmeldungen = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            fuss.Children.Add(rueckmeldungen);
            var meldung = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
            meldung.Bind(TextBlock.TextProperty, Bindung("Meldung"));
            rueckmeldungen.Children.Add(meldung);
            var fehler = new TextBlock { Theme = Thema("PsError"), TextWrapping = TextWrapping.Wrap };
            fehler.Bind(TextBlock.TextProperty, Bindung("Fehler"));
            rueckmeldungen.Children.Add(fehler);
            var status = new TextBlock {
                Theme = Thema("PsStatus"),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12,
                Foreground = Pinsel("PsBrushFahrt")
            };
            status.Bind(TextBlock.TextProperty, Bindung("Speicherinfo"));
            rueckmeldungen.Children.Add(status);

            // Karte: Woher kommen die XP
            var quellenkarte = new Border { Theme = Thema("XpKarte"), VerticalAlignment = VerticalAlignment.Top };
            // Column 2 is the narrower star column. Column 1 stays empty as the fixed gap.
            Grid.SetColumn(quellenkarte, 2);
            raster.Children.Add(quellenkarte);
            var quellenspalte = new StackPanel();
            quellenkarte.Child = quellenspalte;
            var quellentitel = new TextBlock { Theme = Thema("XpKartentitel") };
            TextZuweisen(quellentitel, TextBlock.TextProperty, "Woher kommen die XP");
            quellenspalte.Children.Add(quellentitel);
            var quellenhinweis = new TextBlock {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(0, 2, 0, 10),
                TextWrapping = TextWrapping.Wrap
            };
            // Unlike the card titles, this sub-line is a bound value from QuellenUnter rather than
            // fixed text.
            quellenhinweis.Bind(TextBlock.TextProperty, Bindung("QuellenUnter"));
            quellenspalte.Children.Add(quellenhinweis);
            var quellen = new ItemsControl {
                ItemTemplate = new FuncDataTemplate<Xpquelle>((_, _) => (Control)QuelleBauen(dienste))
            };
            // No ItemsPanel is set here, so sources are listed with the ItemsControl's default
            // vertical panel. The template builds only items of type Xpquelle.
            quellen.Bind(ItemsControl.ItemsSourceProperty, Bindung("Quellen"));
            quellenspalte.Children.Add(quellen);

            // Karte: Belohnungen
            var belohnungskarte = new Border { Margin = new Thickness(0, 14, 0, 0), Theme = Thema("XpKarte") };
            seite.Children.Add(belohnungskarte);
            var belohnungen = new StackPanel();
            belohnungskarte.Child = belohnungen;
            var belohnungskopf = new DockPanel();
            belohnungen.Children.Add(belohnungskopf);
            var levelkasten = new Border {
                Theme = Thema("XpKasten"),
                VerticalAlignment = VerticalAlignment.Top,
                BorderBrush = Pinsel("XpErreichtRand")
            };
            DockPanel.SetDock(levelkasten, Dock.Right);
            belohnungskopf.Children.Add(levelkasten);
            var levelstand = new TextBlock { Theme = Thema("XpEtikett"), Foreground = Pinsel("PsBrushFahrt") };
            // Freigeschaltetchip is shown in the green PsBrushFahrt colour inside a box bordered
            // with XpErreichtRand.
            levelstand.Bind(TextBlock.TextProperty, Bindung("Freigeschaltetchip"));
            levelkasten.Child = levelstand;
            var belohnungstexte = new StackPanel();
            belohnungskopf.Children.Add(belohnungstexte);
            var belohnungstitel = new TextBlock { Theme = Thema("XpKartentitel") };
            TextZuweisen(belohnungstitel, TextBlock.TextProperty, "Belohnungen von Level 1 bis 100");
            belohnungstexte.Children.Add(belohnungstitel);
            var belohnungsbeschreibung = new TextBlock {
                Theme = Thema("PsMessname"),
                Margin = new Thickness(0, 2, 12, 0),
                TextWrapping = TextWrapping.Wrap
            };
            TextZuweisen(belohnungsbeschreibung, TextBlock.TextProperty, "Erreichtes ist grün, die nächste Belohnung ist hervorgehoben. Freigeschaltetes geht nie wieder verloren.");
            belohnungstexte.Children.Add(belohnungsbeschreibung);

            var zellen = new ItemsControl {
                Margin = new Thickness(0, 12, 0, 0),
                ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)ZellenflaecheBauen(dienste)),
                ItemTemplate = new FuncDataTemplate<Xpzelle>((_, _) => (Control)ZelleBauen(dienste))
            };
            // Reward cells come from Zellen, one control per Xpzelle item, on the panel
            // ZellenflaecheBauen creates.
            zellen.Bind(ItemsControl.ItemsSourceProperty, Bindung("Zellen"));
            belohnungen.Children.Add(zellen);

            var naechsteBelohnungRand = new Border {
                Margin = new Thickness(0, 10, 0, 12),
                Padding = new Thickness(12, 8, 12, 8),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1),
                BorderBrush = Pinsel("PsBrushBorder"),
                Background = Pinsel("PsBrushAbteilung")
            };
            belohnungen.Children.Add(naechsteBelohnungRand);
            var naechsteBelohnung = new WrapPanel();
            naechsteBelohnungRand.Child = naechsteBelohnung;
            var belohnungsname = new TextBlock {
                Theme = Thema("PsMessname"),
                Foreground = Pinsel("PsBrushTextPrimary"),
                FontWeight = FontWeight.SemiBold
            };
            // Name, separator and text sit in one WrapPanel, so a long FokusInhalt can push the
            // later boxes onto a new row.
            belohnungsname.Bind(TextBlock.TextProperty, Bindung("FokusKopf"));
            naechsteBelohnung.Children.Add(belohnungsname);
            // The separator is set directly as fixed text, while the other fixed texts go through
            // TextZuweisen.
            var trenner = new TextBlock { Theme = Thema("PsMessname"), Text = ": " };
            naechsteBelohnung.Children.Add(trenner);
            var belohnungstext = new TextBlock { Theme = Thema("PsMessname"), TextWrapping = TextWrapping.Wrap };
            belohnungstext.Bind(TextBlock.TextProperty, Bindung("FokusInhalt"));
            naechsteBelohnung.Children.Add(belohnungstext);
            var erreichtKasten = new Border {
                Theme = Thema("XpKasten"),
                Margin = new Thickness(8, 0, 0, 0),
                BorderBrush = Pinsel("XpErreichtRand")
            };
            // The reached box and the remaining-level box use separate flags, FokusErreicht and
            // FokusOffen. Each is shown only while its own flag is true.
            erreichtKasten.Bind(Visual.IsVisibleProperty, Bindung("FokusErreicht"));
            naechsteBelohnung.Children.Add(erreichtKasten);
            var erreicht = new TextBlock { Theme = Thema("XpEtikett"), Foreground = Pinsel("PsBrushFahrt") };
            TextZuweisen(erreicht, TextBlock.TextProperty, "erreicht");
            erreichtKasten.Child = erreicht;
            var belohnungslevelKasten = new Border { Theme = Thema("XpKasten"), Margin = new Thickness(8, 0, 0, 0) };
            belohnungslevelKasten.Bind(Visual.IsVisibleProperty, Bindung("FokusOffen"));
            naechsteBelohnung.Children.Add(belohnungslevelKasten);
            var belohnungslevel = new TextBlock { Theme = Thema("XpEtikett") };
            belohnungslevel.Bind(TextBlock.TextProperty, Bindung("FokusRest"));
            belohnungslevelKasten.Child = belohnungslevel;

            var stufen = new ItemsControl {
                ItemTemplate = new FuncDataTemplate<Xpstufe>((_, _) => (Control)StufeBauen(dienste))
            };
            // Stufen are listed below the focus box with the default vertical panel, one
            // StufeBauen control per Xpstufe item.
            stufen.Bind(ItemsControl.ItemsSourceProperty, Bindung("Stufen"));
            belohnungen.Children.Add(stufen);

            // Karte: Letzte XP-Einträge
            var eintragskarte = new Border { Margin = new Thickness(0, 14, 0, 0), Theme = Thema("XpKarte") };
            seite.Children.Add(eintragskarte);
            var eintragsspalte = new StackPanel();
            eintragskarte.Child = eintragsspalte;
            var eintragstitel = new TextBlock { Theme = Thema("XpKartentitel") };
            TextZuweisen(eintragstitel, TextBlock.TextProperty, "Letzte XP-Einträge");
            eintragsspalte.Children.Add(eintragstitel);
            var eintragshinweis = new TextBlock { Theme = Thema("PsMessname"), Margin = new Thickness(0, 2, 0, 10) };
            TextZuweisen(eintragshinweis, TextBlock.TextProperty, "Klicke einen Eintrag für Einzelheiten.");
            eintragsspalte.Children.Add(eintragshinweis);
            var keineEintraege = new TextBlock { Theme = Thema("PsMessname") };
            TextZuweisen(keineEintraege, TextBlock.TextProperty, "Noch keine XP-Einträge.");
            // The empty-list message is toggled by KeineEintraege. The entries list below stays in
            // the tree either way.
            keineEintraege.Bind(Visual.IsVisibleProperty, Bindung("KeineEintraege"));
            eintragsspalte.Children.Add(keineEintraege);
            var eintraege = new ItemsControl {
                ItemTemplate = new FuncDataTemplate<Xpzeile>((_, _) => (Control)EintragBauen(dienste))
            };
            // Entries come from Eintraege, one EintragBauen control per Xpzeile item.
            eintraege.Bind(ItemsControl.ItemsSourceProperty, Bindung("Eintraege"));
            eintragsspalte.Children.Add(eintraege);

            // An empty name scope is attached to the view and completed only after the whole tree
            // exists. Once completed, Avalonia rejects further registrations in it.
            var namensraum = new NameScope();
            NameScope.SetNameScope(ansicht, namensraum);
            namensraum.Complete();
        }
    }
}
