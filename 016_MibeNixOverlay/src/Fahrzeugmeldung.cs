using System.Windows.Controls;

namespace MibeNix.Overlay;

/// <summary>
/// Die Ansage im selben Rahmen wie die Nachricht, eine Zeile darüber.
/// </summary>
public partial class Fahrzeugmeldung : UserControl
{
    public Fahrzeugmeldung()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Sets both lines and shows the card; it stays up until Blende.
    /// </summary>
    public void Zeige(string titel, string text)
    {
        Ueberschrift.Text = titel;
        Beschreibung.Text = text;
        Visibility = System.Windows.Visibility.Visible;
    }

    public void Blende()
    {
        Visibility = System.Windows.Visibility.Collapsed;
    }
}
