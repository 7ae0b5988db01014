/*
 * Shows the overlay preview maximised over the monitor that holds the game window and lets the
 * user drag it to a new spot. The position is stored as relative values _relX and _relY in the
 * range 0 to 1, and Fahrtoverlaylagen.Platz turns them into canvas pixels whenever the lage, the
 * preview size or the canvas size changes. A drag starts on ZiehenAngefordert with mouse capture,
 * each move recomputes the relative values, and losing capture ends the drag and raises
 * PositionGeaendert once.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Overlay;

/// <summary>
/// Der Bühnenrahmen für die Anzeige beim Platzieren. Er legt sich über den Bildschirm des
/// Spiels; Escape schließt ihn. Gezogen wird die Anzeige daraus, nicht das Fenster.
/// </summary>
public partial class Fahrtoverlayplatzierung : Window
{
    /// <summary>
    /// Four ints in the order left, top, right, bottom, matching the Win32 RECT that GetWindowRect
    /// fills.
    /// </summary>
    private struct Rahmen
    {
        public int Links;
        public int Oben;
        public int Rechts;
        public int Unten;
    }

    /// <summary>Die Fläche des Spielfensters.</summary>
    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(nint fenster, out Rahmen rahmen);

    private Fahrtoverlaylage _lage;
    private double _relX;
    private double _relY;
    private Point _griff;
    private bool _wirdGezogen;

    /// <summary>Wird aufgerufen, sobald die Anzeige losgelassen wird.</summary>
    public event Action<double, double>? PositionGeaendert;

    public Fahrtoverlayplatzierung()
    {
        InitializeComponent();
        Vorschau.ZiehenAngefordert += AufZiehenStart;
        Vorschau.MouseMove += AufZiehen;
        Vorschau.MouseLeftButtonUp += AufLosgelassen;
        Vorschau.LostMouseCapture += (_, _) => BeendeZiehen();
        Vorschau.SizeChanged += (_, _) => Platziere();
        Flaeche.SizeChanged += (_, _) => Platziere();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        if (PresentationSource.FromVisual(this) is System.Windows.Interop.HwndSource quelle)
            quelle.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
    }

    /// <summary>Deckt nur den Bereich auf dem Bildschirm des Spiels ab.</summary>
    public void LegeAufBildschirm(Func<nint> sucheSpielfenster)
    {
        // Falls back to the main monitor when the game window is not found or lies on no known
        // screen.
        var schirm = BildschirmDesSpiels(sucheSpielfenster) ?? Bildschirme.Haupt();
        if (schirm is not null)
        {
            // Converts device pixels into WPF units using the main window's transform, or the
            // identity when no presented main window exists.
            var am = (Application.Current?.MainWindow is { } haupt
                && PresentationSource.FromVisual(haupt)?.CompositionTarget is { } ziel)
                ? ziel.TransformFromDevice
                : System.Windows.Media.Matrix.Identity;
            // A tiny window placed at the centre of the chosen screen makes the later maximise use
            // that monitor: a screen at Links 1920 and Breite 2560 gives a centre of 3200 pixels,
            // which is about 2133 units at 150% scaling.
            var mitte = am.Transform(new Point(schirm.Links + schirm.Breite / 2d,
                                               schirm.Oben + schirm.Hoehe / 2d));
            Left = mitte.X;
            Top = mitte.Y;
            Width = 10;
            Height = 10;
        }
        WindowState = WindowState.Maximized;
    }

    public void Setze(Fahrtoverlaylage lage, double relX, double relY)
    {
        // Out-of-range input is clamped, so 1.3 becomes 1 and -0.2 becomes 0.
        _relX = Math.Clamp(relX, 0, 1);
        _relY = Math.Clamp(relY, 0, 1);
        SetzeLage(lage);
    }

    public void SetzeLage(Fahrtoverlaylage lage)
    {
        _lage = lage;
        Vorschau.SetzeLage(lage);
        Platziere();
    }

    public void SetzeSkalierung(double faktor) => Vorschau.SetzeSkalierung(faktor);

    public void ZeigeStand(TelemetrieStand stand, Fahrtoverlayfeld felder) => Vorschau.ZeigeStand(stand, felder);

    private Ankerflaeche Anker => new(0, 0, Flaeche.ActualWidth, Flaeche.ActualHeight);

    private void Platziere()
    {
        var anker = Anker;
        // Before layout the canvas has zero size, so nothing is placed; the SizeChanged handlers
        // call this again later.
        if (anker.Breite <= 0 || anker.Hoehe <= 0) return;

        var ort = Fahrtoverlaylagen.Platz(_lage, _relX, _relY, anker,
            Vorschau.ActualWidth, Vorschau.ActualHeight);
        // Platz may return a fixed width; when it does not, the width is cleared so the preview
        // sizes to its content.
        if (ort.Breite is { } breite)
            Vorschau.Width = breite;
        else
            Vorschau.ClearValue(FrameworkElement.WidthProperty);
        Canvas.SetLeft(Vorschau, ort.Links);
        Canvas.SetTop(Vorschau, ort.Oben);
    }

    private void AufZiehenStart(object sender, MouseButtonEventArgs e)
    {
        // When IstLeiste reports true for the current lage, the preview cannot be dragged.
        if (Fahrtoverlaylagen.IstLeiste(_lage)) return;
        // The grab point inside the preview keeps it from jumping so that its corner sits under
        // the pointer.
        _griff = e.GetPosition(Vorschau);
        // Dragging counts as started only if the capture succeeded.
        _wirdGezogen = Vorschau.CaptureMouse();
    }

    private void AufZiehen(object sender, MouseEventArgs e)
    {
        if (!_wirdGezogen) return;
        // Pointer minus grab offset is the preview's wanted top-left corner, which AusGezogen
        // converts back into relative values.
        var zeiger = e.GetPosition(Flaeche);
        (_relX, _relY) = Fahrtoverlaylagen.AusGezogen(_lage, _relX, _relY,
            zeiger.X - _griff.X, zeiger.Y - _griff.Y, Anker,
            Vorschau.ActualWidth, Vorschau.ActualHeight);
        Platziere();
    }

    private void AufLosgelassen(object sender, MouseButtonEventArgs e)
    {
        // Releasing capture raises LostMouseCapture, which ends the drag; the same path runs if
        // capture is lost in any other way.
        if (_wirdGezogen) Vorschau.ReleaseMouseCapture();
    }

    private void BeendeZiehen()
    {
        // The flag is reset here, so PositionGeaendert fires once per drag.
        if (!_wirdGezogen) return;
        _wirdGezogen = false;
        PositionGeaendert?.Invoke(_relX, _relY);
    }

    /// <summary>Bildschirm des Spielfensters, falls es gefunden wird.</summary>
    private static Bildschirm? BildschirmDesSpiels(Func<nint> sucheSpielfenster)
    {
        // A missing delegate or a zero handle both mean that no game window was found.
        var fenster = sucheSpielfenster?.Invoke() ?? 0;
        if (fenster == 0 || !GetWindowRect(fenster, out var rahmen))
            return null;

        // The centre of the game window uses integer division, and the half-open test means a
        // centre on a shared edge belongs to the right or lower screen.
        var mitteX = (rahmen.Links + rahmen.Rechts) / 2;
        var mitteY = (rahmen.Oben + rahmen.Unten) / 2;
        return Bildschirme.Alle().FirstOrDefault(schirm =>
            mitteX >= schirm.Links && mitteX < schirm.Links + schirm.Breite
            && mitteY >= schirm.Oben && mitteY < schirm.Oben + schirm.Hoehe);
    }

    private void AufTasteGedrueckt(object sender, KeyEventArgs e)
    {
        // Escape closes this window, and the settings window it owns closes with it.
        if (e.Key == Key.Escape) Close();
    }
}
