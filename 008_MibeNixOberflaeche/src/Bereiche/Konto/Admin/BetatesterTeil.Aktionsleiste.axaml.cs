/*
 * Builds the per-tester action bar as a wrap panel of buttons made by one factory method. Each
 * button binds its visibility to a boolean on the entry it inherits as data context. Its command
 * comes from the data context of the nearest UserControl ancestor, and the entry itself is passed
 * as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Aktionsleiste je Betatester: Annehmen, Ablehnen, Erinnern, Pausieren,
/// Wieder aktiv und Entziehen, jeweils nur im passenden Zustand sichtbar.
/// Der Eintrag selbst wird als <c>CommandParameter</c> an die Befehle
/// des Adminpanels übergeben.
/// </summary>
public partial class BetatesterTeil : UserControl
{
    private static WrapPanel BaueAktionsleiste()
    {
        var leiste = new WrapPanel();

        leiste.Children.Add(Aktionsknopf("Annehmen", "PsBrushFahrt", "BetatesterAnnehmenCommand", "KannAnnehmen"));

        var ohneDiscord = Aktionsknopf("Annehmen", "PsBrushFahrt", null, "OhneDiscord");
        ohneDiscord.IsEnabled = false;
        ToolTip.SetTip(ohneDiscord, "Ohne Discord geht keine Rolle");
        // Without this, a disabled button would not show its tooltip, so the reason would stay
        // hidden.
        ToolTip.SetShowOnDisabled(ohneDiscord, true);
        leiste.Children.Add(ohneDiscord);

        leiste.Children.Add(Aktionsknopf("Ablehnen", "PsBrushDanger", "BetatesterAblehnenCommand", "KannAblehnen"));
        leiste.Children.Add(Aktionsknopf("Erinnern", null, "BetatesterErinnernCommand", "KannErinnern"));
        leiste.Children.Add(Aktionsknopf("Pausieren", "PsBrushPause", "BetatesterPausierenCommand", "KannPausieren"));
        leiste.Children.Add(Aktionsknopf("Wieder aktiv", "PsBrushFahrt", "BetatesterReaktivierenCommand", "IstPausiert"));
        leiste.Children.Add(Aktionsknopf("Entziehen", "PsBrushDanger", "BetatesterEntziehenCommand", "KannEntziehen"));

        return leiste;
    }

    private static Button Aktionsknopf(string text, string? farbe, string? befehl, string sichtbarkeit)
    {
        var knopf = new Button
        {
            Padding = new Thickness(9, 3, 9, 3),
            FontSize = 12,
            Margin = new Thickness(0, 0, 6, 0),
            Content = text,
        };

        // A resource observable re-resolves the key once the button is in the tree and follows
        // later resource changes.
        knopf.Bind(StyledElement.ThemeProperty, knopf.GetResourceObservable("Adminknopf"));

        // With no colour key, as for Erinnern, the foreground comes from the theme.
        if (farbe is not null)
        {
            knopf.Bind(Button.ForegroundProperty, knopf.GetResourceObservable(farbe));
        }

        if (befehl is not null)
        {
            knopf.Bind(Button.CommandProperty, new Binding("DataContext." + befehl)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl),
                },
            });
            // An empty binding yields the button's own data context, which is the entry.
            knopf.Bind(Button.CommandParameterProperty, new Binding());
        }

        knopf.Bind(Visual.IsVisibleProperty, new Binding(sichtbarkeit));

        return knopf;
    }
}
