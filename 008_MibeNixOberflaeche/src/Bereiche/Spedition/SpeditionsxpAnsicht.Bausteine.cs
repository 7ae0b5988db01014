namespace MibeNix.Oberflaeche.Bereiche.Spedition {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Controls.Shapes;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.Styling;
    using Avalonia.Media;
    using MibeNix.Spedition;

    public partial class SpeditionsxpAnsicht {

        /// <summary>Die Stile, die auch die Markup-Ansicht einbindet.</summary>
        private static IResourceProvider GemeinsameRessourcen(IServiceProvider dienste) =>
            new ResourceInclude(new Uri("avares://MibeNix.Oberflaeche/")) { Source = new Uri("/Bereiche/Spedition/SpeditionsxpStile.axaml", UriKind.Relative) };

        private static object KachelflaecheBauen(IServiceProvider dienste) => new WrapPanel();
        private static object RahmenflaecheBauen(IServiceProvider dienste) => new UniformGrid { Rows = 1 };
        private static object NamensfarbflaecheBauen(IServiceProvider dienste) => new WrapPanel();
        private static object AkzentflaecheBauen(IServiceProvider dienste) => new WrapPanel();
        private static object SymbolflaecheBauen(IServiceProvider dienste) => new WrapPanel();
        private static object StilflaecheBauen(IServiceProvider dienste) => new WrapPanel();
        // 10 x 10 Zellen für die Level 1 bis 100.
        private static object ZellenflaecheBauen(IServiceProvider dienste) => new UniformGrid { Columns = 10 };

        /// <summary>Eine Kachel oben: der Name als Etikett, darunter groß der Wert.</summary>
        private static object KachelBauen(IServiceProvider dienste) {
            var wert = new TextBlock {
                Margin = new Thickness(0, 4, 0, 0),
                FontSize = 21,
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                [!TextBlock.TextProperty] = new Binding("Wert")
            };
            Verweis(wert, TextBlock.FontFamilyProperty, "PsFontDisplay");
            Verweis(wert, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            var name = Verweis(new TextBlock { [!TextBlock.TextProperty] = new Binding("Name") }, ThemeProperty, "XpEtikett");
            var kachel = new Border {
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 10, 0),
                Child = new StackPanel { Children = { name, wert } }
            };
            return Verweis(kachel, ThemeProperty, "XpKarte");
        }

        /// <summary>Eine gesperrte Option: Schloss, ab welchem Level, und ihr Name. Anzeige, kein Knopf.</summary>
        private static object SperrzeileBauen(IServiceProvider? dienste) => new FuncDataTemplate<Xpoption>((_, _) => {
            var schloss = Verweis(new TextBlock { Text = "🔒", FontSize = 14, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center }, TextBlock.ForegroundProperty, "PsBrushAccent");
            var ab = Verweis(new TextBlock { FontWeight = FontWeight.Bold, [!TextBlock.TextProperty] = new Binding("AbLevel") }, TextBlock.ForegroundProperty, "PsBrushTextPrimary");
            var name = Verweis(new TextBlock { FontSize = 11, [!TextBlock.TextProperty] = new Binding("Anzeige") }, TextBlock.ForegroundProperty, "PsBrushTextSecondary");
            var zeile = new Border {
                Margin = new Thickness(0, 4, 0, 0),
                Padding = new Thickness(6, 3, 6, 3),
                CornerRadius = new CornerRadius(11),
                BorderThickness = new Thickness(1),
                Child = new StackPanel { Orientation = Orientation.Horizontal, Children = { schloss, new StackPanel { Children = { ab, name } } } }
            };
            Verweis(zeile, Border.BackgroundProperty, "PsBrushSurfaceFluessig");
            return Verweis(zeile, Border.BorderBrushProperty, "PsBrushRahmen");
        });

        private static object RahmenwahlBauen(IServiceProvider? dienste) => new FuncDataTemplate<Xpoption>((_, _) => {
            var logo = Verweis(new Border { Width = 40, Height = 40, CornerRadius = new CornerRadius(8) }, Border.BackgroundProperty, "PsBrushAccentDeep");
            return Wahlknopf(new Bausteine.Logorahmen { Groesse = 40, Child = logo, [!Bausteine.Logorahmen.RahmenProperty] = new Binding("Name") });
        });

        private static object NamensfarbwahlBauen(IServiceProvider? dienste) => new FuncDataTemplate<Xpoption>((_, _) => Wahlknopf(Farbpunkt("textfarbe")));

        private static object AkzentwahlBauen(IServiceProvider? dienste) => new FuncDataTemplate<Xpoption>((_, _) => Wahlknopf(Farbpunkt("akzentfarbe")));

        private static object SymbolwahlBauen(IServiceProvider? dienste) => new FuncDataTemplate<Xpoption>((_, _) => {
            var symbol = new Path {
                Width = 26,
                Height = 26,
                Stretch = Stretch.Uniform,
                [!Path.DataProperty] = new Binding("Symbolpfad") { Converter = Bausteine.Pfadgeometrie.Wert }
            };
            symbol.Classes.Add("symbolform");
            symbol.BindClass("gewaehlt", new Binding("Gewaehlt"), null);
            return Wahlknopf(symbol);
        });

        private static object StilwahlBauen(IServiceProvider? dienste) => new FuncDataTemplate<Xpoption>((_, _) => {
            var flaeche = new Border {
                Width = 54,
                Height = 34,
                CornerRadius = new CornerRadius(7),
                BorderThickness = new Thickness(1),
                Child = new Bausteine.Ausweisstil { Rundung = 7, [!Bausteine.Ausweisstil.StilProperty] = new Binding("Name") }
            };
            Verweis(flaeche, Border.BorderBrushProperty, "PsBrushBorder");
            return Wahlknopf(Verweis(flaeche, Border.BackgroundProperty, "PsBrushSurfaceDicht"));
        });

        /// <summary>Eine Quelle der XP: Name und XP, darunter ihr Anteil als Balken.</summary>
        private static object QuelleBauen(IServiceProvider dienste) {
            var wert = Verweis(new TextBlock { [!TextBlock.TextProperty] = new Binding("Wert") }, ThemeProperty, "XpEtikett");
            DockPanel.SetDock(wert, Dock.Right);
            var name = Verweis(new TextBlock { [!TextBlock.TextProperty] = new Binding("Name") }, ThemeProperty, "PsMessname");
            return new StackPanel {
                Margin = new Thickness(0, 0, 0, 8),
                Children = {
                    new DockPanel { Children = { wert, name } },
                    new Bausteine.Xpbalken { Margin = new Thickness(0, 4, 0, 0), [!Bausteine.Xpbalken.AnteilProperty] = new Binding("Anteil") }
                }
            };
        }

        /// <summary>Eine Zelle der Levelkarte; ein Klick stellt den Fokus auf ihr Level.</summary>
        private static object ZelleBauen(IServiceProvider dienste) {
            var zelle = new Button {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                [!ContentControl.ContentProperty] = new Binding("Level"),
                [!ToolTip.TipProperty] = new Binding("Hinweis"),
                [!Button.CommandProperty] = new Binding("Waehle")
            };
            zelle.BindClass("erreicht", new Binding("Erreicht"), null);
            zelle.BindClass("hier", new Binding("Hier"), null);
            zelle.BindClass("belohnung", new Binding("Belohnung"), null);
            zelle.BindClass("naechste", new Binding("Naechste"), null);
            zelle.BindClass("fokus", new Binding("Fokus"), null);
            return Verweis(zelle, ThemeProperty, "XpZellenknopf");
        }

        /// <summary>Eine Stufe mit Belohnungen: Level, die Belohnungen als Kästen und ihr Stand.</summary>
        private static object StufeBauen(IServiceProvider dienste) {
            var zeile = new Button {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                [!Button.CommandProperty] = new Binding("Waehle")
            };
            zeile.BindClass("erreicht", new Binding("Erreicht"), null);
            zeile.BindClass("naechste", new Binding("Naechste"), null);
            zeile.BindClass("offen", new Binding("Offen"), null);
            zeile.BindClass("fokus", new Binding("Fokus"), null);
            Verweis(zeile, ThemeProperty, "XpStufenzeile");

            var stufe = new TextBlock {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                [!TextBlock.TextProperty] = new Binding("Level")
            };
            var belohnungen = new ItemsControl {
                VerticalAlignment = VerticalAlignment.Center,
                ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
                ItemTemplate = new FuncDataTemplate<string>((_, _) => Verweis(new Border {
                    Margin = new Thickness(0, 0, 6, 0),
                    Child = Verweis(new TextBlock { [!TextBlock.TextProperty] = new Binding() }, ThemeProperty, "XpEtikett")
                }, ThemeProperty, "XpKasten")),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Belohnungen")
            };
            Grid.SetColumn(belohnungen, 1);
            var status = Verweis(new TextBlock {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
                [!TextBlock.TextProperty] = new Binding("Status")
            }, ThemeProperty, "PsMessname");
            Grid.SetColumn(status, 2);
            zeile.Content = new Grid { ColumnDefinitions = new ColumnDefinitions("54,*,Auto"), Children = { stufe, belohnungen, status } };
            return zeile;
        }

        /// <summary>Ein XP-Eintrag: XP, Grund, Quelle und Zeit; ein Klick klappt die Einzelheiten auf.</summary>
        private static object EintragBauen(IServiceProvider dienste) {
            var xp = Verweis(new TextBlock { [!TextBlock.TextProperty] = new Binding("Xp") }, ThemeProperty, "XpXpzahl");
            xp.BindClass("negativ", new Binding("Negativ"), null);
            var grund = Verweis(new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, [!TextBlock.TextProperty] = new Binding("Text") }, ThemeProperty, "PsMessname");
            Grid.SetColumn(grund, 1);
            var quelle = Verweis(new Border {
                Margin = new Thickness(10, 0, 10, 0),
                Child = Verweis(new TextBlock { [!TextBlock.TextProperty] = new Binding("Quelle") }, ThemeProperty, "XpEtikett")
            }, ThemeProperty, "XpKasten");
            Grid.SetColumn(quelle, 2);
            var wann = Verweis(new TextBlock { HorizontalAlignment = HorizontalAlignment.Right, [!TextBlock.TextProperty] = new Binding("Wann") }, ThemeProperty, "XpEtikett");
            Grid.SetColumn(wann, 3);
            var detail = Verweis(new TextBlock {
                Margin = new Thickness(94, 6, 0, 0),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("Detail"),
                [!IsVisibleProperty] = new Binding("Offen")
            }, ThemeProperty, "PsMessname");
            return new Button {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(2, 8, 2, 8),
                [!Button.CommandProperty] = new Binding("Umschalten"),
                Content = new StackPanel {
                    Children = {
                        new Grid { ColumnDefinitions = new ColumnDefinitions("94,*,Auto,130"), Children = { xp, grund, quelle, wann } },
                        detail
                    }
                }
            };
        }

        /// <summary>Der Auswahl-Knopf einer Option: ihr Bild, ihr Name und die Sperrzeile, solange sie gesperrt ist.</summary>
        private static Control Wahlknopf(Control bild) {
            var knopf = new Button { [!Button.CommandProperty] = new Binding("Waehle") };
            knopf.BindClass("gewaehlt", new Binding("Gewaehlt"), null);
            knopf.BindClass("gesperrt", new Binding("Gesperrt"), null);
            Verweis(knopf, ThemeProperty, "XpOptionsknopf");
            bild.HorizontalAlignment = HorizontalAlignment.Center;
            var name = Verweis(new TextBlock { [!TextBlock.TextProperty] = new Binding("Anzeige") }, ThemeProperty, "XpOptionstext");
            // Die ganze Option ist der Inhalt, die Vorlage Sperrzeile liest daraus, was sie braucht.
            var sperre = new ContentControl { [!ContentControl.ContentProperty] = new Binding(), [!IsVisibleProperty] = new Binding("Gesperrt") };
            Verweis(sperre, ContentControl.ContentTemplateProperty, "Sperrzeile");
            knopf.Content = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, Children = { bild, name, sperre } };
            return knopf;
        }

        /// <summary>
        /// Ein Farbpunkt; ohne eigene Farbe (die Standardoption) füllt ihn der Stil seiner Klasse
        /// mit der Text- oder Akzentfarbe.
        /// </summary>
        private static Control Farbpunkt(string klasse) {
            var punkt = new Ellipse {
                Width = 26,
                Height = 26,
                StrokeThickness = 2,
                [!Shape.FillProperty] = new Binding("Farbe") { Converter = new Bausteine.Rollenrand() }
            };
            punkt.Classes.Add(klasse);
            return Verweis(punkt, Shape.StrokeProperty, "XpPunktRand");
        }

        /// <summary>Bindet eine Eigenschaft an eine Ressource, nachgeschlagen vom Steuerelement aus, sobald es im Baum steht.</summary>
        private static T Verweis<T>(T ziel, AvaloniaProperty eigenschaft, string schluessel) where T : AvaloniaObject {
            ziel.Bind(eigenschaft, new DynamicResourceExtension(schluessel));
            return ziel;
        }
    }
}
