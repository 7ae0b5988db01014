using System;
using System.Runtime.InteropServices;

namespace MibeNix.Overlay;

/// <summary>
/// Die Vordergrundwache: meldet jeden Wechsel des aktiven Fensters sowie Beginn und Ende
/// des Minimierens eines Fensters. Reines Win32-Ereignis-Horchen (WinEvent-Haken).
/// </summary>
public sealed class Vordergrundwache : IDisposable
{
    /// <summary>Das aktive Fenster hat gewechselt oder ein Fenster wird minimiert bzw. wiederhergestellt.</summary>
    public event Action? Gewechselt;

    // Zwei Haken: wer aktiv ist (Vordergrund) — und ob ein Fenster gerade minimiert wird.
    private const uint Vordergrund = 3;       // EVENT_SYSTEM_FOREGROUND
    private const uint MinimierenBeginn = 22;  // EVENT_SYSTEM_MINIMIZESTART
    private const uint MinimierenEnde = 23;    // EVENT_SYSTEM_MINIMIZEEND
    private const uint AusserhalbDesProzesses = 0; // WINEVENT_OUTOFCONTEXT

    /// <summary>
    /// The delegate is kept in a field so the garbage collector cannot collect it while native code
    /// still calls it. Otherwise the callback would target freed memory.
    /// </summary>
    private readonly Rueckruf _rueckruf;       // muss leben, solange der Haken lebt
    private readonly IntPtr _vordergrundHaken;
    private readonly IntPtr _minimierHaken;

    private delegate void Rueckruf(IntPtr haken, uint ereignis, IntPtr fenster,
                                   int objekt, int kind, uint strang, uint zeit);

    [DllImport("user32.dll")]
    private static extern IntPtr SetWinEventHook(
        uint vonEreignis, uint bisEreignis, IntPtr modul, Rueckruf rueckruf,
        uint prozess, uint strang, uint schalter);

    [DllImport("user32.dll")]
    private static extern bool UnhookWinEvent(IntPtr haken);

    /// <summary>Setzt die Win-Ereignis-Haken (aus einem Thread mit Nachrichtenschleife aufrufen).</summary>
    public Vordergrundwache()
    {
        // Every event kind ends up in the same parameterless event. Subscribers must query the
        // current state themselves.
        _rueckruf = (_, _, _, _, _, _, _) => Gewechselt?.Invoke();
        _vordergrundHaken = SetWinEventHook(Vordergrund, Vordergrund, IntPtr.Zero, _rueckruf,
                                            AusserhalbDesProzesses, 0, 0);
        // The range 22 to 23 covers both the start and end of minimizing with one hook.
        _minimierHaken = SetWinEventHook(MinimierenBeginn, MinimierenEnde, IntPtr.Zero, _rueckruf,
                                         AusserhalbDesProzesses, 0, 0);
    }

    /// <summary>Nimmt die Haken wieder ab.</summary>
    public void Dispose()
    {
        // A hook that failed to install (zero) is not unhooked. Calling Dispose twice would unhook
        // the same handles again.
        if (_vordergrundHaken != IntPtr.Zero) UnhookWinEvent(_vordergrundHaken);
        if (_minimierHaken != IntPtr.Zero) UnhookWinEvent(_minimierHaken);
    }
}
