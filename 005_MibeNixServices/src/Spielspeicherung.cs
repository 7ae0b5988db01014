namespace MibeNix.Services;

using System.Runtime.InteropServices;
using MibeNix.Contracts.Dispo;

/// <summary>
/// Lässt das Spiel einmal speichern. Welche Taste die Schnellspeicherung hat, liest
/// Speichertaste.
/// </summary>
public sealed class Spielspeicherung
{
    /// <summary>
    /// INPUT_KEYBOARD and KEYEVENTF_KEYUP.
    /// </summary>
    private const uint Tastatur = 1;
    private const uint TasteHoch = 2;

    /// <summary>
    /// Mirrors the Win32 INPUT struct on 64-bit: the type is at 0, the union at 8, and the total is
    /// 40 bytes. SendInput rejects a size that does not match.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 40)]
    private struct Eingabesatz
    {
        [FieldOffset(0)] public uint Art;
        [FieldOffset(8)] public Tastenschlag Taste;
    }

    private struct Tastenschlag
    {
        public ushort VirtuelleTaste, Abtastcode;
        public uint Merkmale, Zeit;
        public nint Zusatz;
    }

    private ushort _taste;
    private bool _tasteFuerAts;
    private DateTime _tasteGelesen = DateTime.MinValue;
    private static readonly TimeSpan Tastenfrist = TimeSpan.FromMinutes(5);
    // Der Nutzer kann die Taste jederzeit ändern, deshalb gilt die gelesene nur 5 Minuten.
    private ushort Taste(bool ats)
    {
        // The cache is also keyed by game, so switching games rereads the key. A key of 0 is never
        // reused.
        if (_taste != 0 && _tasteFuerAts == ats && DateTime.UtcNow - _tasteGelesen < Tastenfrist)
            return _taste;
        _taste = Speichertaste.Lies(ats);
        _tasteFuerAts = ats;
        _tasteGelesen = DateTime.UtcNow;
        return _taste;
    }

    public long? SpeichereUndLies(bool ats, TimeSpan frist) =>
        Spielkonto.Lies(Speichere(ats, frist));

    /// Drückt die Schnellspeicher-Taste und gibt die Datei dieses Speicherns, sobald sie fertig
    /// ist. Nur ein Schnellspeicher, der nach dem vorigen geschrieben wurde, kann der eigene sein;
    /// eine halbe Sekunde danach ist das Spiel mit dem Schreiben fertig.
    public string? Speichere(bool ats, TimeSpan frist)
    {
        // Null when no quicksave exists yet; in that case the first quicksave that appears counts
        // as the new one.
        var vorher = Spielkonto.Geschrieben(Spielkonto.NeuesterSchnellspeicher(ats));
        if (!Loese(ats))
            return null;
        var ende = DateTime.UtcNow + frist;
        while (DateTime.UtcNow < ende)
        {
            // Polls every 250 ms until the deadline passes.
            Thread.Sleep(250);
            var neu = Spielkonto.NeuesterSchnellspeicher(ats);
            if (neu is null || Spielkonto.Geschrieben(neu) is not { } geschrieben)
                continue;
            // Only a file written strictly after the previous one is accepted.
            if (vorher is { } vorige && geschrieben <= vorige)
                continue;
            Thread.Sleep(500);
            return neu;
        }
        return null;
    }

    private bool Loese(bool ats)
    {
        var fenster = Spielfenster.Finde();
        if (fenster == IntPtr.Zero)
            return false;
        // SendInput schreibt die Taste in den Eingabepuffer des Vordergrundfensters. Nimmt
        // Windows den Schritt ins Spiel wieder zurück, drückt die App die Schnellspeicherung
        // deshalb nicht, sonst landete sie im falschen Fenster.
        var vorige = IntPtr.Zero;
        if (!Spielfenster.IstImVordergrund(fenster))
        {
            vorige = Spielfenster.Vordergrund();
            if (!Spielfenster.HolNachVorn(fenster))
                return false;
            // Gives Windows time to move focus before it is checked again.
            Thread.Sleep(350);
            if (!Spielfenster.IstImVordergrund(fenster))
            {
                if (vorige != IntPtr.Zero)
                    Spielfenster.HolNachVorn(vorige);
                return false;
            }
        }
        var taste = Taste(ats);
        // Sends key down, then key up, one SendInput each, with the virtual key only.
        Tippe(taste, true);
        Tippe(taste, false);
        if (vorige != IntPtr.Zero)
        {
            // A short pause so the game receives the key before focus returns to the previous
            // window.
            Thread.Sleep(150);
            Spielfenster.HolNachVorn(vorige);
        }
        return true;
    }

    private static void Tippe(ushort taste, bool runter)
    {
        var eintrag = new Eingabesatz
        {
            Art = Tastatur,
            Taste = new() { VirtuelleTaste = taste, Merkmale = runter ? 0 : TasteHoch },
        };
        SendInput(1, [eintrag], Marshal.SizeOf<Eingabesatz>());
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint anzahl, Eingabesatz[] saetze, int groesse);
}
