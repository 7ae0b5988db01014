/*
 * A borderless strip window that sits over the top edge of another window. Once its native handle
 * exists, the extended style bits are added to it. The other window must call Folge whenever its
 * position or width changes.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MibeNix.Views;

/// <summary>
/// Der Lichterketten-Streifen am Anmeldefenster: ein durchklickbarer und
/// nicht aktivierbarer Aufsatz auf dessen Oberkante.
/// </summary>
public partial class Halloweenaufsatz : Window
{
    private const int ErweiterterStil = -20;
    private const int StilDurchklickbar = 0x20;
    private const int StilWerkzeugfenster = 0x80;
    private const int StilOhneAktivierung = 0x0800_0000;
    private const double Aufliegen = 48;

    public Halloweenaufsatz()
    {
        InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        var fenster = new WindowInteropHelper(this).Handle;
        // The handle only exists from OnSourceInitialized onward. OR-ing keeps the style bits that
        // are already set.
        SetWindowLong(fenster, ErweiterterStil,
            GetWindowLong(fenster, ErweiterterStil) | StilDurchklickbar | StilWerkzeugfenster | StilOhneAktivierung);
    }

    /// <summary>Zieht den Streifen zum Anmeldefenster mit, Straenge liegen an der Rahmenkante.</summary>
    public void Folge(Window fenster)
    {
        Width = fenster.ActualWidth;
        Left = fenster.Left;
        // With a Height of 100, the top lands 52 units above the window, so the lower 48 units
        // overlap it.
        Top = fenster.Top - Height + Aufliegen;
    }

    [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
    private static extern int GetWindowLong(IntPtr fenster, int abschnitt);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
    private static extern int SetWindowLong(IntPtr fenster, int abschnitt, int wert);
}
