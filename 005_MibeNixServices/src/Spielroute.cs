/*
 * Reads the route that Euro Truck Simulator 2 currently shows in its navigation, straight from the
 * game's memory with read-only access. Verbinde attaches to the first eurotrucks2 process, takes
 * its product version from the Fassungen table and keeps the handle, the module range and the
 * chosen entry until Trenne clears them. Navi then finds the navigation object by scanning private
 * writable memory for the module-relative pointer Naviart and confirming Innenart at NaviInnen.
 * Lies follows the list pointer at NaviListe and reads fixed-size entries until the remaining
 * distance stops decreasing. Verbinde must run first in every call, since all reads use its handle
 * and base address.
 */
namespace MibeNix.Services;

using System.Diagnostics;
using System.Runtime.InteropServices;
using MibeNix.Contracts.Dispo;

/// <summary>
/// Die Route, die ETS2 gerade rechnet, aus dem Speicher des Spiels.
/// Das Spiel wird dabei nicht verändert, nur gelesen.
/// Bei einer neuen Spielfassung gehören neue Zeiger in die Fassungen.
/// </summary>
public sealed class Spielroute : IDisposable
{
    /// <summary>
    /// Offsets from the navigation object: the pointer to the first route entry and the second
    /// pointer that IstNavi checks.
    /// </summary>
    private const int NaviListe = 0x1A8, NaviInnen = 0x0C0;
    /// <summary>
    /// Suche reads memory in 16 MiB chunks; each route entry is 0x38 = 56 bytes.
    /// </summary>
    private const int Suchblock = 16 * 1024 * 1024, EintragGroesse = 0x38;
    /// <summary>
    /// Offsets inside an entry: object pointer, remaining metres as float, remaining seconds as
    /// float.
    /// </summary>
    private const int EintragObjekt = 0x08, EintragRest = 0x24, EintragZeit = 0x28;
    /// <summary>
    /// Offset of the identifier inside the referenced object; the entry cap ends the loop even if
    /// the stop rule in Lies never applies.
    /// </summary>
    private const int ObjektKennung = 0x30, EintraegeHoechstens = 20000;
    // Die Route liegt in Blöcken, je ein Griff genügt für 64 Stufen.
    private const int Block = 64;

    /// <summary>
    /// The version string must equal ProductVersion exactly; both offsets are added to the module
    /// base address.
    /// </summary>
    private static readonly Fassung[] Fassungen = [new("1.62.3.3", 0x22A_4BE8, 0x222_31A0)];

    private int _spielId;
    private IntPtr _zugriff = IntPtr.Zero;
    private long _basis, _modulEnde;
    /// <summary>
    /// Stays null when the version is unknown, and Lies then returns _hinweis.
    /// </summary>
    private Fassung? _fassung;
    private long _navi;
    /// <summary>
    /// Message from the last failed attach, returned by Lies while Verbinde fails.
    /// </summary>
    private string _hinweis = "";

    /// <summary>
    /// Cache of entry objects by address, so each object is read from the game only once.
    /// </summary>
    private readonly Dictionary<long, (ulong kennung, bool Klasse)> _objekte = [];
    /// <summary>
    /// MinValue lets the first search run at once.
    /// </summary>
    private DateTime _naechsteSuche = DateTime.MinValue;
    private static readonly TimeSpan Suchpause = TimeSpan.FromSeconds(20);

    public const string NichtLesbar =
        "Das Navi im Spiel ist für die App gerade nicht lesbar. Die Route rechnet die App deshalb selbst.";

    public Spielroutenstand Lies()
    {
        // Within the same process Verbinde does not retry, so an unknown version or denied access
        // keeps returning the same hint until the game restarts.
        if (!Verbinde() || _fassung is null)
            return new([], _hinweis);
        var navi = Navi(_fassung);
        if (navi == 0)
            return new([], NichtLesbar);
        var anfang = Zahl(navi + NaviListe);
        // No list pointer means no active route: the result is empty with no hint.
        if (anfang == 0)
            return Spielroutenstand.Leer;
        var eintraege = new List<Routeneintrag>();
        // Starting at MaxValue lets the first entry pass the check below.
        var letzte = float.MaxValue;
        for (var i = 0; i < EintraegeHoechstens;)
        {
            var blockGroesse = Block;
            // Reads 64 entries in one call (64 × 56 = 3584 bytes); if any byte of that range can't
            // be read, one entry is tried instead and the next pass tries a full block again.
            var block = Lies(anfang + i * (long)EintragGroesse, blockGroesse * EintragGroesse);
            if (block is null)
            {
                blockGroesse = 1;
                block = Lies(anfang + i * (long)EintragGroesse, EintragGroesse);
            }
            if (block is null)
                break;
            for (var j = 0; j < blockGroesse; j++)
            {
                var e = j * EintragGroesse;
                var rest = BitConverter.ToSingle(block, e + EintragRest);
                // Bricht mitten in der Route irgendwo ab, ist der Rest kein Weg mehr, sondern
                // was hinter dem Listenende noch als Reststrecke liegen blieb.
                if (!float.IsFinite(rest) || rest <= 0 || rest > letzte + 1)
                    return new(eintraege, "");
                letzte = rest;
                var (kennung, klasse) = Objekt(BitConverter.ToInt64(block, e + EintragObjekt));
                eintraege.Add(new(kennung, klasse, rest, BitConverter.ToSingle(block, e + EintragZeit)));
            }
            i += blockGroesse;
        }
        // Reached after the entry cap or a failed single read; what was collected so far is
        // returned.
        return new(eintraege, "");
    }

