using System.Windows;

namespace MibeNix.Profil;

/// <summary>
/// Ein erklaerendes Fenster: Titel, Text, ein OK.
/// Den Text schreibt der Aufrufer; dieses Fenster ist nur der
/// Bildschirm dazu.
/// </summary>
public partial class Erklaerungfenster : Window
{
    /// <param name="titel">Die Ueberschrift im Fenster.</param>
    /// <param name="text">Der Text — mehrere Absaetze, mit freien Zeilen getrennt.</param>
    public Erklaerungfenster(string titel, string text)
    {
        InitializeComponent();
        // The named fields exist only after InitializeComponent has loaded the XAML, so the texts
        // are set after it.
        Titelfeld.Text = titel;
        Textfeld.Text = text;
    }

    private void Schliessen_Click(object sender, RoutedEventArgs e) => Close();
}
