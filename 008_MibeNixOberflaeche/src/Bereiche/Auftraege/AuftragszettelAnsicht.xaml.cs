using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege
{
    /// <summary>
    /// Frachtbrief-Dialog für einen Auftrag. Zeigt den Transportschein und das
    /// Ablieferprotokoll in einem Zettel. Hier bestimmt der Inhalt die Höhe,
    /// gedeckelt auf die verfügbare Bildschirmhöhe.
    /// </summary>
    public partial class AuftragszettelAnsicht : Window
    {
        /// <summary>Öffnet den Frachtbrief zur Auftragszeile.</summary>
        /// <param name="zeile">Auftragszeile, deren Transportschein gerendert wird.</param>
        /// <param name="protokoll">Ablieferprotokoll zur Auftragszeile (optional).</param>
        public static void Zeige(JobRow zeile, Ablieferprotokoll? protokoll = null)
        {
            var fenster = new AuftragszettelAnsicht();
            fenster.Untertitel.Text = Uebersetzung.Text("Auftrag #{0} · {1}", zeile.Id, zeile.DriverName);
            fenster.Anzeige.Content = Frachtbrief.Erzeuge(zeile, protokoll, null);

            // Über dem App-Fenster zentriert, wenn es sichtbar ist, sonst mittig
            // auf dem Hauptbildschirm. Höhe bleibt auf die sichtbare Arbeitsfläche
            // gedeckelt (ScrollViewer dahinter), die Breite wie im XAML auf 480 festgelegt.
            var app = Avalonia.Application.Current?.ApplicationLifetime
                as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime;
            var eltern = app?.MainWindow;
            if (eltern != null && eltern.IsVisible)
            {
                // DPI-sicher: Arbeitsfläche und Abzug in logische Einheiten umrechnen.
                var bildschirm = eltern.Screens.ScreenFromWindow(eltern);
                if (bildschirm != null)
                {
                    // WorkingArea is in physical pixels; dividing by Scaling gives
                    // device-independent units, which is what MaxHeight expects. At a 1080-pixel
                    // working area and scale 1.5 this gives 720 - 40 = 680. The 40 leaves margin
                    // so the shadowed border never touches the screen edges.
                    fenster.MaxHeight = bildschirm.WorkingArea.Height / bildschirm.Scaling - 40;
                }
                fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // Passing the owner is what lets CenterOwner take effect and keeps the dialog
                // above the main window.
                fenster.Show(eltern);
            }
            else
            {
                // Without a visible owner, the dialog's own screen list supplies the primary
                // screen; if none is reported, MaxHeight stays unset and only SizeToContent limits
                // the height.
                var bildschirm = fenster.Screens.Primary;
                if (bildschirm != null)
                {
                    fenster.MaxHeight = bildschirm.WorkingArea.Height / bildschirm.Scaling - 40;
                }
                fenster.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                fenster.Show();
            }
        }

        /// <summary>
        /// The borderless window has no system close control, so Escape and the button are the only
        /// ways to dismiss it.
        /// </summary>
        private void AufTasteGedrueckt(object? sender, KeyEventArgs e)
        {
            // Escape schließt den Zettel.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void AufSchliessenGeklickt(object? sender, RoutedEventArgs e) => Close();
    }
}
