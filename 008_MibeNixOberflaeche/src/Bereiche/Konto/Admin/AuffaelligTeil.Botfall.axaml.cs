/*
 * Builds in code the card that shows one suspicious bot case. The card has a header with a level
 * badge, a clickable title and a subtitle, then a score bar with two threshold marks, and then the
 * reasons and a footer note. Each card is built fresh for every item, and its parts bind to that
 * item's DataContext properties, such as IstErledigt, Name, Anteil, Punktetext and Gruende. Only
 * the open command is taken from the enclosing UserControl's DataContext. Brushes, fonts and
 * control themes are looked up as resources at build time through Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin
{
    public partial class AuffaelligTeil : UserControl
    {
        /// <summary>
        /// Each read returns a new FuncDataTemplate. It ignores the item and the parameter and
        /// calls BaueFallKarte, so the case reaches the card only through the inherited
        /// DataContext.
        /// </summary>
        private IDataTemplate FallVorlage => new FuncDataTemplate<object>((_, _) => BaueFallKarte());

        /// <summary>
        /// Lookup goes from this control up the resource tree. Callers cast with as, so a missing
        /// key or a value of another type leaves the target property null instead of throwing.
        /// </summary>
        private object? Ressource(string schluessel) => this.FindResource(schluessel);

        private Control BaueFallKarte()
        {
            var karte = new Border
            {
                Theme = Ressource("Tafel") as ControlTheme,
                Padding = new Thickness(16),
                Margin = new Thickness(0, 12, 0, 0),
            };
            karte.Classes.Add("fall");
            // The erledigt style class is on the card only while the case's IstErledigt is true,
            // so styles can mark finished cases.
            karte.BindClass("erledigt", new Binding("IstErledigt"), null);

            var inhalt = new StackPanel();
            karte.Child = inhalt;

            // Kopfzeile: Einstufung rechts, Titel und Untertitel links
            var kopf = new DockPanel();
            inhalt.Children.Add(kopf);

            // All three badges sit in the same grid cell and show the same Zeile.Stufe text in
            // their own colours. Their visibility bindings to Leicht, Stark and Auffaellig decide
            // which ones appear.
            var plaketten = new Grid
            {
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(10, 0, 0, 0),
            };
            DockPanel.SetDock(plaketten, Dock.Right);
            plaketten.Children.Add(Plakette("PsBrushFahrtRand", "PsBrushFahrt", "Leicht"));
            plaketten.Children.Add(Plakette("PsBrushDangerRand", "PsBrushDanger", "Stark"));
            plaketten.Children.Add(Plakette("PsBrushPauseRand", "PsBrushPause", "Auffaellig"));
            kopf.Children.Add(plaketten);

            var titelBereich = new StackPanel();
            // The title area is added after the docked badges, so as the last DockPanel child it
            // fills the remaining width.
            kopf.Children.Add(titelBereich);

            var titel = NeuerText(17, "PsBrushTextPrimary", "PsFontDisplay");
            titel.FontWeight = FontWeight.SemiBold;
            titel.TextWrapping = TextWrapping.Wrap;
            titel.Bind(TextBlock.TextProperty, new Binding("Name"));

            var oeffnen = new Button
            {
                Theme = Ressource("PsKlappknopf") as ControlTheme,
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = titel,
            };
            ToolTip.SetTip(oeffnen, "Detail öffnen");
            // The card's DataContext is the case itself, so the command is taken from the
            // enclosing UserControl's DataContext through Bot.OeffneCommand.
            oeffnen.Bind(Button.CommandProperty, new Binding("DataContext.Bot.OeffneCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
            });
            // An empty Binding passes the whole case object as the command parameter.
            oeffnen.Bind(Button.CommandParameterProperty, new Binding());
            titelBereich.Children.Add(oeffnen);

            var untertitel = NeuerText(12.5, "PsBrushTextQuiet");
            untertitel.TextWrapping = TextWrapping.Wrap;
            untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
            titelBereich.Children.Add(untertitel);

            // Bot-Punkte mit Balken und Grenzmarken
            var punkte = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("130,*,120"),
                Margin = new Thickness(0, 12, 0, 0),
            };
            inhalt.Children.Add(punkte);

            var punkteBeschriftung = NeuerText(13, "PsBrushTextPrimary");
            Grid.SetColumn(punkteBeschriftung, 0);
            punkteBeschriftung.VerticalAlignment = VerticalAlignment.Center;
            punkteBeschriftung.Text = "Bot-Punkte";
            punkte.Children.Add(punkteBeschriftung);

            var balkenBereich = new Grid
            {
                Height = 18,
                Margin = new Thickness(0, 0, 10, 0),
            };
            Grid.SetColumn(balkenBereich, 1);
            // The grey track is added first, so the coloured bars and the marks stacked in the
            // same cell draw on top of it.
            balkenBereich.Children.Add(new Border
            {
                Height = 10,
                CornerRadius = new CornerRadius(2),
                Background = Ressource("PsBrushBorder") as IBrush,
            });
            balkenBereich.Children.Add(Balken("PsBrushDanger", "Stark"));
            balkenBereich.Children.Add(Balken("PsBrushPause", "Auffaellig"));
            balkenBereich.Children.Add(Balken("PsBrushFahrt", "Leicht"));

            var marken = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("30*,2,30*,2,40*"),
            };
            marken.Children.Add(Marke(1, "Meldegrenze 30"));
            marken.Children.Add(Marke(3, "Starker Verdacht ab 60"));
            balkenBereich.Children.Add(marken);
            punkte.Children.Add(balkenBereich);

            var punkteWert = NeuerText(13, "PsBrushTextPrimary");
            Grid.SetColumn(punkteWert, 2);
            punkteWert.HorizontalAlignment = HorizontalAlignment.Right;
            punkteWert.VerticalAlignment = VerticalAlignment.Center;
            punkteWert.Bind(TextBlock.TextProperty, new Binding("Punktetext"));
            punkte.Children.Add(punkteWert);

            // Gründe und Hinweis
            var gruendeUeberschrift = new TextBlock
            {
                Theme = Ressource("PsLabel") as ControlTheme,
                FontSize = 11,
                Margin = new Thickness(0, 10, 0, 0),
                Text = "WAS AUFFÄLLT",
            };
            inhalt.Children.Add(gruendeUeberschrift);

            var gruende = NeuerText(13, "PsBrushTextPrimary");
            gruende.Margin = new Thickness(0, 4, 0, 0);
            gruende.TextWrapping = TextWrapping.Wrap;
            gruende.Bind(TextBlock.TextProperty, new Binding("Gruende"));
            inhalt.Children.Add(gruende);

            var hinweis = NeuerText(12.5, "PsBrushTextQuiet");
            hinweis.Margin = new Thickness(0, 8, 0, 0);
            hinweis.TextWrapping = TextWrapping.Wrap;
            hinweis.Bind(TextBlock.TextProperty, new Binding("Fusszeile"));
            inhalt.Children.Add(hinweis);

            return karte;
        }

        /// <summary>
        /// A missing font key falls back to FontFamily.Default, but a missing brush key leaves
        /// Foreground null.
        /// </summary>
        private TextBlock NeuerText(double groesse, string farbe, string familie = "PsFont")
        {
            return new TextBlock
            {
                FontFamily = Ressource(familie) as FontFamily ?? FontFamily.Default,
                FontSize = groesse,
                Foreground = Ressource(farbe) as IBrush,
            };
        }

        private Border Plakette(string rand, string farbe, string sichtbar)
        {
            var text = NeuerText(11, farbe);
            text.Bind(TextBlock.TextProperty, new Binding("Zeile.Stufe"));

            var plakette = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 1, 8, 1),
                BorderThickness = new Thickness(1),
                BorderBrush = Ressource(rand) as IBrush,
                Child = text,
            };
            // The badge is shown only while the bound property named by sichtbar is true.
            plakette.Bind(IsVisibleProperty, new Binding(sichtbar));
            return plakette;
        }

        private Border Balken(string farbe, string sichtbar)
        {
            var balken = new Border
            {
                Height = 10,
                CornerRadius = new CornerRadius(2),
                Background = Ressource(farbe) as IBrush,
                RenderTransformOrigin = new RelativePoint(0, 0.5, RelativeUnit.Relative),
            };
            // All three bars share one cell and one Anteil value. Their visibility bindings choose
            // which colour is drawn.
            balken.Bind(IsVisibleProperty, new Binding(sichtbar));

            var skalierung = new ScaleTransform();
            // The transform is not part of the visual tree, so the binding is anchored on the bar
            // and takes the bar's DataContext. Anteil is used as a 0..1 fraction of the full
            // width; at 0.45 the bar covers 45 % of the track.
            skalierung.Bind(ScaleTransform.ScaleXProperty, new Binding("Anteil"), balken);
            balken.RenderTransform = skalierung;
            return balken;
        }

        private Border Marke(int spalte, string tipp)
        {
            // Each mark is a thin line, 2 px wide because it fills its 2 px gap column, at 70 %
            // opacity. Its tooltip names the threshold.
            var marke = new Border
            {
                Background = Ressource("PsBrushTextPrimary") as IBrush,
                Opacity = 0.7,
            };
            Grid.SetColumn(marke, spalte);
            ToolTip.SetTip(marke, tipp);
            return marke;
        }
    }
}
