using System.Windows;
using System.Windows.Controls;
using MibeNix.Contracts.Companies;

namespace MibeNix.Profil;

/// <summary>
/// Das Formular fuer die Rechnungsdaten: Name, Anschrift, Land, E-Mail. Die Angaben
/// werden vor dem Weitergehen geprueft; eine Beanstandung erscheint im Fenster.
/// </summary>
public partial class Rechnungsdatenfenster
{
    /// <summary>Ob der Spieler das Formular abgeschickt hat (nicht nur geschlossen).</summary>
    public bool Bestaetigt { get; private set; }

    /// <summary>Die Empfaengerangaben — nur fuer ein bestaetigtes Formular gesetzt.</summary>
    public Rechnungsdaten? Daten { get; private set; }

    /// <param name="steamId">Die Steam-ID des angemeldeten Spielers, zur Anzeige.</param>
    public Rechnungsdatenfenster(string steamId)
    {
        InitializeComponent();
        SteamIdFeld.Text = steamId;
    }

    private void Weiter_Click(object sender, RoutedEventArgs e)
    {
        // A missing selection or tag gives an empty country code, which is left to the rules to
        // reject.
        var landCode = (LandFeld.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
        var daten = new Rechnungsdaten(VornameFeld.Text, NachnameFeld.Text, StrasseFeld.Text,
            PlzFeld.Text, OrtFeld.Text, landCode, EmailFeld.Text);

        var beanstandung = Rechnungsdatenregeln.Beanstandung(daten);
        if (beanstandung is not null)
        {
            // The window stays open. The warning stays visible until a valid submission closes the
            // window.
            Warnung.Text = beanstandung;
            Warnung.Visibility = Visibility.Visible;
            return;
        }

        // Daten is set only after the rules pass. Daten is therefore non-null exactly when
        // Bestaetigt is true.
        Daten = daten;
        Bestaetigt = true;
        DialogResult = true;
        Close();
    }

    private void Abbrechen_Click(object sender, RoutedEventArgs e)
    {
        Bestaetigt = false;
        // Setting DialogResult ends ShowDialog. Close follows for the case where the window was
        // not shown modally.
        DialogResult = false;
        Close();
    }
}
