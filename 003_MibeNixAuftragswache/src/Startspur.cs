/*
 * Keeps a text trace of game states: Halte reduces a state to a key and writes a full line only
 * when that key differs from the last one, while Merke writes free notes marked "** ". Schreibe
 * restarts the file on the first write of each instance and whenever it has grown past
 * Hoechstgroesse, then appends a line stamped with the time of day. Input/output and access errors
 * are swallowed, so tracing never stops the caller.
 */
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Auftragswache;

/// <summary>
/// Schreibt die Startspur nach <c>%LOCALAPPDATA%\MibeNix\auftragsspur.txt</c>: eine Zeile
/// je neuem Stand des Spiels, dazu freie Merksätze. Wird die Datei zu groß, beginnt sie neu.
/// </summary>
public sealed class Startspur
{
    /// <summary>
    /// Key of the last written state; it starts empty and a joined key always contains separators,
    /// so the first Halte always writes.
    /// </summary>
    private string _zuletzt = "";
    /// <summary>
    /// False until this instance first writes, which replaces any file left from before.
    /// </summary>
    private bool _angefangen;

    /// <summary>
    /// Settable and shared by all instances; Pfad follows it, and Tachomerker also places its
    /// default file here.
    /// </summary>
    public static string Ordner { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MibeNix");

    public static string Pfad => Path.Combine(Ordner, "auftragsspur.txt");

    /// <summary>Größter Umfang in Bytes, bis die Spur neu begonnen wird.</summary>
    public static long Hoechstgroesse { get; } = 2 * 1024 * 1024;


    /// <summary>Schreibt eine Zeile der Spur, wenn der Stand eine neue Reihe ergibt.</summary>
    public void Halte(TelemetrieStand stand, bool anhaengerBeiAnnahme, int? laufend)
    {
        // The key is coarser than the line: weight only as above 50 kg, planned distance only as
        // positive, and no remaining distance, so a shrinking RestKm alone writes nothing.
        var schluessel = Schluessel(stand, anhaengerBeiAnnahme, laufend);
        if (schluessel == _zuletzt)
        {
            return;
        }
        _zuletzt = schluessel;
        Schreibe(Zeile(stand, anhaengerBeiAnnahme, laufend));
    }

    public void Merke(string satz)
    {
        // Notes are written every time and do not change the key, so the next state line is still
        // compared with the last state.
        Schreibe($"** {satz}");
    }

    private static string Schluessel(TelemetrieStand stand, bool anhaengerBeiAnnahme, int? laufend)
    {
        return string.Join('|',
            stand.Zustand, stand.Spiel ?? "-", stand.AnhaengerDran, stand.AnhaengerPlatz,
            stand.AnhaengerMuster, anhaengerBeiAnnahme, stand.Fracht, stand.FrachtKennung, stand.FrachtKg > 50, stand.FrachtGeladen,
            stand.VonStadt, stand.NachStadt, stand.GeplantKm > 0,
            stand.IstSpielauftrag, stand.AuftragLaeuft,
            stand.VolleKennung, stand.Startklar(anhaengerBeiAnnahme), stand.Abgeliefert, stand.Abgebrochen, laufend,
            stand.Starthindernis(anhaengerBeiAnnahme));
    }

    /// <summary>Die Zeile der Spur mit vollständigen Feldnamen.</summary>
    public static string Zeile(TelemetrieStand stand, bool anhaengerBeiAnnahme, int? laufend) => string.Join(' ',
        "spiel=" + Kurz(stand.Spiel),
        $"zustand={stand.Zustand}",
        $"anhaenger={stand.AnhaengerDran}",
        $"platz={stand.AnhaengerPlatz}",
        "muster=" + (stand.AnhaengerMuster.Length > 0 ? stand.AnhaengerMuster : "-"),
        $"eigener={anhaengerBeiAnnahme}",
        "fracht=" + Kurz(stand.Fracht),
        "kennung=" + Kurz(stand.FrachtKennung),
        $"kg={stand.FrachtKg:0}",
        $"geladen={stand.FrachtGeladen}",
        "von=" + Kurz(stand.VonStadt),
        "nach=" + Kurz(stand.NachStadt),
        $"geplantKm={stand.GeplantKm:0}",
        $"restKm={stand.RestKm:0.0}",
        $"spielauftrag={stand.IstSpielauftrag}",
        $"laeuft={stand.AuftragLaeuft}",
        $"volleKennung={stand.VolleKennung}",
        $"startklar={stand.Startklar(anhaengerBeiAnnahme)}",
        $"abgeliefert={stand.Abgeliefert}",
        $"abgebrochen={stand.Abgebrochen}",
        "auftragId=" + (laufend?.ToString() ?? "-"),
        "hindernis=" + Kurz(stand.Starthindernis(anhaengerBeiAnnahme)));

    /// <summary>
    /// Spaces become underscores so each value stays one space-separated token, e.g. "Hamburg
    /// Hafen" becomes "Hamburg_Hafen"; null or empty becomes "-".
    /// </summary>
    private static string Kurz(string? text)
        => string.IsNullOrEmpty(text) ? "-" : text.Replace(' ', '_');

    private void Schreibe(string zeile)
    {
        try
        {
            var ordner = Path.GetDirectoryName(Pfad);
            if (!string.IsNullOrEmpty(ordner))
            {
                Directory.CreateDirectory(ordner);
            }
            if (!_angefangen)
            {
                _angefangen = true;
                // The header carries the full date, since later lines carry only the time of day.
                File.WriteAllText(Pfad, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Spur beginnt{Environment.NewLine}");
            }
            else if (new FileInfo(Pfad).Length > Hoechstgroesse)
            {
                // The size is checked before appending, so the file can pass the limit by one line
                // before it restarts.
                File.WriteAllText(Pfad, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} Spur neu begonnen{Environment.NewLine}");
            }
            File.AppendAllText(Pfad, $"{DateTime.Now:HH:mm:ss} {zeile}{Environment.NewLine}");
        }
        catch (Exception laufzeitFehler) when (laufzeitFehler is IOException or UnauthorizedAccessException)
        {
            // Die Spur ist eine Notiz; ihr Ausfall setzt die Auftragswache nicht aus.
        }
    }
}
