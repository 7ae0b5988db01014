/*
 * Lists the connected Windows displays for a screen picker and maps between display numbers and
 * their picker labels. Alle asks Windows to enumerate the monitors and collects each one's device
 * name, primary flag and full rectangle through a local callback. It then sorts them left to right
 * and top to bottom and numbers them from 1 in that order. Auswahl, Nimm, Haupt, NummerAus and
 * BeschriftungAus each call Alle again, so every lookup reflects the current layout, and number 0
 * stands for the automatic choice throughout.
 */
using System.Runtime.InteropServices;

namespace MibeNix.Overlay;

/// <summary>
/// Links and Oben are virtual-screen coordinates, so they are negative for displays placed left of
/// or above the primary one.
/// </summary>
public sealed record Bildschirm(int Nummer, string Name, bool IstHaupt, int Links, int Oben, int Breite, int Hoehe)
{
    public string Beschriftung => IstHaupt
        ? $"Bildschirm {Nummer} · {Breite} × {Hoehe} (Haupt)"
        : $"Bildschirm {Nummer} · {Breite} × {Hoehe}";
}

public static class Bildschirme
{
    public const string Automatisch = "Automatisch (wo das Spiel läuft)";

    public static IReadOnlyList<Bildschirm> Alle()
    {
        var gefunden = new List<(string Name, bool IstHaupt, Rahmen Ganz)>();

        // Runs once per monitor during EnumDisplayMonitors; returning true keeps the enumeration
        // going, and a monitor whose info query fails is skipped.
        bool rueckruf(IntPtr schirm, IntPtr zeichenflaeche, ref Rahmen rahmen, IntPtr daten)
        {
            // Groesse must hold the struct size before the call; because the struct includes
            // Kennung, Windows also fills in the device name.
            var angaben = new Bildschirmangaben { Groesse = Marshal.SizeOf<Bildschirmangaben>() };
            if (GetMonitorInfoW(schirm, ref angaben))
            {
                gefunden.Add((angaben.Kennung, (angaben.Merkmale & IstHauptschirm) != 0, angaben.Ganz));
            }
            return true;
        }

        // Where user32.dll is unavailable the call throws, the list stays empty, and every lookup
        // falls back to automatic.
        try
        {
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, new Rueckruf(rueckruf), IntPtr.Zero);
        }
        catch (EntryPointNotFoundException)
        {
            // Kein Windows: keine Bildschirme – die Einstellung bleibt „Automatisch".
        }

        // Numbers follow position, not Windows' enumeration order: displays with left edges at
        // -1920 and 0 become numbers 1 and 2.
        return [.. gefunden.OrderBy(schirm => schirm.Ganz.Links).ThenBy(schirm => schirm.Ganz.Oben)
            .Select((schirm, stelle) => new Bildschirm(stelle + 1, schirm.Name, schirm.IstHaupt,
                schirm.Ganz.Links, schirm.Ganz.Oben,
                schirm.Ganz.Rechts - schirm.Ganz.Links, schirm.Ganz.Unten - schirm.Ganz.Oben))];
    }

    // Die Auswahl – oben immer „Automatisch".
    public static IReadOnlyList<string> Auswahl()
    {
        // The automatic entry sits at index 0, so each display's label lands at the index equal to
        // its number.
        var auswahl = new List<string> { Automatisch };
        auswahl.AddRange(Alle().Select(schirm => schirm.Beschriftung));
        return auswahl;
    }

    // Der Bildschirm mit dieser Nummer; unbekannt (oder 0 = Automatisch) ⇒ nichts.
    public static Bildschirm? Nimm(int nummer) =>
        nummer <= 0 ? null : Alle().FirstOrDefault(schirm => schirm.Nummer == nummer);

    // Der Hauptbildschirm; gibt es keinen, der erste – und ohne Windows keiner.
    public static Bildschirm? Haupt() => Alle().FirstOrDefault(schirm => schirm.IstHaupt) ?? Alle().FirstOrDefault();

    public static int NummerAus(string beschriftung)
    {
        if (string.Equals(beschriftung, Automatisch, StringComparison.Ordinal))
        {
            return 0;
        }
        // A stored label that matches no current display, for example after a display was
        // unplugged, maps to 0 (automatic).
        return Alle().FirstOrDefault(schirm => string.Equals(schirm.Beschriftung, beschriftung, StringComparison.Ordinal))?.Nummer ?? 0;
    }

    public static string BeschriftungAus(int nummer) => Nimm(nummer)?.Beschriftung ?? Automatisch;

    private const uint IstHauptschirm = 1;

    private delegate bool Rueckruf(IntPtr schirm, IntPtr zeichenflaeche, ref Rahmen rahmen, IntPtr daten);

    [DllImport("user32.dll")]
    private static extern bool EnumDisplayMonitors(IntPtr zeichenflaeche, IntPtr rahmen, Rueckruf rueckruf, IntPtr daten);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool GetMonitorInfoW(IntPtr schirm, ref Bildschirmangaben angaben);

    [StructLayout(LayoutKind.Sequential)]
    private struct Rahmen
    {
        public int Links;
        public int Oben;
        public int Rechts;
        public int Unten;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct Bildschirmangaben
    {
        public int Groesse;
        public Rahmen Ganz;
        public Rahmen Arbeitsflaeche;
        public uint Merkmale;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Kennung;
    }
}