    /// Findet das aktuelle Navi-Zwischenstufe. Den gemerkten Zeiger prüft die genaue Gestalt
    /// des Navi, weil der Speicher darunter nach einem Wechsel an derselben Stelle etwas
    /// anderes enthalten kann.
    private long Navi(Fassung fassung)
    {
        // The cached pointer is checked again on every call.
        if (_navi != 0 && IstNavi(_navi, fassung))
            return _navi;
        _navi = 0;
        // After a failed search no new scan runs until the pause ends; a successful search leaves
        // the pause unchanged.
        if (DateTime.UtcNow < _naechsteSuche)
            return 0;
        _navi = Suche(fassung);
        if (_navi == 0)
            _naechsteSuche = DateTime.UtcNow + Suchpause;
        return _navi;
    }

    /// Datenzeiger des Moduls, also Text, vtable und Konstanten.
    private bool IstKlasse(long wert) => wert >= _basis && wert < _modulEnde;

    /// <summary>
    /// The object's first field and the field at NaviInnen must both hold the expected
    /// module-relative values.
    /// </summary>
    private bool IstNavi(long objekt, Fassung fassung) =>
        Zahl(objekt) == _basis + fassung.Naviart && Zahl(objekt + NaviInnen) == _basis + fassung.Innenart;

    private long Suche(Fassung fassung)
    {
        var muster = _basis + fassung.Naviart;
        // One buffer serves every chunk of the scan.
        var block = new byte[Suchblock];
        long zeiger = 0;
        // Walks every region from address 0; VirtualQueryEx returns 0 after the last region, which
        // ends the loop.
        while (VirtualQueryEx(_zugriff, (IntPtr)zeiger, out var bereich,
            (uint)Marshal.SizeOf<Speicherbereich>()) != 0)
        {
            var anfang = (long)bereich.Anfang;
            var groesse = (long)bereich.Groesse;
            // Das Spiel speichert seinen Zustand in privatem, beschreibbarem Speicher. Was sonst
            // lesbar ist, sind fast immer abgebildete Dateien oder Bilder aus dem System, die nie
            // vom Spiel geändert werden; durchsucht kosteten sie rund eine Sekunde je Tick.
            if (bereich.Zustand == Belegt && bereich.Art == Privat && bereich.Schutz == LesenSchreiben)
                for (long rest = 0; rest < groesse; rest += Suchblock)
                {
                    // The last chunk of a region is smaller, e.g. a 20 MiB region gives 16 MiB and
                    // then 4 MiB.
                    var gelesen = (int)Math.Min(Suchblock, groesse - rest);
                    // An unreadable chunk is skipped and the scan goes on with the next one.
                    if (!ReadProcessMemory(_zugriff, (IntPtr)(anfang + rest), block, gelesen, out var groesseGelesen))
                        continue;
                    // Die Felder sind acht Byte breit und an acht Byte ausgerichtet.
                    var achtel = MemoryMarshal.Cast<byte, long>(block.AsSpan(0, (int)groesseGelesen & ~7));
                    for (var i = achtel.IndexOf(muster); i >= 0;)
                    {
                        // Example: region 0x1000, chunk offset 0, index 3 gives address 0x1018.
                        var stelle = anfang + rest + i * 8L;
                        if (IstNavi(stelle, fassung))
                            return stelle;
                        var weiter = achtel[(i + 1)..].IndexOf(muster);
                        // IndexOf on the slice counts from i + 1, so that offset is added back.
                        i = weiter < 0 ? -1 : i + 1 + weiter;
                    }
                }
            zeiger = anfang + groesse;
            // Guards against the address wrapping around at the end of the address space.
            if (zeiger <= 0)
                break;
        }
        return 0;
    }

    /// Ein Eintrag zeigt auf ein Objekt. Die ersten acht Byte sind die Tabelle seiner
    /// C++-Klasse. Die Byte 48 bis 56 nennen das Objekt.
    private (ulong kennung, bool Klasse) Objekt(long zeiger)
    {
        // A null pointer gives (0, false) without a read and is not cached.
        if (zeiger == 0)
            return (0, false);
        if (_objekte.TryGetValue(zeiger, out var gemerkt))
            return gemerkt;
        // Reading 0x38 bytes covers both the class pointer at 0 and the identifier at 0x30..0x38.
        var kopf = Lies(zeiger, EintragGroesse);
        var ergebnis = kopf is null
            ? (0, false)
            : (BitConverter.ToUInt64(kopf, ObjektKennung), IstKlasse(BitConverter.ToInt64(kopf, 0)));
        // When the cache grows past 200000 entries, it is cleared all at once.
        if (_objekte.Count > 200_000)
            _objekte.Clear();
        _objekte[zeiger] = ergebnis;
        return ergebnis;
    }

