/*
 * Builds in code the visual tree of one clickable card, and binds every text, visibility and style
 * class to the data context the button receives. The Button holds nested panels, hub then dreh
 * then flaeche. Flaeche stacks, in order of addition, a background border, a gloss layer, a faint
 * street path, a four-row content grid and a veil on top, so later layers draw over earlier ones.
 * Brushes, themes, geometry and the rank converter are looked up as static resources through the
 * supplied service provider. A click runs a command taken from the nearest enclosing UserControl
 * and passes the card's own data item.
 */
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

using Path = Avalonia.Controls.Shapes.Path;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung
{
    public partial class FinanzenAnsicht : UserControl
    {
        private partial class XamlClosure_62
        {
            /// <summary>
            /// Returns the finished Button typed as object; every resource lookup below goes
            /// through dienste, so it must be able to resolve each named resource.
            /// </summary>
            public static object BaueKartenknopf(IServiceProvider dienste)
            {
                // Each call creates a new StaticResourceExtension and resolves it right away, so a
                // value is read once while the tree is built and is not followed afterwards.
                object Ressource(string schluessel) => new StaticResourceExtension(schluessel).ProvideValue(dienste);

                // The gloss layer and the background border both call this, so they carry the same
                // line classes; each class is present only while its boolean property is true, and
                // the code does not stop several being set at once.
                void BindeLinien(StyledElement ziel)
                {
                    ziel.BindClass("ats", new Binding("IstAts"), null);
                    ziel.BindClass("ets", new Binding("IstEts"), null);
                    ziel.BindClass("bus", new Binding("IstBus"), null);
                }

                // Kartenknopf
                var knopf = new Button { Theme = (ControlTheme)Ressource("FinKartenknopf") };
                // This class is fixed; the classes bound below come and go with the data.
                knopf.Classes.Add("karte");
                knopf.BindClass("faecherbar", new Binding("IstFaecherbar"), null);
                // Adds four classes, r0 to r3: for rang 2, the class "r2" follows what the FinRang
                // converter returns for Rang with the parameter "2". The invariant culture keeps
                // the digits in the class name and the parameter the same under any locale.
                for (var rang = 0; rang < 4; rang++)
                {
                    var rangBindung = new Binding("Rang")
                    {
                        Converter = (IValueConverter)Ressource("FinRang"),
                        ConverterParameter = rang.ToString(CultureInfo.InvariantCulture)
                    };
                    knopf.BindClass("r" + rang.ToString(CultureInfo.InvariantCulture), rangBindung, null);
                }
                // The button's own DataContext is the card item, so the binding climbs to the
                // nearest UserControl ancestor and reads the command from that control's
                // DataContext; it resolves only once the button sits in such a tree.
                knopf.Bind(Button.CommandProperty, new Binding("DataContext.KarteWaehlenCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                // A binding with no path yields the whole data context, so the command receives
                // the clicked card item itself.
                knopf.Bind(Button.CommandParameterProperty, new Binding());

                var hub = new Panel();
                hub.Classes.Add("hub");
                knopf.Content = hub;

                var dreh = new Panel();
                dreh.Classes.Add("dreh");
                hub.Children.Add(dreh);

                // Fixed card size; the layers added below are stacked in one cell.
                var flaeche = new Panel { Width = 330, Height = 206 };
                flaeche.Classes.Add("flaeche");
                // Flaeche and the veil both take the gewaehlt class from IstGewaehlt, so styles
                // can mark the selected card in two places.
                flaeche.BindClass("gewaehlt", new Binding("IstGewaehlt"), null);
                dreh.Children.Add(flaeche);

                // Kartengrund und Glanz
                var kartengrund = new Border
                {
                    CornerRadius = new CornerRadius(22),
                    BorderThickness = new Thickness(1)
                };
                kartengrund.Classes.Add("kartengrund");
                BindeLinien(kartengrund);
                flaeche.Children.Add(kartengrund);

                var kartenglanz = new Border
                {
                    CornerRadius = new CornerRadius(22),
                    Opacity = 0.35,
                    IsHitTestVisible = false
                };
                kartenglanz.Classes.Add("kartenglanz");
                BindeLinien(kartenglanz);
                flaeche.Children.Add(kartenglanz);

                // Plan im Hintergrund
                var strasse = new Path
                {
                    Margin = new Thickness(140, 34, 22, 40),
                    Stretch = Stretch.Fill,
                    Opacity = 0.13,
                    IsHitTestVisible = false,
                    Data = (Geometry)Ressource("FinBildStrasse"),
                    Stroke = (IBrush)Ressource("PsBrushTextPrimary"),
                    StrokeThickness = 9,
                    StrokeLineCap = PenLineCap.Round
                };
                // Stretch.Fill scales the geometry into the space left inside the margin: 330
                // minus 140 minus 22 gives 168 wide, and 206 minus 34 minus 40 gives 132 high, on
                // the card's right side.
                flaeche.Children.Add(strasse);

                // Inhalt der Karte
                var inhalt = new Grid
                {
                    Margin = new Thickness(22, 20, 22, 18),
                    RowDefinitions = new RowDefinitions("Auto,*,Auto,Auto")
                };
                // Rows are header, a star gap, amount and footer; the star row takes the leftover
                // height, so the amount and footer sit at the bottom.
                flaeche.Children.Add(inhalt);

                // The header grid has a single cell, so the title stack and the badge overlap; the
                // badge keeps to the top-right through its alignment.
                var kopf = new Grid();
                Grid.SetRow(kopf, 0);
                inhalt.Children.Add(kopf);

                var kopfText = new StackPanel();
                kopf.Children.Add(kopfText);

                var titel = new TextBlock
                {
                    Theme = (ControlTheme)Ressource("PsMessname"),
                    FontWeight = FontWeight.SemiBold,
                    Foreground = (IBrush)Ressource("PsBrushTextPrimary"),
                    Opacity = 0.8
                };
                titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
                kopfText.Children.Add(titel);

                var untertitel = new TextBlock
                {
                    Theme = (ControlTheme)Ressource("PsBody"),
                    Margin = new Thickness(0, 2, 0, 0),
                    FontSize = 13,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    MaxWidth = 220,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                // Inside the 286-wide content area, MaxWidth 220 with an ellipsis keeps long
                // subtitles from running under the badge.
                untertitel.Bind(TextBlock.TextProperty, new Binding("Untertitel"));
                kopfText.Children.Add(untertitel);

                var marke = new Border
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Padding = new Thickness(9, 3, 9, 3),
                    CornerRadius = new CornerRadius(7),
                    Background = (IBrush)Ressource("PsBrushInputBg"),
                    BorderThickness = new Thickness(1),
                    BorderBrush = (IBrush)Ressource("PsBrushBorder")
                };
                // The badge shows only while HatMarke is true; Marke is bound regardless.
                marke.Bind(Visual.IsVisibleProperty, new Binding("HatMarke"));
                kopf.Children.Add(marke);

                var markenText = new TextBlock
                {
                    Theme = (ControlTheme)Ressource("PsMessname"),
                    FontWeight = FontWeight.Bold,
                    Foreground = (IBrush)Ressource("PsBrushTextPrimary")
                };
                markenText.Bind(TextBlock.TextProperty, new Binding("Marke"));
                marke.Child = markenText;

                var chip = new Border
                {
                    Width = 38,
                    Height = 28,
                    Margin = new Thickness(0, 0, 0, 12),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    CornerRadius = new CornerRadius(7),
                    Background = (IBrush)Ressource("FinBrushKartenchip")
                };
                // The chip sits in the star row, pinned to its bottom with a 12 margin, so it
                // stays just above the amount whatever the card height.
                Grid.SetRow(chip, 1);
                inhalt.Children.Add(chip);

                var betrag = new TextBlock
                {
                    FontFamily = (FontFamily)Ressource("PsFontDisplay"),
                    FontSize = 30,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = (IBrush)Ressource("PsBrushTextPrimary"),
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetRow(betrag, 2);
                // A long amount is cut off with an ellipsis instead of wrapping.
                betrag.Bind(TextBlock.TextProperty, new Binding("Betrag"));
                inhalt.Children.Add(betrag);

                var fuss = new Grid { Margin = new Thickness(0, 10, 0, 0) };
                Grid.SetRow(fuss, 3);
                inhalt.Children.Add(fuss);

                var fussLinks = new TextBlock
                {
                    Theme = (ControlTheme)Ressource("PsMessname"),
                    FontSize = 12,
                    Foreground = (IBrush)Ressource("PsBrushTextPrimary"),
                    Opacity = 0.85
                };
                fussLinks.Bind(TextBlock.TextProperty, new Binding("FusszeileLinks"));
                fuss.Children.Add(fussLinks);

                // Both footer texts share one grid cell; left and right alignment keep them apart.
                var fussRechts = new TextBlock
                {
                    Theme = (ControlTheme)Ressource("PsMessname"),
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Foreground = (IBrush)Ressource("PsBrushTextPrimary"),
                    Opacity = 0.85
                };
                fussRechts.Bind(TextBlock.TextProperty, new Binding("FusszeileRechts"));
                fuss.Children.Add(fussRechts);

                // Schleier über nicht gewählten Karten
                var schleier = new Border
                {
                    CornerRadius = new CornerRadius(22),
                    Background = (IBrush)Ressource("PsBrushSchleier"),
                    IsHitTestVisible = false
                };
                schleier.Classes.Add("kartenschleier");
                schleier.BindClass("gewaehlt", new Binding("IstGewaehlt"), null);
                // Added last, the veil covers every other layer. Hit testing is off, so the card
                // stays clickable under it.
                flaeche.Children.Add(schleier);

                // The inner elements have no names, so only bindings and classes reach them once
                // the button is returned.
                return knopf;
            }
        }
    }
}
