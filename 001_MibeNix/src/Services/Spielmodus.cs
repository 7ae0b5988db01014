using System.Diagnostics;

namespace MibeNix.Services;

/// <summary>
/// Erkennt, welcher Mehrspielermodus gerade läuft. Geprüft wird, welche Module der Spielprozess geladen hat;
/// findet sich keins, zählt ein laufender TruckersMP-Prozess.
/// </summary>
public static class Spielmodus
{
    /// <summary>Das Ergebnis, solange kein Mehrspielermodus erkannt wird.</summary>
    public const string Singleplayer = "Singleplayer";
    public const string TruckersMp = "TruckersMP";
    public const string HaulMp = "HaulMP";
    public const string TrucklineMp = "TrucklineMP";

    /// <summary>Ersetzt in Tests die Erkennung.</summary>
    public static Func<bool, string>? ErmittelnFuerTests;

    /// <summary>Wie lange ein Ergebnis gilt.</summary>
    public static readonly TimeSpan Merkfrist = TimeSpan.FromSeconds(10);

    /// <summary>Ist das letzte Ergebnis älter, wird sofort gesucht statt im Hintergrund.</summary>
    private static readonly TimeSpan Verfallen = TimeSpan.FromSeconds(30);

    private static readonly string[] TmpProzesse = ["TruckersMP", "TruckersMP-Launcher"];

    // Module der Mehrspieler-Mods, nach Dateinamen ohne Endung.
    private static readonly Dictionary<string, string> Module = new(StringComparer.OrdinalIgnoreCase)
    {
        ["core_ets2mp"] = TruckersMp,
        ["core_atsmp"] = TruckersMp,
        ["haulmp_stub"] = HaulMp,
        ["TrucklineMP"] = TrucklineMp,
        ["trucklineets"] = TrucklineMp,
        ["trucklineats"] = TrucklineMp,
    };

    private static DateTime _geprueft = DateTime.MinValue;
    /// <summary>
    /// Volatile, because the background search writes this value while other threads read it.
    /// </summary>
    private static volatile string _modus = Singleplayer;
    private static Task _suche = Task.CompletedTask;

    /// <summary>Welcher Modus läuft. Innerhalb der <see cref="Merkfrist"/> kommt das letzte Ergebnis zurück.</summary>
    public static string Ermitteln(bool imSpiel)
    {
        // The test hook comes first and also gets the not-in-game case.
        if (ErmittelnFuerTests is not null) return ErmittelnFuerTests(imSpiel);

        // Außerhalb des Spiels wird nichts ermittelt.
        if (!imSpiel) return "";

        return Gemerkt();
    }

    /// <summary>Der Modus, zu dem eine geladene Modul-Datei gehört — <c>null</c>, wenn sie
    /// zu keinem bekannten Mehrspielermodus gehört.</summary>
    public static string? ModusZuModul(string moduldatei)
    {
        var name = Path.GetFileNameWithoutExtension(moduldatei);
        return Module.TryGetValue(name, out var modus) ? modus : null;
    }

    /// <summary>Das gemerkte Ergebnis; nach der Merkfrist wird im Hintergrund neu gesucht,
    /// nach <see cref="Verfallen"/> sofort.</summary>
    private static string Gemerkt()
    {
        var laenge = DateTime.UtcNow - _geprueft;
        // For 10 seconds after the last check the stored result is returned unchanged.
        if (laenge < Merkfrist) return _modus;

        // The time is stamped before searching, so calls that come in meanwhile do not start
        // another search.
        _geprueft = DateTime.UtcNow;
        // After 30 seconds the old result is too stale, so the caller waits for a fresh search.
        if (laenge >= Verfallen)
            _modus = Erkenne();
        else if (_suche.IsCompleted)
            _suche = Task.Run(() => _modus = Erkenne());

        return _modus;
    }

    /// <summary>Welcher Modus jetzt läuft.</summary>
    private static string Erkenne()
    {
        // Loaded modules are checked first. A TruckersMP process only counts when no known module
        // is found.
        foreach (var prozess in Spielprozess.Namen)
        {
            var modus = GeladenerModus(prozess);
            if (modus is not null) return modus;
        }

        foreach (var tmp in TmpProzesse)
            if (ProzessLaeuft(tmp)) return TruckersMp;

        return Singleplayer;
    }

    private static bool ProzessLaeuft(string name)
    {
        try
        {
            var prozesse = Process.GetProcessesByName(name);
            // The process handles are only counted, so they are released right away.
            foreach (var prozess in prozesse) prozess.Dispose();
            return prozesse.Length > 0;
        }
        catch (Exception ausnahme)
        {
            Console.Error.WriteLine(ausnahme);
            return false;
        }
    }

    private static string? GeladenerModus(string prozess)
    {
        Process[] prozesse;
        try
        {
            prozesse = Process.GetProcessesByName(prozess);
        }
        catch (Exception ausnahme)
        {
            Console.Error.WriteLine(ausnahme);
            return null;
        }

        try
        {
            foreach (var p in prozesse)
            {
                try
                {
                    // Die Module eines fremden Prozesses lassen sich nicht immer lesen; das ist kein Abbruch.
                    foreach (ProcessModule m in p.Modules)
                    {
                        // The first module that matches decides the mode, even if others would
                        // match too.
                        if (ModusZuModul(m.ModuleName) is { } gefunden) return gefunden;
                    }
                }
                catch (Exception ausnahme)
                {
                    Console.Error.WriteLine(ausnahme);
                }
            }
        }
        finally
        {
            // Every process is released, including when a match returns early.
            foreach (var p in prozesse) p.Dispose();
        }

        return null;
    }
}
