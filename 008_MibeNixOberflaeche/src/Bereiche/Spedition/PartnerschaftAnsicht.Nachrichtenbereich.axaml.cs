/*
 * Builds the partnership view's message section in code and binds every part by property name to
 * the current DataContext. A hint text shows when there is no history, an item list renders each
 * message through NachrichtenEintragBauen, an input row pairs a text box with a send button, and
 * an error line sits below. The control keeps no state of its own, so visibility, text and sending
 * all come from the bound object.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bausteine;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public partial class PartnerschaftAnsicht : Avalonia.Controls.UserControl
{
    private Control NachrichtenBereichBauen()
    {
        var bereich = new StackPanel
        {
            Margin = new Thickness(0, 12, 0, 0)
        };
        // The whole section, notice, list, input and error, hides together when
        // GespraechOffen is false.
        bereich.Bind(Visual.IsVisibleProperty, new Binding("GespraechOffen"));

        var hinweis = new TextBlock
        {
            Theme = this.FindResource("PsMessname") as ControlTheme,
            TextWrapping = TextWrapping.Wrap
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Leertext"));
        hinweis.Bind(Visual.IsVisibleProperty, new Binding("KeinVerlauf"));
        bereich.Children.Add(hinweis);

        var nachrichten = new ItemsControl();
        nachrichten.Bind(ItemsControl.ItemsSourceProperty, new Binding("Verlauf"));
        // The template is typed, so only items that are Partnernachricht are built through
        // NachrichtenEintragBauen.
        nachrichten.ItemTemplate = new FuncDataTemplate<Partnernachricht>((nachricht, _) => NachrichtenEintragBauen(nachricht));
        bereich.Children.Add(nachrichten);

        var eingabeZeile = new DockPanel
        {
            Margin = new Thickness(0, 8, 0, 0)
        };

        var sendenKnopf = new Button
        {
            Theme = this.FindResource("PsPrimaryButton") as ControlTheme,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(18, 7, 18, 7),
            Content = new TextExtension("Senden").ProvideValue(null!)
        };
        // The button is added before the text box because the DockPanel fills the leftover width
        // with its last child. Swapping the order would let the button take the stretched space.
        DockPanel.SetDock(sendenKnopf, Dock.Right);
        // The button is disabled whenever KannSchreiben is false, whatever the command would
        // allow.
        sendenKnopf.Bind(InputElement.IsEnabledProperty, new Binding("KannSchreiben"));
        sendenKnopf.Bind(Button.CommandProperty, new Binding("SchreibeCommand"));
        eingabeZeile.Children.Add(sendenKnopf);

        var eingabe = new TextBox
        {
            Theme = this.FindResource("PsTextBox") as ControlTheme,
            Padding = new Thickness(10, 8, 10, 8),
            TextWrapping = TextWrapping.Wrap
        };
        // TextMaximum caps how many characters the user can type into the draft.
        eingabe.Bind(TextBox.MaxLengthProperty, new Binding("TextMaximum"));
        // Two-way so that typed text reaches Entwurf for the send command.
        eingabe.Bind(TextBox.TextProperty, new Binding("Entwurf") { Mode = BindingMode.TwoWay });
        eingabeZeile.Children.Add(eingabe);

        bereich.Children.Add(eingabeZeile);

        var fehler = new TextBlock
        {
            Theme = this.FindResource("PsMessname") as ControlTheme,
            Margin = new Thickness(0, 6, 0, 0),
            TextWrapping = TextWrapping.Wrap,
            Foreground = this.FindResource("PsBrushDanger") as IBrush
        };
        fehler.Bind(TextBlock.TextProperty, new Binding("Gespraechsfehler"));
        // Visibility is bound separately from the text, so an error string stays hidden until
        // ZeigeGespraechsfehler is true.
        fehler.Bind(Visual.IsVisibleProperty, new Binding("ZeigeGespraechsfehler"));
        bereich.Children.Add(fehler);

        return bereich;
    }
}
