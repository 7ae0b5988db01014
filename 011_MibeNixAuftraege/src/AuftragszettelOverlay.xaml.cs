using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Auftraege;

/// <summary>Der Auftragszettel über einem Spiel im Vollbild, mittig über dem Spielfenster</summary>
public partial class AuftragszettelOverlay : Window
{
    private AuftragszettelOverlay()
    {
        InitializeComponent();
    }

    public static void Zeige(JobRow zeile, Func<nint>? spielfenster, Func<nint, bool>? nachVorn = null)
    {
        // Built without a delivery protocol, so only the slip itself is shown.
        AuftragszettelOverlay fenster = new() { Anzeige = { Document = JobSlip.Erzeuge(zeile) } };
        // Mauszeiger freigeben, Fenster zeigen und nach vorn holen; nach dem Layout über das Spielfenster setzen
        ClipCursor(0);
        fenster.Show();
        fenster.Activate();
        // The handle only exists after Show.
        nint selbst = new WindowInteropHelper(fenster).Handle;
        if (selbst != 0 && nachVorn is not null)
            nachVorn(selbst);
        // ActualWidth and ActualHeight are zero until layout has run. At ApplicationIdle the
        // SizeToContent height is known.
        fenster.Dispatcher.InvokeAsync(() => fenster.Zentriere(spielfenster), DispatcherPriority.ApplicationIdle);
    }

    /// <summary>Mittig über dem Spielfenster, ohne Spielfenster mittig in der Arbeitsfläche</summary>
    private void Zentriere(Func<nint>? spielfenster)
    {
        nint spiel = spielfenster?.Invoke() ?? 0;
        if (spiel == 0 || !GetWindowRect(spiel, out Rahmen rahmen))
        {
            Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - ActualWidth) / 2;
            Top = SystemParameters.WorkArea.Top + (SystemParameters.WorkArea.Height - ActualHeight) / 2;
            return;
        }
        // WorkArea und das WPF-Fenster rechnen in geräteunabhängigen Einheiten, GetWindowRect in physischen Pixeln;
        // ohne Umrechnung säße der Zettel bei Anzeigeskalierung neben der Mitte.
        System.Windows.Media.Matrix m = PresentationSource.FromVisual(this)
            ?.CompositionTarget?.TransformFromDevice ?? System.Windows.Media.Matrix.Identity;
        // Example at 150 % scaling: a game window from 0 to 1920 px has its centre at 960 px,
        // which is placed at 640 units.
        Point mitte = m.Transform(new Point((rahmen.Links + rahmen.Rechts) / 2d, (rahmen.Oben + rahmen.Unten) / 2d));
        Left = mitte.X - ActualWidth / 2;
        Top = mitte.Y - ActualHeight / 2;
    }

    private void AufTasteGedrueckt(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    /// <summary>
    /// This only closes the window. No signature is taken here.
    /// </summary>
    private void AufUnterschreibenGeklickt(object sender, RoutedEventArgs e) => Close();

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint fenster, out Rahmen rahmen);

    [DllImport("user32.dll")]
    private static extern bool ClipCursor(nint rahmen);

    /// <summary>
    /// The field order must match the Win32 RECT layout: left, top, right, bottom.
    /// </summary>
    private struct Rahmen
    {
        public int Links, Oben, Rechts, Unten;
    }
}
