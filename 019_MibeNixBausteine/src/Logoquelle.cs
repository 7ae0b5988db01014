using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using MibeNix.Contracts.Companies;

namespace MibeNix.Bausteine;

/// <summary>
/// Wandelt die Logo-Adresse eines Anbieters in ein Bild und legt die Datei im lokalen Ordner ab.
/// </summary>
[ValueConversion(typeof(string), typeof(BitmapImage))]
public sealed class Logoquelle : IValueConverter
{
    /// <summary>
    /// Wie lange eine geholte Datei gilt, ehe sie hier weggeraeumt wird.
    /// </summary>
    public static readonly TimeSpan Haltbarkeit = TimeSpan.FromDays(30);

    /// <summary>
    /// Der Client fuer das Herunterladen der Logos.
    /// </summary>
    private static readonly HttpClient Netz = new()
    {
        Timeout = TimeSpan.FromSeconds(20),
    };

    /// <summary>Die Dateien, die gerade geholt werden.</summary>
    private static readonly HashSet<string> Unterwegs = new();
    private static int _aufgeraeumt;
    private static readonly Bildquelle Bilder = new();

    /// <summary>
    /// Der Ordner der gesicherten Logos. Die Vorgabe liegt im lokalen AppData.
    /// </summary>
    public static string Ordner { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "MibeNix", "Logos");

    /// <summary>
    /// Ein Anbieter hat ein neues Logo: die alte Datei weggeraeumt, statt bis zum Aufraeumen zu warten.
    /// </summary>
    public static void Vergiss(string? logoUrl)
    {
        // The same name and validity check as in Convert, so only files that Convert would write
        // can be deleted here.
        var datei = Logoregeln.Datei(logoUrl);
        if (datei is null || !Logoregeln.NameTaugt(datei))
        {
            return;
        }

        try
        {
            // File.Delete does not throw when the file is absent, so a logo that was never saved
            // needs no special case.
            File.Delete(Path.Combine(Ordner, datei));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Trace.TraceWarning($"Altes Logo {datei} nicht geloescht: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs from Convert, on the first conversion in the process, not at startup.
    /// </summary>
    private static void RaeumeAuf()
    {
        // Nur einmal je Prozess aufraeumen.
        if (Interlocked.Exchange(ref _aufgeraeumt, 1) == 1 || !Directory.Exists(Ordner))
        {
            return;
        }

        try
        {
            foreach (var datei in new DirectoryInfo(Ordner).EnumerateFiles())
            {
                // The age is based on the last write time, which the move in SichereAsync sets
                // when a logo is downloaded again.
                if (DateTime.UtcNow - datei.LastWriteTimeUtc > Haltbarkeit)
                {
                    datei.Delete();
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Aufraeumen ist Nebensache; ein Fehler haelt das Bild nicht auf.
            Trace.TraceWarning($"Logos nicht aufgeraeumt: {ex.Message}");
        }
    }

    public object Convert(object value, Type ziel, object? hinweis, CultureInfo kultur)
    {
        RaeumeAuf();

        // Null, non-string and unusable names fall back to UnsetValue, and the binding then uses
        // its fallback.
        var datei = Logoregeln.Datei(value as string);
        if (datei is null || !Logoregeln.NameTaugt(datei))
        {
            return DependencyProperty.UnsetValue;
        }

        var lokal = Path.Combine(Ordner, datei);
        if (File.Exists(lokal))
        {
            return Bilder.Convert(lokal, ziel, hinweis, kultur);
        }

        var url = Logoregeln.Absolut(AppConfig.ApiBaseUrl, value as string);
        if (url is null)
        {
            return DependencyProperty.UnsetValue;
        }

        // Im Hintergrund sichern; bis dahin kommt das Bild direkt aus dem Netz.
        _ = SichereAsync(url, lokal);
        return Bilder.Convert(url, ziel, hinweis, kultur);
    }

    /// <summary>
    /// Die Datei aus dem Netz in den Ordner legen.
    /// </summary>
    /// <remarks>
    /// Erst in eine Teildatei geschrieben und dann verschoben, damit nie eine halbe Datei
    /// unter dem endgueltigen Namen liegt.
    /// </remarks>
    private static async Task SichereAsync(string adresse, string lokal)
    {
        // Keyed by file name, so two bindings to the same logo start only one download.
        lock (Unterwegs)
        {
            if (!Unterwegs.Add(Path.GetFileName(lokal)))
            {
                return;
            }
        }

        try
        {
            Directory.CreateDirectory(Ordner);

            var inhalt = await Netz.GetByteArrayAsync(adresse);
            // Process ID and thread ID in the name keep parallel writers in other processes from
            // sharing a part file.
            var teil = $"{lokal}.{Environment.ProcessId}.{Environment.CurrentManagedThreadId}.teil";
            try
            {
                await File.WriteAllBytesAsync(teil, inhalt);
                File.Move(teil, lokal, overwrite: true);
            }
            finally
            {
                // After a successful move the part file no longer exists, and Delete on a missing
                // file does not throw.
                File.Delete(teil);
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TimeoutException)
        {
            // Kein gesichertes Logo ist kein Fehler, der etwas abbrechen muss.
            Trace.TraceWarning($"Logo nicht gesichert: {ex.Message}");
        }
        finally
        {
            lock (Unterwegs)
            {
                Unterwegs.Remove(Path.GetFileName(lokal));
            }
        }
    }

    public object ConvertBack(object value, Type ziel, object? hinweis, CultureInfo kultur) =>
        throw new NotSupportedException();
}
