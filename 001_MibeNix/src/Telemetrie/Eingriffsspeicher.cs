using System.IO.MemoryMappedFiles;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Telemetrie;
using Fahrzeugeingriff = MibeNix.Contracts.Telemetrie.Fahrzeugeingriff;
using MibeNix.Services;

namespace MibeNix.Telemetrie;

/// <summary>
/// Schreibseite des geteilten Abbilds für die Fahrzeugeingriffe. Die vorgegebenen
/// Eingaben werden hier für einen lesenden Prozess abgelegt.
/// </summary>
public sealed class Eingriffsspeicher : IDisposable
{
    /// <summary>Windows-Name des Abbilds.</summary>
    public const string SpeicherName = "Local\\MibeNixEingriff";
    /// <summary>Name des Abbilds außerhalb von Windows.</summary>
    public const string MacSpeichername = "eingriff";
    private const uint Fassung = 1;
    /// <summary>Volle Größe samt Tempogrenze und Überschreitungstoleranz.</summary>
    private const int Groesse = 44;
    private const int AlteGroesse = 36;

    private MemoryMappedFile? _abbild;
    private MemoryMappedViewAccessor? _sicht;
    private uint _folge;
    private uint _zuendungAus;
    private uint _leerlauf;
    private uint _warnblinker;

    /// <summary>Öffnet das Eingriffsabbild an seinem festen Ort.</summary>
    public Eingriffsspeicher()
    {
        try
        {
            _abbild = Geteilterspeicher.OeffneSchreibend(SpeicherName, MacSpeichername, Groesse);
            _sicht = Oeffne(_abbild);
        }
        catch (Exception fehler) when (fehler is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // With no view, Setze writes nothing.
            _abbild = null;
            _sicht = null;
        }
    }

    private static MemoryMappedViewAccessor Oeffne(MemoryMappedFile abbild)
    {
        // Try the full layout first and fall back to the old size only if the full view cannot be
        // opened.
        try { return abbild.CreateViewAccessor(0, Groesse); }
        catch (Exception fehler) when (fehler is IOException or UnauthorizedAccessException or ArgumentOutOfRangeException)
        {
            // Ein auf der alten Größe angelegtes Abbild lässt nur den alten Ausschnitt zu.
            return abbild.CreateViewAccessor(0, AlteGroesse);
        }
    }

    /// <summary>Schreibt die Eingriffe samt Folgenummer und Zählern.</summary>
    public void Setze(Fahrzeugeingriff eingriff, bool aktiv, float tempogrenze = 0f)
    {
        var sicht = _sicht;
        if (sicht is null) return;

        // Advances on every write, including inactive ones and the reset during Dispose.
        _folge++;
        // These counters only grow: every active call with the flag set adds one, so a repeated
        // request still yields a new value. A uint wraps to 0 after 4294967295.
        if (aktiv && eingriff.ZuendungAus) _zuendungAus++;
        if (aktiv && eingriff.Leerlauf) _leerlauf++;
        if (aktiv && eingriff.Warnblinker) _warnblinker++;
        sicht.Write(0, Fassung);
        sicht.Write(4, _folge);
        sicht.Write(8, aktiv ? 1u : 0u);
        sicht.Write(12, aktiv ? Begrenzt(eingriff.Lenkung, -1f, 1f) : 0f);
        sicht.Write(16, aktiv ? Begrenzt(eingriff.Kupplung, 0f, 1f) : 0f);
        sicht.Write(20, aktiv ? Begrenzt(eingriff.Bremse, 0f, 1f) : 0f);
        sicht.Write(24, _zuendungAus);
        sicht.Write(28, _leerlauf);
        sicht.Write(32, _warnblinker);
        // A block created at the old 36-byte size ends after the counters, so the speed limit and
        // tolerance at bytes 36–43 are written only when the full 44-byte view opened.
        if (sicht.Capacity < Groesse) return;
        sicht.Write(36, float.IsFinite(tempogrenze) && tempogrenze > 0f ? tempogrenze : 0f);
        sicht.Write(40, tempogrenze > 0f ? Speditionsregeln.ToleranzMeterJeSekunde : 0f);
    }

    /// <summary>
    /// NaN and infinities become 0 rather than a bound; for example, 1.7 becomes 1 and -3 becomes
    /// -1.
    /// </summary>
    private static float Begrenzt(float wert, float unten, float oben)
        => float.IsFinite(wert) ? Math.Clamp(wert, unten, oben) : 0f;

    /// <summary>Setzt die Eingriffe zurück und schließt den Zugriff.</summary>
    public void Dispose()
    {
        // Writes an inactive, zeroed state before closing so the last intervention is not left in
        // the block.
        Setze(Fahrzeugeingriff.Keiner, false);
        _sicht?.Dispose();
        _abbild?.Dispose();
        _sicht = null;
        _abbild = null;
    }
}
