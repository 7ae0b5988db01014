using System.Diagnostics;
using System.Runtime.InteropServices;

namespace MibeNix.Services;

/// <summary>Das Spielfenster.</summary>
public static class Spielfenster
{
    private static readonly string[] Prozesse = ["eurotrucks2", "amtrucks"];
    private const int Herstellen = 9; // SW_RESTORE

    /// <summary>Ein Spielfenster, sonst null. Ist das Spiel schon im Vordergrund, gewinnt dessen
    /// Fenster.</summary>
    public static nint Finde()
    {
        var offen = new List<nint>();
        foreach (var name in Prozesse)
        {
            var prozesse = Process.GetProcessesByName(name);
            try
            {
                foreach (var prozess in prozesse)
                {
                    // A process without a main window yields zero and is skipped.
                    var fenster = prozess.MainWindowHandle;
                    // Minimierte Fenster zählen nicht.
                    if (fenster != nint.Zero && !IsIconic(fenster)) offen.Add(fenster);
                }
            }
            finally
            {
                // Every process is disposed even when reading a handle throws, so handles do not
                // pile up.
                foreach (var prozess in prozesse) prozess.Dispose();
            }
        }

        return Waehle(offen, GetForegroundWindow());
    }

    /// <summary>Wählt aus den offenen Fenstern. Steht eines davon im Vordergrund, gewinnt es, und
    /// sonst das erste. Ist die Fensterliste leer, ist das Ergebnis null.</summary>
    public static nint Waehle(IReadOnlyList<nint> kandidaten, nint vorn)
    {
        if (kandidaten.Count == 0) return nint.Zero;
        // The order of Prozesse decides the fallback, so a eurotrucks2 window is taken before an
        // amtrucks one.
        return kandidaten.Contains(vorn) ? vorn : kandidaten[0];
    }

    /// <summary>Bloß Prozessnamen, kein Fenster. Die gefundenen Prozesse werden wieder freigegeben,
    /// damit bei häufigem Aufruf keine Handles offen bleiben.</summary>
    public static bool Laeuft(bool ats)
    {
        var prozesse = Process.GetProcessesByName(ats ? "amtrucks" : "eurotrucks2");
        try
        {
            return prozesse.Length > 0;
        }
        finally
        {
            foreach (var prozess in prozesse) prozess.Dispose();
        }
    }

    [DllImport("user32.dll")]
    private static extern bool IsIconic(nint fenster);
    [DllImport("user32.dll")]
    private static extern nint GetForegroundWindow();
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint fenster);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(nint fenster, int wie);

    /// <summary>Ob das Fenster im Vordergrund steht.</summary>
    public static bool IstImVordergrund(nint fenster) => fenster != nint.Zero && GetForegroundWindow() == fenster;

    /// <summary>Das Fenster im Vordergrund.</summary>
    public static nint Vordergrund() => GetForegroundWindow();

    /// <summary>Holt das Spielfenster in den Vordergrund und meldet, ob es gelang.
    /// AttachThreadInput hebt dabei die Sperre um das fremde Vordergrundfenster auf, an der
    /// SetForegroundWindow allein scheitern würde.</summary>
    public static bool HolNachVorn(nint fenster)
    {
        if (fenster == nint.Zero) return false;

        var vordergrund = GetForegroundWindow();
        // The window is already in front, so success is reported without touching any input queue.
        if (vordergrund == fenster) return true;

        // Only the thread id is wanted, so no process-id buffer is passed. With no foreground
        // window the result is 0.
        var threadDesVordergrunds = GetWindowThreadProcessId(vordergrund, nint.Zero);
        var eigenerThread = GetCurrentThreadId();
        // Attach only to a foreign thread. A zero id or our own thread leaves the input queues
        // separate.
        var angefuegt = threadDesVordergrunds != 0 &&
                        threadDesVordergrunds != eigenerThread &&
                        AttachThreadInput(eigenerThread, threadDesVordergrunds, true);
        try
        {
            // A minimized window is restored first. SW_RESTORE also brings back its earlier size
            // and position.
            if (IsIconic(fenster)) ShowWindow(fenster, Herstellen);
            return SetForegroundWindow(fenster);
        }
        finally
        {
            // Detaching in finally, and only after a successful attach, keeps the queues from
            // staying joined if a call throws.
            if (angefuegt) AttachThreadInput(eigenerThread, threadDesVordergrunds, false);
        }
    }

    [DllImport("user32.dll")]
    private static extern bool AttachThreadInput(uint von, uint nach, bool anhaengen);
    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(nint fenster, nint prozess);
    [DllImport("kernel32.dll")]
    private static extern uint GetCurrentThreadId();
}
