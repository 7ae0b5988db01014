using Avalonia.Controls;
using Avalonia.Interactivity;

namespace MibeNix.Oberflaeche.Bereiche.Konto.Admin;

/// <summary>
/// Fenster für kurze Bestätigungsfragen der Admin-Aktionen mit Ja/Nein,
/// wobei die Bestätigungstaste als "Gefahr"-Taste dargestellt wird.
/// </summary>
public partial class Rueckfragefenster : Window
{
    public Rueckfragefenster()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Ueberschrift and Inhalt exist only after InitializeComponent, so this constructor chains to
    /// this() before setting their text.
    /// </summary>
    public Rueckfragefenster(string titel, string text) : this()
    {
        Title = titel;
        Ueberschrift.Text = titel;
        Inhalt.Text = text;
    }

    /// <summary>
    /// The dialog result is true; Enter also lands here because this button has IsDefault.
    /// </summary>
    private void AufJa(object? sender, RoutedEventArgs e) => Close(true);

    /// <summary>
    /// Escape also triggers this because the button has IsCancel.
    /// </summary>
    private void AufNein(object? sender, RoutedEventArgs e) => Close(false);
}
