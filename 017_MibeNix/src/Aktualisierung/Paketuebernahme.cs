using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using MibeNix.Contracts.Updates;
using MibeNix.Services;
using Process = System.Diagnostics.Process;


namespace MibeNix.Aktualisierung;

public sealed record Uebernahmeauftrag(string Von, string Nach, int? Pid,
    string Fortschrittsdatei, bool Fenster = false, string Fassung = "");

/// <summary>
/// Was dem Updatefenster während des Tauschs gemeldet wird
/// </summary>
public sealed record Tauschmeldung(IReadOnlyList<Aenderung>? Liste,
    int Datei, double Anteil, string Text, bool Fehler = false);

/// <summary>
/// Spielt das Update ein: wartet, bis das Programm beendet ist, und legt
/// danach das entpackte Paket über den Programmordner. Geändert wird nur,
/// was vom Ordner abweicht.
/// </summary>
public static class Paketuebernahme
{
    public const string Schalter = "--uebernehmen";
    public const string Fensterschalter = "--fenster";
    public const string Ruecklage = ".vorher";
    public const string Anwaerter = ".neu";

    public static readonly TimeSpan Wartefrist = TimeSpan.FromSeconds(20);
    public static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(400);
    public const int Versuche = 15;

    /// <summary>
    /// Reads the job from the command line. The order of the other switches does not matter; a
    /// missing or non-numeric "--pid" gives null, and then no process is waited for.
    /// </summary>
    public static Uebernahmeauftrag? Lies(string[] args)
    {
        int ort = Array.FindIndex(args, arg =>
            arg.Equals(Schalter, StringComparison.OrdinalIgnoreCase));
        // Both paths must follow the switch; with fewer than two values after it there is no job
        // and the normal start runs.
        if (ort < 0 || args.Length < ort + 3) return null;

        string von = args[ort + 1], nach = args[ort + 2];
        if (von.Length == 0 || nach.Length == 0) return null;
        return new Uebernahmeauftrag(von, nach,
            Zahl(args, "--pid"), Wert(args, "--fortschritt"),
            args.Contains(Fensterschalter, StringComparer.OrdinalIgnoreCase),
            Wert(args, "--fassung") ?? "");
    }

    private static string? Wert(string[] args, string name)
    {
        int ort = Array.FindIndex(args, arg =>
            arg.Equals(name, StringComparison.OrdinalIgnoreCase));
        // A switch given as the last argument has no value and counts as absent.
        return ort >= 0 && args.Length > ort + 1 ? args[ort + 1] : null;
    }

    private static int? Zahl(string[] args, string name) =>
        int.TryParse(Wert(args, name), out int zahl) ? zahl : null;

    /// <returns>0 bei Erfolg, 1 wenn das Update nicht ging (die bisherige
    /// Fassung ist dann wieder da und startet)</returns>
    public static int Fuehre(Uebernahmeauftrag auftrag, IProgress<Tauschmeldung>? anzeige = null)
    {
        // Created before the try so the catch can still report the failure into the same progress
        // file.
        var melder = new Fortschrittsmelder(auftrag.Fortschrittsdatei);
        try
        {
            // Signals the waiting process first, before any file is touched, so it can exit and
            // release its files.
            melder.Bereit();
            // The comparison runs before waiting, so the window can list the changes while the old
            // program is still closing.
            IReadOnlyList<Aenderung> aenderungen = Vergleiche(auftrag.Von, auftrag.Nach);

            anzeige?.Report(new Tauschmeldung(aenderungen, -1, 0, "Warte, bis die App beendet ist…"));
            WarteAufEnde(auftrag.Pid);

            anzeige?.Report(new Tauschmeldung(null, -1, 0, "Dateien werden eingespielt…"));
            Tausche(auftrag.Von, auftrag.Nach, aenderungen, melder, anzeige);

            anzeige?.Report(new Tauschmeldung(null, -1, 1, "Die neue Version startet…"));
            Starte(auftrag.Nach);
            return 0;
        }
        catch (Exception ausnahme)
        {
            melder.Fehler(ausnahme.Message);
            Updatefehler.Schreibe($"{ausnahme.GetType().Name}: {ausnahme.Message}");
            anzeige?.Report(new Tauschmeldung(null, -1, 0,
                $"Das Update ging nicht: {ausnahme.Message} Die bisherige Version startet wieder.", true));
            // Restores the backup here too, in case the failure came before or after the swap's
            // own rollback; with no backup folder this does nothing.
            StelleZurueck(auftrag.Nach);
            // The old or restored program is started on failure as well, so the user is never left
            // without a running application.
            Starte(auftrag.Nach);
            return 1;
        }
    }

