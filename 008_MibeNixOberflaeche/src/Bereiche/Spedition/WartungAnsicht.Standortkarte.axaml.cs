/*
 * Builds the visual tree for one location card in code. The card is a bordered panel whose header
 * shows the converted Standort and a company badge, followed by a strip of occupancy bars and the
 * Messname text. BaueKarte assembles the card and hands the occupancy list to an ItemsControl,
 * which uses BauePunktLeiste as its panel and BauePunkt for each entry. Colours and themes come
 * from named resources through SetzeRessource, so they follow later resource changes.
 */
namespace MibeNix.Oberflaeche.Bereiche.Spedition {

    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;
    using MibeNix.Oberflaeche.Bausteine;

    public partial class WartungAnsicht : UserControl {

        private static void SetzeRessource(Control ziel, AvaloniaProperty eigenschaft, string schluessel) {
            // Binding to the resource observable, rather than reading the resource once, lets the
            // property take the value as soon as the control can resolve the key in its tree, and
            // again whenever that resource changes.
            ziel.Bind(eigenschaft, ziel.GetResourceObservable(schluessel));
        }

        private static Control BaueKarte() {
            var karte = new Border();
            karte.Margin = new Thickness(0, 0, 10, 10);
            karte.Padding = new Thickness(12, 9, 12, 9);
            karte.MinWidth = 150;
            karte.CornerRadius = new CornerRadius(14);
            SetzeRessource(karte, Border.BackgroundProperty, "PsBrushInputBg");
            karte.BorderThickness = new Thickness(1);
            SetzeRessource(karte, Border.BorderBrushProperty, "PsBrushBorder");

            var inhalt = new StackPanel();
            karte.Child = inhalt;

            var kopfzeile = new StackPanel();
            inhalt.Children.Add(kopfzeile);
            kopfzeile.Orientation = Orientation.Horizontal;

            var ort = new TextBlock();
            kopfzeile.Children.Add(ort);
            ort.Bind(TextBlock.TextProperty, new Binding("Standort") {
                Converter = Anzeige.Stadt
            });
            SetzeRessource(ort, StyledElement.ThemeProperty, "PsBody");
            ort.FontSize = 13;
            ort.FontWeight = FontWeight.SemiBold;
            ort.VerticalAlignment = VerticalAlignment.Center;

            var firmenschild = new Border();
            kopfzeile.Children.Add(firmenschild);
            firmenschild.Margin = new Thickness(8, 0, 0, 0);
            SetzeRessource(firmenschild, StyledElement.ThemeProperty, "PsFirmenschild");
            // The badge and its text both get the bus class when IstBus is true, so styles can
            // recolour them together.
            firmenschild.BindClass("bus", new Binding("IstBus"), null);
            // The card's own DataContext is its item, so visibility is read from the enclosing
            // WartungAnsicht's DataContext instead; one flag there shows or hides the badge on
            // every card.
            firmenschild.Bind(Visual.IsVisibleProperty, new Binding("DataContext.FirmenschilderSichtbar") {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) {
                    AncestorType = typeof(WartungAnsicht)
                }
            });

            var firmenschildText = new TextBlock();
            firmenschild.Child = firmenschildText;
            SetzeRessource(firmenschildText, StyledElement.ThemeProperty, "PsFirmenschildText");
            firmenschildText.BindClass("bus", new Binding("IstBus"), null);
            firmenschildText.Bind(TextBlock.TextProperty, new Binding("Firma"));

            var belegung = new ItemsControl();
            inhalt.Children.Add(belegung);
            belegung.Margin = new Thickness(0, 5, 0, 5);
            belegung.Bind(ItemsControl.ItemsSourceProperty, new Binding("Belegung"));
            belegung.ItemsPanel = new FuncTemplate<Panel?>(() => BauePunktLeiste());
            // Belegung entries are bools; the template ignores its arguments, and BauePunkt picks
            // up each value through its DataContext.
            belegung.ItemTemplate = new FuncDataTemplate<bool>((_, _) => BauePunkt());

            var messname = new TextBlock();
            inhalt.Children.Add(messname);
            SetzeRessource(messname, StyledElement.ThemeProperty, "PsMessname");
            messname.Bind(TextBlock.TextProperty, new Binding("Messname"));

            return karte;
        }

        private static Panel BauePunktLeiste() {
            var leiste = new StackPanel();
            leiste.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return leiste;
        }

        private static Control BauePunkt() {
            var punkt = new Border();
            punkt.Classes.Add("WaPunkt");
            // A binding without a path targets the bool item itself: true adds the Belegt class,
            // false removes it.
            punkt.BindClass("Belegt", new Binding(), null);
            punkt.Width = 14;
            punkt.Height = 6;
            punkt.Margin = new Thickness(0, 0, 5, 0);
            punkt.CornerRadius = new CornerRadius(2);
            // The default brush is set at template priority, below a local value, so a
            // higher-priority setting can replace it.
            punkt.Bind(Border.BackgroundProperty, punkt.GetResourceObservable("PsBrushBorder"), BindingPriority.Template);
            return punkt;
        }
    }
}