    private bool Verbinde()
    {
        var prozesse = Process.GetProcessesByName("eurotrucks2");
        try
        {
            // Without a running game everything is reset and no hint is shown.
            if (prozesse.Length == 0)
            {
                Trenne();
                _hinweis = "";
                return false;
            }
            var prozess = prozesse[0];
            if (prozess.Id == _spielId)
                return _zugriff != IntPtr.Zero;
            // A different process id means a new game start, so the old handle and all cached
            // pointers are dropped first.
            Trenne();
            _spielId = prozess.Id;
            ProcessModule? modul;
            // MainModule throws when the module of the other process can't be read.
            try { modul = prozess.MainModule; }
            catch (System.ComponentModel.Win32Exception)
            {
                _hinweis = "Die App kommt nicht an das Spiel heran. Läuft ETS2 vielleicht als Administrator?";
                return false;
            }
            if (modul is null) return false;
            // Without a product version, "" matches no entry in Fassungen.
            var version = modul.FileVersionInfo.ProductVersion ?? "";
            _fassung = Fassungen.FirstOrDefault(fassung => fassung.Spiel == version);
            if (_fassung is null)
            {
                _hinweis = "Die Route aus dem Spiel kennt die App für Version " + version + " noch nicht.";
                return false;
            }
            _hinweis = "";
            _basis = modul.BaseAddress;
            // IstKlasse uses this range to tell whether a pointer lies inside the game module.
            _modulEnde = _basis + modul.ModuleMemorySize;
            // Only query and read rights are requested.
            _zugriff = OpenProcess(Abfragen | Lesen, false, prozess.Id);
            return _zugriff != IntPtr.Zero;
        }
        finally
        {
            // All found processes are disposed, including the one used; its Id was already copied.
            foreach (var prozess in prozesse) prozess.Dispose();
        }
    }

    /// <summary>
    /// Resets every piece of per-process state, so the next Verbinde attaches from scratch.
    /// </summary>
    private void Trenne()
    {
        if (_zugriff != IntPtr.Zero)
            CloseHandle(_zugriff);
        _zugriff = IntPtr.Zero;
        _spielId = 0;
        _fassung = null;
        _navi = 0;
        _naechsteSuche = DateTime.MinValue;
        _objekte.Clear();
    }

    /// <summary>
    /// An unreadable address gives 0, which callers treat as a missing pointer.
    /// </summary>
    private long Zahl(long adresse)
    {
        var block = Lies(adresse, 8);
        return block is null ? 0 : BitConverter.ToInt64(block, 0);
    }

    /// <summary>
    /// A partial read counts as a failure, so callers never see a half-filled buffer.
    /// </summary>
    private byte[]? Lies(long adresse, int laenge)
    {
        var block = new byte[laenge];
        return ReadProcessMemory(_zugriff, (IntPtr)adresse, block, laenge, out var gelesen)
            && (int)gelesen == laenge
            ? block
            : null;
    }

    public void Dispose() => Trenne();

    private sealed record Fassung(string Spiel, long Naviart, long Innenart);

    [DllImport("kernel32", SetLastError = true)]
    private static extern IntPtr OpenProcess(int zugriff, bool erben, int id);

    [DllImport("kernel32", SetLastError = true)]
    private static extern bool ReadProcessMemory(IntPtr prozess, IntPtr adresse, byte[] puffer,
        int laenge, out IntPtr gelesen);

    [DllImport("kernel32", SetLastError = true)]
    private static extern bool CloseHandle(IntPtr griff);

    [DllImport("kernel32", SetLastError = true)]
    private static extern int VirtualQueryEx(IntPtr prozess, IntPtr adresse,
        out Speicherbereich bereich, uint laenge);

    /// <summary>
    /// Access rights for OpenProcess, combined with bitwise OR.
    /// </summary>
    private const int Abfragen = 1024, Lesen = 16;

    /// <summary>
    /// Values compared with the State, Type and Protect fields returned by VirtualQueryEx.
    /// </summary>
    private const uint Belegt = 0x1000, Privat = 0x2_0000, LesenSchreiben = 4;

    /// <summary>
    /// Field order follows MEMORY_BASIC_INFORMATION, which VirtualQueryEx fills by position;
    /// sequential layout pads after Teil so that Groesse is aligned.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct Speicherbereich
    {
        public nint Anfang, Zuteilung;
        public uint Zuteilungsschutz;
        public ushort Teil;
        public nint Groesse;
        public uint Zustand, Schutz, Art;
    }
}