    /// <summary>
    /// Was im Programmordner anders ist als im Paket, Datei für Datei nach
    /// Pfad und Prüfsumme. Ein leeres Paket gilt als Fehler.
    /// </summary>
    private static IReadOnlyList<Aenderung> Vergleiche(string von, string nach)
    {
        List<Paketdatei> gefunden = Liste(von);
        // An empty or missing package folder must not count as "nothing changed", otherwise a
        // broken download would look like a successful update.
        if (gefunden.Count == 0) throw new InvalidOperationException("Das Paket ist leer.");

        IReadOnlyList<Aenderung> aenderungen = Paketabgleich.Vergleiche(
            new Paketliste("", gefunden), Bestand(nach, gefunden));
        return aenderungen;
    }

    /// <summary>Vergleichen und tauschen in einem Zug, ohne Anzeige.</summary>
    public static IReadOnlyList<Aenderung> Tausche(string von, string nach, Fortschrittsmelder? melder = null)
        => Tausche(von, nach, Vergleiche(von, nach), melder, null);

    /// <summary>
    /// Die Dateien ersetzen. Zuerst jede neue Fassung danebenlegen
    /// (<c>*.neu</c>), dann erst tauschen: auch wenn das
    /// Einspielen mittendrin reißt, findet das Programm keine halbe Datei.
    /// Scheitert etwas, kommt die bisherige Fassung aus der Rücklage zurück.
    /// </summary>
    public static IReadOnlyList<Aenderung> Tausche(string von, string nach,
        IReadOnlyList<Aenderung> aenderungen, Fortschrittsmelder? melder,
        IProgress<Tauschmeldung>? anzeige)
    {
        try
        {
            // Phase one only writes "*.neu" files next to the originals; the installed files stay
            // untouched until every copy has succeeded.
            for (int zaehler = 0; zaehler < aenderungen.Count; zaehler++)
            {
                Aenderung aenderung = aenderungen[zaehler];
                melder?.Schritt(aenderung.Beschreibung, zaehler + 1, aenderungen.Count);
                // Copies the loop variable so the progress lambda reports the index of its own
                // file.
                int nummer = zaehler;
                Kopiere(Path.Combine(von, aenderung.Pfad), Path.Combine(nach, aenderung.Pfad + Anwaerter),
                    anzeige is null ? null :
                        anteil => anzeige.Report(new Tauschmeldung(null, nummer, anteil, "")));
            }
            foreach (Aenderung aenderung in aenderungen)
            {
                // The backup is taken right before each move, so the backup folder only ever holds
                // files that were actually overwritten.
                LegeZurueck(nach, aenderung.Pfad);
                RueckeNach(Path.Combine(nach, aenderung.Pfad + Anwaerter),
                    Path.Combine(nach, aenderung.Pfad));
            }
            // Checking inside the try means a size mismatch still triggers the rollback below.
            Pruefe(von, nach, aenderungen);
        }
        catch
        {
            // Restore first, then delete the staged files; the exception is rethrown so Fuehre can
            // report it and restart the old version.
            StelleZurueck(nach);
            RaeumeAnwaerter(nach);
            throw;
        }
        // Backups are dropped only after the check has passed.
        RaeumeRuecklage(nach);
        RaeumeAnwaerter(nach);
        return aenderungen;
    }

    private static void RueckeNach(string neu, string ziel)
    {
        // With Versuche = 15 and Pause = 400 ms this makes up to 16 attempts, about 6 seconds of
        // waiting; after that the exception passes to Tausche.
        for (int versuch = 0; ; versuch++)
        {
            try
            {
                // A move within one folder replaces the target in one step, so the program never
                // sees a partly written file.
                File.Move(neu, ziel, overwrite: true);
                break;
            }
            catch (IOException) when (versuch < Versuche) { Thread.Sleep(Pause); }
            catch (UnauthorizedAccessException) when (versuch < Versuche) { Thread.Sleep(Pause); }
        }
    }

    /// <summary>
    /// Fehlt eine getauschte Datei oder weicht ihre Größe vom Paket ab,
    /// ist die Einspielung gerissen
    /// </summary>
    private static void Pruefe(string von, string nach, IReadOnlyList<Aenderung> aenderungen)
    {
        foreach (Aenderung aenderung in aenderungen)
        {
            var neu = new FileInfo(Path.Combine(von, aenderung.Pfad));
            var bisher = new FileInfo(Path.Combine(nach, aenderung.Pfad));
            if (!bisher.Exists) throw new InvalidOperationException(
                $"Nach dem Tausch fehlt {aenderung.Name}.");
            // Only the size is compared, not the checksum. A file missing from the package is not
            // compared at all.
            if (neu.Exists && bisher.Length != neu.Length)
                throw new InvalidOperationException($"{aenderung.Name} ist nicht vollstaendig.");
        }
    }

