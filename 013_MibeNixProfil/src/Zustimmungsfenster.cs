using System.Windows;
using System.Windows.Controls;

namespace MibeNix.Profil;

/// <summary>Ein Zustimmungsfenster: eine klare Frage, ein Ja- und ein
/// Abbruch-Knopf.</summary>
public partial class Zustimmungsfenster : Window
{
    /// <summary>Ob zugestimmt wurde — der Aufrufer liest das nach dem Schliessen.</summary>
    public bool Bestaetigt { get; private set; }

    /// <summary>Ob der Gast den Infobereich geöffnet hat — die Sperre „erst lesen,
    /// dann bestätigen": der Widerrufsverzicht verlangt ein bewusstes Lesen.</summary>
    public bool DetailGeoeffnet { get; private set; }

    private readonly string _detailTitel;
    private readonly string _detailText;

    /// <summary>Setzt Überschrift, Text, Haken und die Texte des Infobereichs.
    /// `zeigeDetaillink: false` blendet die Zeile „Zum Lesen tippst du …"
    /// aus.</summary>
    public Zustimmungsfenster(string titel, string text, string haken,
        string detailTitel, string detailText, bool zeigeDetaillink = true)
    {
        InitializeComponent();
        // Null detail texts become empty strings before they reach the explanation window.
        _detailTitel = detailTitel ?? "";
        _detailText = detailText ?? "";
        Titelfeld.Text = titel;
        Textfeld.Text = text;
        Haken.Content = new TextBlock { Text = haken, TextWrapping = TextWrapping.Wrap };
        if (!zeigeDetaillink) Detailzeile.Visibility = Visibility.Collapsed;
        // Das System-X schliesst das Fenster wie ein Abbruch.
        Closing += (_, e) =>
        {
            if (Bestaetigt) return;
            e.Cancel = false;
        };
    }

    private void Detaillink_Click(object sender, RoutedEventArgs e)
    {
        // Set before the explanation opens, so opening counts as read even if it is closed at
        // once.
        DetailGeoeffnet = true;
        // A warning about unread text no longer applies once the link has been opened.
        Warnung.Visibility = Visibility.Collapsed;
        new Erklaerungfenster(_detailTitel, _detailText) { Owner = this }.ShowDialog();
    }

    // Die Warnung verschwindet, sobald der Gast den Haken ändert.
    private void Haken_Changed(object sender, RoutedEventArgs e) =>
        Warnung.Visibility = Visibility.Collapsed;

    private void Bestaetigen_Click(object sender, RoutedEventArgs e)
    {
        // The reading lock applies only while the detail line is visible, so with zeigeDetaillink
        // false only the tick is required.
        if (Detailzeile.Visibility == Visibility.Visible && !DetailGeoeffnet)
        {
            Warnung.Text = "Bitte lies zuerst dein Widerrufsrecht (Link oben).";
            Warnung.Visibility = Visibility.Visible;
            return;
        }
        // Der Verzicht braucht den bewussten Haken.
        if (Haken.IsChecked != true)
        {
            Warnung.Text = "Bitte bestätige zuerst den Verzicht auf dein Widerrufsrecht.";
            Warnung.Visibility = Visibility.Visible;
            return;
        }
        // Set before closing so the Closing handler returns early; any other close leaves it
        // false, which the caller reads as declining.
        Bestaetigt = true;
        // Setting DialogResult requires that the window was shown with ShowDialog.
        DialogResult = true;
        Close();
    }

    private void Abbrechen_Click(object sender, RoutedEventArgs e)
    {
        Bestaetigt = false;
        DialogResult = false;
        Close();
    }
}
