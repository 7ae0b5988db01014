/*
 * Builds the row and item controls that the dispatch view uses as templates. Each template factory
 * returns a fresh control per item, and every value reaches it through bindings against the
 * DataContext that the hosting list sets. Freight rows show an image and its label from the same
 * Fracht property. The checkbox writes its check state back to the item. The market chip is the
 * only control that reaches outside its item: it takes its command from the enclosing view's
 * DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using MibeNix.Contracts.Dispo;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung
{
    public partial class DispoAnsicht : UserControl
    {
        // Vorlage für eine Frachtwahl: Frachtbild mit Beschriftung daneben
        internal static IDataTemplate ErstelleFrachtwahlVorlage()
        {
            // Both lambda arguments are ignored, so the row is built the same way for every item.
            // FuncDataTemplate<Frachtwahl> matches only items of that type.
            return new FuncDataTemplate<Frachtwahl>((_, _) => ErstelleFrachtwahlZeile());
        }

        internal static Control ErstelleFrachtwahlZeile()
        {
            var zeile = new StackPanel { Orientation = Orientation.Horizontal };

            // The 10-unit right margin is the only gap between the image and its label.
            var bild = new FrachtBild
            {
                Width = 32,
                Height = 24,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            zeile.Children.Add(bild);
            // The picture is chosen from the same Fracht shown as text, so both always show
            // the same name.
            bild.Bind(FrachtBild.FrachtProperty, new Binding("Fracht"));

            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            zeile.Children.Add(text);
            text.Bind(TextBlock.TextProperty, new Binding("Fracht"));

            return zeile;
        }

        // Vorlage für eine Rückfrachtladung: Frachtbild mit Beschriftung daneben
        internal static IDataTemplate ErstelleRueckfrachtVorlage()
        {
            // Same row layout as the Frachtwahl template but matched to Rueckfrachtladung items,
            // so a layout change usually belongs in both.
            return new FuncDataTemplate<Rueckfrachtladung>((_, _) => ErstelleRueckfrachtZeile());
        }

        internal static Control ErstelleRueckfrachtZeile()
        {
            var zeile = new StackPanel { Orientation = Orientation.Horizontal };

            var bild = new FrachtBild
            {
                Width = 32,
                Height = 24,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            zeile.Children.Add(bild);
            bild.Bind(FrachtBild.FrachtProperty, new Binding("Fracht"));

            var text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            zeile.Children.Add(text);
            text.Bind(TextBlock.TextProperty, new Binding("Fracht"));

            return zeile;
        }

        // Auswahlkästchen mit Beschriftung und zweiseitig gebundenem Haken
        internal static Control ErstelleAuswahlKaestchen()
        {
            var kaestchen = new CheckBox();
            // The theme is looked up as a resource observable, so it applies once the checkbox can
            // resolve "PsCheckBox" and follows later changes to that resource.
            kaestchen.Bind(StyledElement.ThemeProperty, kaestchen.GetResourceObservable("PsCheckBox"));
            kaestchen.Margin = new Thickness(0, 4, 0, 4);
            kaestchen.Bind(ContentControl.ContentProperty, new Binding("Bezeichnung"));
            // TwoWay makes a user's click update the item's IstAusgewaehlt, not just display it.
            kaestchen.Bind(CheckBox.IsCheckedProperty, new Binding("IstAusgewaehlt") { Mode = BindingMode.TwoWay });
            return kaestchen;
        }

        // Fläche, in der die Einträge umbrechen
        internal static Control ErstelleUmbruchFlaeche()
        {
            // With default settings, items flow left to right and wrap onto a new line when the
            // width runs out.
            return new WrapPanel();
        }

        // Marktchip: Klasse "an" folgt dem Zustand, Klick ruft den Befehl des Dispo-ViewModels
        internal static Control ErstelleMarktchip()
        {
            var chip = new Button();
            chip.Bind(StyledElement.ThemeProperty, chip.GetResourceObservable("Marktchip"));
            // The class "an" is set and removed as An changes, with no converter.
            chip.BindClass("an", new Binding("An"), null);
            chip.Bind(ContentControl.ContentProperty, new Binding("Text"));
            // The chip's own DataContext is the item, so the path climbs to the nearest
            // UserControl and uses that control's DataContext.
            chip.Bind(Button.CommandProperty, new Binding("DataContext.WaehleAnhaengerartCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // A path-less binding passes the chip's DataContext, the item itself, as the command
            // parameter.
            chip.Bind(Button.CommandParameterProperty, new Binding());
            return chip;
        }
    }
}