    /// <summary>
    /// Eine Anwärterdatei, die die Einspielung überlebt hat, hat im fertigen
    /// Ordner nichts zu suchen.
    /// </summary>
    private static void RaeumeAnwaerter(string ordner)
    {
        try
        {
            // Searches the whole tree, so staged files in subfolders are removed as well. Failures
            // are ignored, and a leftover file only takes up space.
            foreach (string datei in Directory.EnumerateFiles(ordner, "*" + Anwaerter,
                         SearchOption.AllDirectories))
            {
                try { File.Delete(datei); }
                catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException) { }
            }
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException) { }
    }

    /// <param name="anteil">Meldung des Stands; ohne sie wird die Datei
    /// in einem Stück kopiert</param>
    private static void Kopiere(string quelle, string ziel, Action<double>? anteil = null)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ziel)!);
        // Eine Datei, die gerade noch offen ist, wird nach einer Pause
        // erneut versucht
        Exception? letzte = null;
        // Unlike RueckeNach, this gives up after exactly Versuche attempts and throws one
        // IOException that holds the last cause.
        for (int versuch = 1; versuch <= Versuche; versuch++)
        {
            try
            {
                if (anteil is null) File.Copy(quelle, ziel, overwrite: true);
                else Stromkopie(quelle, ziel, anteil);
                return;
            }
            catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException)
            {
                letzte = ausnahme;
                if (versuch < Versuche) Thread.Sleep(Pause);
            }
        }
        throw new IOException($"{Path.GetFileName(ziel)} konnte nicht geschrieben werden. " +
            letzte?.Message, letzte);
    }

    /// <summary>
    /// Block für Block kopieren, damit die Meldung den Stand der Datei mitteilt.
    /// </summary>
    public static void Stromkopie(string quelle, string ziel, Action<double> anteil)
    {
        using (FileStream von = File.OpenRead(quelle))
        using (FileStream nach = File.Create(ziel))
        {
            // At least 1, so an empty file divides by 1 instead of zero and reports 1 at the end.
            long gesamt = Math.Max(1L, von.Length);
            var puffer = new byte[81_920];
            long geschrieben = 0;
            int gelesen;
            while ((gelesen = von.Read(puffer, 0, puffer.Length)) > 0)
            {
                nach.Write(puffer, 0, gelesen);
                geschrieben += gelesen;
                anteil((double)geschrieben / gesamt);
            }
        }
        // Reported after the streams are closed, so 1 means the file is complete on disk.
        anteil(1);
    }

    /// <summary>
    /// Die bisherige Fassung einer Datei in die Rücklage kopieren, damit sie
    /// bei einem Fehler zurückgestellt werden kann.
    /// </summary>
    private static void LegeZurueck(string ordner, string pfad)
    {
        string alt = Path.Combine(ordner, pfad);
        // A file that is new with this update has no earlier version to keep, so a rollback leaves
        // it in place.
        if (!File.Exists(alt)) return;
        Kopiere(alt, Path.Combine(ordner, Ruecklage, pfad));
    }

    /// <summary>
    /// Die Dateien aus der Rücklage kommen zurück in den Ordner.
    /// Was noch gesperrt ist, bleibt, wie es ist.
    /// </summary>
    private static void StelleZurueck(string ordner)
    {
        string abstellplatz = Path.Combine(ordner, Ruecklage);
        if (!Directory.Exists(abstellplatz)) return;
        foreach (string alt in Directory.EnumerateFiles(abstellplatz, "*", SearchOption.AllDirectories))
        {
            string pfad = Path.GetRelativePath(abstellplatz, alt);
            string ziel = Path.Combine(ordner, pfad);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ziel)!);
                // Copies rather than moves, so a file that fails stays in the backup until the
                // folder is deleted below.
                File.Copy(alt, ziel, overwrite: true);
            }
            catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException)
            { /* eine Datei, die noch offen ist,
            bleibt, was sie ist */
            }
        }
        RaeumeRuecklage(ordner);
    }

    private static void RaeumeRuecklage(string ordner)
    {
        try
        {
            string abstellplatz = Path.Combine(ordner, Ruecklage);
            if (Directory.Exists(abstellplatz)) Directory.Delete(abstellplatz, recursive: true);
        }
        catch (Exception ausnahme) when (ausnahme is IOException or UnauthorizedAccessException)
        { /* bleibt liegen */
        }
    }

    /// <summary>
    /// Alle Dateien des Ordners mit relativem Pfad, Prüfsumme in
    /// Kleinbuchstaben und Größe. Rücklage und Anwärter zählen nicht.
    /// </summary>
    public static List<Paketdatei> Liste(string ordner)
    {
        var gefunden = new List<Paketdatei>();
        if (!Directory.Exists(ordner)) return gefunden;
        foreach (string datei in Directory.EnumerateFiles(ordner, "*", SearchOption.AllDirectories))
        {
            string pfad = Path.GetRelativePath(ordner, datei);
            // Prefix test, so any top-level entry whose name starts with ".vorher" is skipped as
            // well, not just the backup folder.
            if (pfad.StartsWith(Ruecklage, StringComparison.OrdinalIgnoreCase)
                || pfad.EndsWith(Anwaerter, StringComparison.OrdinalIgnoreCase)) continue;
            gefunden.Add(new Paketdatei(pfad, Pruefsumme(datei), new FileInfo(datei).Length));
        }
        return gefunden;
    }

    /// <summary>
    /// Nach Namen und Prüfsumme fragen, nur Dateien, die da sind.
    /// Welche fehlen, entscheidet der Abgleich.
    /// </summary>
    public static Dictionary<string, string> Bestand(
        string ordner, IEnumerable<Paketdatei> gesucht)
    {
        var gefunden = new Dictionary<string, string>();
        foreach (Paketdatei datei in gesucht)
        {
            string pfad = Path.Combine(ordner, datei.Pfad);
            // Keys go through Paketabgleich.Schluessel so they match the comparison's key form;
            // files that do not exist are left out on purpose.
            if (File.Exists(pfad)) gefunden[Paketabgleich.Schluessel(datei.Pfad)] = Pruefsumme(pfad);
        }
        return gefunden;
    }

    public static string Pruefsumme(string datei)
    {
        using FileStream strom = File.OpenRead(datei);
        // Lower-case hex, matching the checksum format described for Liste.
        return Convert.ToHexStringLower(SHA256.HashData(strom));
    }

    /// <summary>
    /// Auf die übergebene Pid warten, danach jedes weitere laufende Programm beenden.
    /// </summary>
    private static void WarteAufEnde(int? pid)
    {
        if (pid is { } kennzahl)
        {
            try
            {
                using Process programm = Process.GetProcessById(kennzahl);
                // Waits at most 20 seconds; whatever is still running afterwards is killed by
                // BeendeAlle.
                programm.WaitForExit(Wartefrist);
            }
            catch (Exception ausnahme) when (ausnahme is ArgumentException or InvalidOperationException)
            {
                /* schon beendet */
            }
        }
        // Also ends instances not named by the pid, because any running copy can hold the files
        // that are about to be replaced.
        BeendeAlle();
    }

    /// <summary>
    /// Läuft das Programm noch anderswo?
    /// </summary>
    public static bool LaeuftSchon()
    {
        int eigene = Environment.ProcessId;
        foreach (Process programm in Process.GetProcessesByName("MibeNix.Windows"))
        {
            using (programm)
                if (programm.Id != eigene) return true;
        }
        return false;
    }

    private static void BeendeAlle()
    {
        int eigene = Environment.ProcessId;
        bool etwasBeendet = false;
        foreach (Process programm in Process.GetProcessesByName("MibeNix.Windows"))
        {
            try
            {
                // Never kills itself, since the installer can run under the same process name.
                if (programm.Id == eigene) continue;
                programm.Kill();
                programm.WaitForExit(TimeSpan.FromSeconds(10));
                etwasBeendet = true;
            }
            catch (Exception ausnahme) when (ausnahme is InvalidOperationException
                or NotSupportedException or System.ComponentModel.Win32Exception)
            {
                /* weg */
            }
            finally
            {
                programm.Dispose();
            }
        }
        // A short pause after a kill so that the operating system can release the file handles
        // before copying begins.
        if (etwasBeendet) Thread.Sleep(TimeSpan.FromSeconds(1));
    }

    private static void Starte(string ordner)
    {
        // Does not start a second instance when the program is already running.
        if (LaeuftSchon()) return; // ein anderes läuft schon
        string programm = Path.Combine(ordner, "MibeNix.Windows.exe");
        if (!File.Exists(programm)) return;
        try { Normalstart.Oeffne(programm, ordner); }
        catch (Exception ausnahme) when (ausnahme is IOException or InvalidOperationException) { }
    }
}
