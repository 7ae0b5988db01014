/*
 * Builds the profile view's text controls in code: each static factory returns a new TextBlock or
 * StackPanel whose text is bound by property name to the data context it inherits. Styles and
 * brushes come from application resources for the current theme variant.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Die Textbausteine der Profilseite: Messtext, Wert, Abschnitt und Hinweis.
/// </summary>
public partial class ProfilAnsicht : UserControl
{
    private static T? Ressource<T>(string schluessel) where T : class
    {
        var app = Application.Current;
        // The lookup follows the active theme variant, so theme-specific dictionaries resolve. If
        // there is no application, no matching key, or a value of another type, the result is null
        // instead of an exception.
        if (app is not null && app.TryGetResource(schluessel, app.ActualThemeVariant, out var wert))
        {
            return wert as T;
        }
        return null;
    }

    private static TextBlock MessText()
    {
        return new TextBlock
        {
            Theme = Ressource<ControlTheme>("PsMessname")
        };
    }

    private static Control BaueWertText()
    {
        var text = new TextBlock();
        // A path-only binding resolves against the inherited DataContext, so the item must expose
        // "Wert".
        text.Bind(TextBlock.TextProperty, new Binding("Wert"));
        return text;
    }

    private static Control BaueAbschnitt()
    {
        var panel = new StackPanel
        {
            Margin = new Thickness(0, 6, 0, 0)
        };

        // Each MessText call creates its own TextBlock, because a control can sit under only one
        // parent.
        var titel = MessText();
        titel.FontWeight = FontWeight.SemiBold;
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));
        panel.Children.Add(titel);

        var beschreibung = MessText();
        beschreibung.TextWrapping = TextWrapping.Wrap;
        beschreibung.Bind(TextBlock.TextProperty, new Binding("Beschreibung"));
        panel.Children.Add(beschreibung);

        var fehler = MessText();
        fehler.TextWrapping = TextWrapping.Wrap;
        fehler.Foreground = Ressource<IBrush>("PsBrushDanger");
        fehler.Bind(TextBlock.TextProperty, new Binding("Fehlermeldung"));
        // The error line is shown only while HatFehler is true.
        fehler.Bind(Visual.IsVisibleProperty, new Binding("HatFehler"));
        panel.Children.Add(fehler);

        return panel;
    }

    private static Control BaueHinweisText()
    {
        var text = MessText();
        text.Margin = new Thickness(0, 2, 0, 0);
        text.TextWrapping = TextWrapping.Wrap;
        text.Bind(TextBlock.TextProperty, new Binding("Hinweis"));
        return text;
    }
}
