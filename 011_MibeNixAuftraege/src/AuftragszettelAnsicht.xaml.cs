using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftraege;

/// <summary>Zeigt den ausgefüllten Auftragszettel in einem gewöhnlichen Fenster, nur zum Ansehen.</summary>
public partial class AuftragszettelAnsicht : Window
{
    private AuftragszettelAnsicht()
    {
        InitializeComponent();
    }

    /// <summary>Öffnet den Zettel des Auftrags, auf Wunsch mit Ablieferprotokoll</summary>
    public static void Zeige(JobRow zeile, Ablieferprotokoll? protokoll = null)
    {
        AuftragszettelAnsicht fenster = new() { Untertitel = { Text = $"Auftrag #{zeile.Id} · {zeile.DriverName}" } };
        fenster.Anzeige.Document = JobSlip.Erzeuge(zeile, protokoll);
        // Keeps the window 40 units shorter than the work area, so SizeToContent cannot push it
        // past the screen.
        fenster.MaxHeight = SystemParameters.WorkArea.Height - 40;

        // Mit geladenem Hauptfenster gehört der Zettel diesem und öffnet sich mittig darüber, sonst mittig auf dem Schirm
        Window? eigentuemer = Application.Current?.MainWindow;
        // A window cannot own itself. If it is the first window created, the new window may
        // already have become MainWindow.
        if (eigentuemer is { IsLoaded: true } && eigentuemer != fenster)
        {
            fenster.Owner = eigentuemer;
            fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        fenster.Show();
    }

    private void AufTasteGedrueckt(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    private void AufSchliessenGeklickt(object sender, RoutedEventArgs e) => Close();
}
