/*
 * Click-through decoration window that sits above the main window's top edge and overlaps it by a
 * fixed band. Once its handle exists, extended window styles are ORed in so clicks pass through
 * and it never takes activation. Folge matches its width and position to the owner, and every size
 * change recomputes a clip: a plain rectangle on top and a strip with rounded corners below.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace MibeNix.Views;

/// <summary>
///     Weihnachtsschmuck über der Oberkante des Hauptfensters, als durchklickbares Werkzeugfenster ohne Aktivierung.
///     Die untere Auflage liegt im Hauptfenster und hat abgerundete Ecken.
/// </summary>
public partial class Weihnachtsaufsatz
{
    /// <summary>
    /// Selects the extended style slot in GetWindowLong and SetWindowLong.
    /// </summary>
    private const int ErweiterterStil = -20;
    private const int StilDurchklickbar = 0x20;
    private const int StilWerkzeugfenster = 0x80;
    private const int StilOhneAktivierung = 0x8000000;
    /// <summary>
    /// Height of the strip that lies inside the main window; it also sets the clip boundary.
    /// </summary>
    private const double Aufliegen = 64;
    private const double Eckradius = 8;

    public Weihnachtsaufsatz()
    {
        InitializeComponent();
        SizeChanged += AufGroesse;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // Needs the native handle, which only exists once the source is initialised.
        MacheDurchklickbar(new WindowInteropHelper(this).Handle);
    }

    public static void MacheDurchklickbar(IntPtr griff)
    {
        // Reads the current extended style and ORs in the three bits, so the styles already set
        // are kept.
        SetWindowLong(griff, ErweiterterStil,
            GetWindowLong(griff, ErweiterterStil) | StilDurchklickbar | StilWerkzeugfenster | StilOhneAktivierung);
    }

    public void Folge(Window fenster)
    {
        // Uses the owner's ActualWidth, so the overlay spans the rendered width of the window.
        Width = fenster.ActualWidth;
        Left = fenster.Left;

        // Das Gerüst liegt mit einer Strecke im Fenster und steht über dessen Oberkante.
        Top = fenster.Top - Height + Aufliegen;
    }

    private void AufGroesse(object sender, SizeChangedEventArgs e)
    {
        // Height of the upper part; for example, a window 200 high leaves 136 for the top
        // rectangle above the 64-high strip.
        var bucht = ActualHeight - Aufliegen;

        // Oben eine rechteckige Fläche, darunter die Auflage mit abgerundeten Ecken.
        var nische = new RectangleGeometry(new Rect(0, 0, ActualWidth, bucht));
        // Only the lower strip gets corner radius 8, so the rounding matches the main window's
        // corners.
        var auflage = new RectangleGeometry(new Rect(0, bucht, ActualWidth, Aufliegen), Eckradius, Eckradius);
        var flaeche = new CombinedGeometry(GeometryCombineMode.Union, nische, auflage);
        // The geometry is frozen because it is rebuilt and replaced on every size change.
        flaeche.Freeze();

        Flaeche.Clip = flaeche;
    }


    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr fenster, int abschnitt);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr fenster, int abschnitt, int wert);
}
