using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Meldet ein systemweites Tastenkürzel beim Betriebssystem an – mit <c>RegisterHotKey</c> – und
/// meldet, wenn es gedrückt wird.
/// </summary>
public sealed class Kuerzelwache : IDisposable
{
    const int WmHotkey = 0x0312;
    const uint ModAlt = 0x0001, ModStrg = 0x0002, ModUmschalt = 0x0004, ModOhneWiederholung = 0x4000;
    const int Kennung = 0x0B0B;   // das einzige Tastenkürzel, das dieses Fenster hält

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool RegisterHotKey(nint fenster, int kennung, uint zusatz, uint taste);

    [DllImport("user32.dll", SetLastError = true)]
    static extern bool UnregisterHotKey(nint fenster, int kennung);

    readonly nint _fenster;
    readonly HwndSource? _quelle;
    bool _angemeldet;

    /// <summary>Wird im Anzeigethread gerufen, wenn das Tastenkürzel gedrückt wird.</summary>
    public event Action? Gedrueckt;

    /// <summary>
    /// Hängt <see cref="AufNachricht"/> als Fensterprozedur an das Fenster, sodass sie im Anzeigethread läuft.
    /// </summary>
    public Kuerzelwache(nint fenster)
    {
        _fenster = fenster;
        _quelle = HwndSource.FromHwnd(fenster);
        _quelle?.AddHook(AufNachricht);
    }

    /// <summary>Wird gerade ein Tastenkürzel gehalten?</summary>
    public bool Laeuft => _angemeldet;

    /// <summary>
    /// Meldet das Kürzel neu an – zuerst das alte ab. <c>false</c>, wenn das Kürzel ungültig ist oder
    /// das System die Kombination nicht hergibt.
    /// </summary>
    public bool Setze(Tastenkuerzel kuerzel)
    {
        // Releases the old shortcut first, so a rejected new one leaves no shortcut registered
        // rather than keeping the old one.
        MeldeAb();
        if (!Tastenkuerzelregeln.Gueltig(kuerzel)) return false;

        var taste = Windowstaste(kuerzel.Taste);
        if (taste is not { } vk) return false;

        // ModOhneWiederholung is always set, so holding the keys down sends one press instead of a
        // stream of repeats.
        var zusatz = ModOhneWiederholung
                   | (kuerzel.Strg ? ModStrg : 0)
                   | (kuerzel.Alt ? ModAlt : 0)
                   | (kuerzel.Umschalt ? ModUmschalt : 0);
        // Fails if another program already holds the combination. _angemeldet then stays false, so
        // MeldeAb skips the unregister.
        _angemeldet = RegisterHotKey(_fenster, Kennung, zusatz, vk);
        return _angemeldet;
    }

    /// <summary>Der Taste ihren virtuellen Tastencode (Windows VK) geben.</summary>
    static uint? Windowstaste(string taste)
    {
        if (!Enum.TryParse(taste, ignoreCase: true, out Key k)) return null;
        var vk = KeyInterop.VirtualKeyFromKey(k);
        // KeyInterop returns 0 for keys with no virtual key code, and those are rejected.
        return vk > 0 ? (uint)vk : null;
    }

    nint AufNachricht(nint fenster, int nachricht, nint wParam, nint lParam, ref bool behandelt)
    {
        // wParam carries the shortcut id. Other messages and other ids pass through unhandled.
        if (nachricht != WmHotkey || wParam != Kennung) return 0;
        behandelt = true;
        Gedrueckt?.Invoke();
        return 0;
    }

    void MeldeAb()
    {
        if (!_angemeldet) return;
        UnregisterHotKey(_fenster, Kennung);
        _angemeldet = false;
    }

    public void Dispose()
    {
        MeldeAb();
        // The shortcut is unregistered while the hook can still receive messages, then the hook is
        // removed.
        _quelle?.RemoveHook(AufNachricht);
    }
}
