/*
 * Builds one entry card in code: a header row with title and amount, then a message, a hint and an
 * unlock button, stacked inside a rounded border. Every text and the button label are bound to the
 * card's inherited DataContext. The button's command is taken from the enclosing ItemsControl, and
 * themes and brushes are looked up by key through Ressource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace MibeNix.Oberflaeche.Handy;

/// <summary>Karte je Eintrag: Titel und Betrag nebeneinander, Meldung, Hinweis, Freischaltknopf.</summary>
public partial class HandyFinanzenAnsicht : UserControl
{
    /// <summary>
    /// Each call creates a fresh set of controls, and the binding paths resolve against whatever
    /// DataContext the card later inherits.
    /// </summary>
    private static Control ErstelleKarte()
    {
        var titel = new TextBlock
        {
            Theme = Ressource<ControlTheme>("PsBody"),
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        titel.Bind(TextBlock.TextProperty, new Binding("Titel"));

        var betrag = new TextBlock
        {
            Theme = Ressource<ControlTheme>("PsBody"),
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(10, 0, 0, 0)
        };
        // Column 1 is the Auto column, so the amount keeps its natural width on the right while
        // the title fills the star column and wraps.
        Grid.SetColumn(betrag, 1);
        betrag.Bind(TextBlock.TextProperty, new Binding("Betrag"));

        var kopf = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        kopf.Children.Add(titel);
        kopf.Children.Add(betrag);

        var meldung = new TextBlock
        {
            Theme = Ressource<ControlTheme>("Klein"),
            Margin = new Thickness(0, 4, 0, 0),
            TextWrapping = TextWrapping.Wrap
        };
        meldung.Bind(TextBlock.TextProperty, new Binding("Meldung"));

        var hinweis = new TextBlock
        {
            Theme = Ressource<ControlTheme>("Klein"),
            Margin = new Thickness(0, 4, 0, 8),
            Foreground = Ressource<IBrush>("PsBrushAccent")
        };
        hinweis.Bind(TextBlock.TextProperty, new Binding("Hinweis"));

        var knopf = new Button
        {
            Theme = Ressource<ControlTheme>("PsQuietButton"),
            Padding = new Thickness(14, 6),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        knopf.Bind(ContentControl.ContentProperty, new Binding("KnopfText"));
        // The card's DataContext is the entry, so the command is read from the DataContext of the
        // nearest ItemsControl ancestor; without such an ancestor this binding has no source.
        knopf.Bind(Button.CommandProperty, new Binding("DataContext.FreischaltenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // A binding with no path passes the whole entry as the command parameter.
        knopf.Bind(Button.CommandParameterProperty, new Binding());

        var inhalt = new StackPanel();
        inhalt.Children.Add(kopf);
        inhalt.Children.Add(meldung);
        inhalt.Children.Add(hinweis);
        inhalt.Children.Add(knopf);

        return new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(12, 10),
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(1),
            BorderBrush = Ressource<IBrush>("PsBrushBorder"),
            Child = inhalt
        };
    }

    /// <summary>
    /// Yields null when there is no current Application, when the key is not found, or when the
    /// value is not a T, and the initializers then assign that null.
    /// </summary>
    private static T? Ressource<T>(string schluessel) where T : class =>
        Application.Current is { } anwendung && anwendung.TryFindResource(schluessel, out var wert)
            ? wert as T
            : null;
}
