/*
 * Builds one row of the user list in code: a card whose style class follows the row item's status
 * flags and which shows the item's title and detail text, plus a button for opening bot details.
 * Card and button both sit in the grid's single cell, so the stretched button covers the card. All
 * bindings read from the row's data context, except the command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

public partial class BenutzerTeil : UserControl {
    private Grid ErstelleBenutzerZeile() {
        var zeile = new Grid();

        var karte = new Border();
        karte.Classes.Add("pruef");
        // Each flag adds or removes its class on its own, so more than one of these classes can
        // apply at once.
        karte.BindClass("gut", new Binding("IstGut"), null);
        karte.BindClass("warn", new Binding("IstWarnung"), null);
        karte.BindClass("schlecht", new Binding("IstSchlecht"), null);
        karte.Margin = new Thickness(0, 0, 10, 0);
        karte.Padding = new Thickness(12, 10, 12, 10);
        karte.CornerRadius = new CornerRadius(12);
        karte.BorderThickness = new Thickness(1);
        // If the resource is missing or is not a brush, the cast yields null and the card gets no
        // background.
        karte.Background = this.FindResource("PsBrushSurface") as IBrush;
        zeile.Children.Add(karte);

        var inhalt = new StackPanel();
        karte.Child = inhalt;

        var titel = new TextBlock {
            FontFamily = this.FindResource("PsFont") as FontFamily ?? FontFamily.Default,
            FontSize = 13.5,
            FontWeight = FontWeight.SemiBold,
            Foreground = this.FindResource("PsBrushTextPrimary") as IBrush,
            TextWrapping = TextWrapping.Wrap
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        inhalt.Children.Add(titel);

        var detail = new TextBlock {
            FontFamily = this.FindResource("PsFont") as FontFamily ?? FontFamily.Default,
            FontSize = 12.5,
            Foreground = this.FindResource("PsBrushTextQuiet") as IBrush,
            TextWrapping = TextWrapping.Wrap
        };
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        inhalt.Children.Add(detail);

        var botKnopf = new Button {
            Theme = this.FindResource("PsHuelle") as ControlTheme,
            Margin = new Thickness(0, 0, 10, 0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        ToolTip.SetTip(botKnopf, "Bot-Detail öffnen");
        // The button only shows for items whose HatBot is true.
        botKnopf.Bind(Visual.IsVisibleProperty, new Binding("HatBot"));
        // The command is taken from the data context of the nearest enclosing UserControl, so that
        // context must expose OeffneBotdetailCommand.
        botKnopf.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(AdminpanelViewModel.OeffneBotdetailCommand)) {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A binding with no path passes the row item itself as the command parameter.
        botKnopf.Bind(Button.CommandParameterProperty, new Binding());
        zeile.Children.Add(botKnopf);

        return zeile;
    }
}
