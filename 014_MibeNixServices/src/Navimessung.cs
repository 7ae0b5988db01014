using System.Diagnostics;

namespace MibeNix.Services;

/// <summary>
/// Misst Zeiten der Navi-Leitung; die Datei dazu liegt unter <see cref="Pfad"/>.
/// </summary>
public static class Navimessung
{
    static readonly object Sperre = new();
    /// <summary>
    /// 512L &lt;&lt; 10 = 524,288 bytes, that is 512 KiB.
    /// </summary>
    const long Hoechstgroesse = 512L << 10;
    const long Grenze = 40;

    /// <summary>
    /// Lies in the current user's local application data folder.
    /// </summary>
    public static string Pfad =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MibeNix",
            "navi-zeiten.txt");

    /// <summary>Ein Anfang einer Messung, als Zeitstempel der Stoppuhr.</summary>
    public static long Start() => Stopwatch.GetTimestamp();

    /// <summary>Schreibt eine Messung ab <see cref="Grenze"/> Millisekunden in die Datei; wird sie zu groß, beginnt sie neu.</summary>
    public static void Melde(string was, long ab, string zusatz)
    {
        var dauer = (long)Stopwatch.GetElapsedTime(ab).TotalMilliseconds;
        if (dauer < Grenze) return;
        lock (Sperre)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Pfad)!);
                if (File.Exists(Pfad) && new FileInfo(Pfad).Length > Hoechstgroesse) File.Delete(Pfad);
                File.AppendAllText(Pfad, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {was}: {dauer} ms, {zusatz}{Environment.NewLine}");
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
