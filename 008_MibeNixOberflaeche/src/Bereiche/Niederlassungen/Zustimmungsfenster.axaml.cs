/*
 * Shows a consent dialog whose result comes back through Close: confirming returns a Zustimmung
 * built from whether the detail text was opened, and cancelling returns null. Confirming needs the
 * detail text opened (when its link is visible) and the box ticked; otherwise a translated warning
 * is shown, which opening the details or clicking the box hides again.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Profil;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>
/// Die Zustimmungsabfrage zum Verzicht auf das Widerrufsrecht. Unten gibt es
/// einen Abbrechen-Knopf neben dem Bestätigen-Knopf.
/// Die Antwort wird als `Zustimmung` zurückgegeben - null bei Abbrechen.
/// </summary>
public partial class Zustimmungsfenster : Window
{
    /// <summary>
    /// Becomes true on the first detail click and is never reset, even when the details are
    /// collapsed again.
    /// </summary>
    private bool _detailGeoeffnet;

    public Zustimmungsfenster()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false for zeigeDetaillink hides the link and also drops the must-read check in
    /// AufBestaetigen.
    /// </summary>
    public Zustimmungsfenster(string titel, string text, string haken,
        string detailTitel, string detailText, bool zeigeDetaillink = true) : this()
    {
        Titelfeld.Text = titel;
        Textfeld.Text = text;
        Haken.Content = new TextBlock { Text = haken, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
        Detailtitelfeld.Text = detailTitel ?? "";
        Detailtextfeld.Text = detailText ?? "";
        Detailknopf.IsVisible = zeigeDetaillink;
    }

    private void AufDetaillink(object? sender, RoutedEventArgs e)
    {
        _detailGeoeffnet = true;
        Warnung.IsVisible = false;
        // Each click toggles the panel, so a second click collapses it.
        Detailfeld.IsVisible = !Detailfeld.IsVisible;
    }

    private void AufHaken(object? sender, RoutedEventArgs e) => Warnung.IsVisible = false;

    private void AufBestaetigen(object? sender, RoutedEventArgs e)
    {
        // Erst lesen, dann darf bestätigt werden.
        if (Detailknopf.IsVisible && !_detailGeoeffnet)
        {
            Warnung.Text = Uebersetzung.Text("Bitte lies zuerst dein Widerrufsrecht (Link oben).");
            Warnung.IsVisible = true;
            return;
        }
        // IsChecked is a nullable bool, so an indeterminate null state also counts as not ticked.
        if (Haken.IsChecked != true)
        {
            Warnung.Text = Uebersetzung.Text("Bitte bestätige zuerst den Verzicht auf dein Widerrufsrecht.");
            Warnung.IsVisible = true;
            return;
        }
        // With the link hidden and never opened, this passes false.
        Close(new Zustimmung(_detailGeoeffnet));
    }

    private void AufAbbrechen(object? sender, RoutedEventArgs e) => Close(null);
}
