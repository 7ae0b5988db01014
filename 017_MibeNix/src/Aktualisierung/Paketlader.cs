using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MibeNix.Contracts.Updates;

namespace MibeNix.Aktualisierung;

/// <summary>
/// Der bereitgestellte Stand: wo er liegt, was sich gegenüber dem Programmordner
/// geändert hat und ob er vollständig ist.
/// </summary>
/// <remarks>
/// Ein vollständiger Stand dient <see cref="Paketlader.Helferordner"/> selbst als
/// Ordner des Helfers, für einen unvollständigen wird der Programmordner gespiegelt.
/// </remarks>
public sealed record Paketstand(
    string Ordner,
    IReadOnlyList<Aenderung> Aenderungen,
    bool Vollstaendig);

/// <summary>
/// Eine Meldung für das Listenfenster: eine <paramref name="Liste"/> ersetzt die
/// angezeigten Änderungen, ohne Liste meldet sie für die Datei <paramref name="Pfad"/>
/// den geladenen Anteil <paramref name="Anteil"/>.
/// </summary>
public sealed record Dateimeldung(
    IReadOnlyList<Aenderung>? Liste,
    string Pfad,
    double Anteil);

/// <summary>
/// Die Übergabe an den bereitgestellten Stand: der Helfer arbeitet weiter,
/// nachdem das alte Fenster zu ist, und meldet sich über ein Signal.
/// </summary>
public sealed class Uebergabe : IDisposable
{
    private readonly Process _helfer;
    private readonly EventWaitHandle _signal;

    public Uebergabe(Process helfer, EventWaitHandle signal, string fortschrittsdatei)
    {
        _helfer = helfer;
        _signal = signal;
        Fortschrittsdatei = fortschrittsdatei;
    }

    /// <summary>Wo der Helfer seinen Fortschritt schreibt, damit das Fenster ihn zeichnet.</summary>
    public string Fortschrittsdatei { get; }

    /// <summary>
    /// Der Name des Übergabesignals, gebildet aus dem Namen der Fortschrittsdatei.
    /// </summary>
    public static string Signalname(string fortschrittsdatei)
        => @"Local\MibeNix.Update." + Path.GetFileNameWithoutExtension(fortschrittsdatei);

    /// <summary>
    /// Wartet, bis der Helfer auf seinem Fenster steht. Endet er vorher, kommt
    /// <c>false</c> zurück.
    /// </summary>
    public async Task<bool> WarteAufFensterAsync()
    {
        // RegisterWaitForSingleObject statt WaitOne: WaitOne blockierte einen Thread
        // aus dem Pool.
        var bereit = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var warten = ThreadPool.RegisterWaitForSingleObject(
            _signal, (_, _) => bereit.TrySetResult(), null,
            Timeout.Infinite, executeOnlyOnce: true);
        try
        {
            await Task.WhenAny(bereit.Task, _helfer.WaitForExitAsync());
            // Erst das Ergebnis prüfen: feuern Signal und Ende zugleich, gewinnt das
            // Signal. Erneut prüfen blockiert nicht.
            return bereit.Task.IsCompleted || _signal.WaitOne(0);
        }
        finally
        {
            warten.Unregister(null);
        }
    }

    public void Dispose()
    {
        _signal.Dispose();
        _helfer.Dispose();
    }
}

/// <summary>
/// Holt die neueste Paketliste und sucht heraus, was dieser Rechner davon noch braucht.
/// </summary>
/// <remarks>
/// Geladen wird nichts, was schon mit passender Prüfsumme vorliegt.
/// </remarks>
public sealed class Paketlader
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Der Ordner der laufenden Anwendung.
    /// </summary>
    public static string Zielordner
        => Path.GetDirectoryName(Environment.ProcessPath) ?? AppContext.BaseDirectory;

    /// <summary>
    /// Holt, was von der neuesten Fassung noch fehlt: einzeln, wenn die Fassung
    /// Einzeldateien anbietet, sonst als ganzes Paket.
    /// </summary>
    /// <param name="vorrat">der Ordner, in den geladen wird; ohne ihn ein neuer</param>
    /// <param name="dateien">
    /// Zuerst die Liste der Änderungen, danach Fortschritt je Datei, dann die fertige
    /// Datei. Bei einem Paket kommt nur "Update-Paket" hinzu, ohne Einzelnamen.
    /// </param>
    public async Task<Paketstand> HoleAsync(UpdateInfo info,
        IProgress<double> anteil,
        CancellationToken ct = default,
        string? vorrat = null,
        IProgress<Dateimeldung>? dateien = null)
        => info.HatEinzeldateien
            ? await HoleEinzelnAsync(info, anteil, ct, vorrat, dateien)
            : await HolePaketAsync(info, anteil, ct, dateien);

    /// <summary>
    /// Jede geänderte Datei einzeln holen, zuerst in den Vorratsordner, dann
    /// übernimmt der Helfer sie in den Programmordner.
    /// </summary>
    private async Task<Paketstand> HoleEinzelnAsync(
        UpdateInfo info,
        IProgress<double> anteil,
        CancellationToken ct,
        string? vorrat,
        IProgress<Dateimeldung>? dateien)
    {
        using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        var liste = await http.GetFromJsonAsync<Paketliste>(info.DateienUrl, Json, ct)
            ?? throw new InvalidOperationException("Die Dateiliste ist leer.");
        if (liste.Dateien.Count == 0)
            throw new InvalidOperationException("Die Dateiliste ist leer.");

        var aenderungen = Paketabgleich.Vergleiche(liste, Paketuebernahme.Bestand(Zielordner, liste.Dateien));
        var ordner = vorrat ?? Zwischenlager.Neu();
        Directory.CreateDirectory(ordner);
        // Gleich am Anfang die Liste der Änderungen melden.
        dateien?.Report(new Dateimeldung(aenderungen, "", 0));

        var geladen = 0L;
        var gesamt = Math.Max(aenderungen.Sum(aenderung => aenderung.Groesse), 1L);
        var basis = info.BasisUrl.TrimEnd('/');
        foreach (var aenderung in aenderungen)
        {
            var ziel = ImOrdner(ordner, aenderung.Pfad);
            var erwartet = liste.Dateien.First(datei =>
                Paketabgleich.Schluessel(datei.Pfad) == Paketabgleich.Schluessel(aenderung.Pfad));

            // Eine schon liegende Datei mit passender Prüfsumme wird nicht noch einmal geladen.
            if (!Liegtschon(ziel, erwartet.Sha256))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ziel)!);
                var bisher = geladen;
                var pfad = aenderung.Pfad;
                var groesse = Math.Max(1L, aenderung.Groesse);
                await LadeAsync(basis + "/" + Uri.EscapeDataString(aenderung.Pfad).Replace("%2F", "/"),
                    ziel, aenderung.Groesse,
                    new Progress<double>(teil =>
                    {
                        dateien?.Report(new Dateimeldung(null, pfad, teil));
                        anteil?.Report(Math.Min(1d, (bisher + teil * groesse) / gesamt));
                    }),
                    ct);

                if (!string.Equals(Paketuebernahme.Pruefsumme(ziel), erwartet.Sha256,
                        StringComparison.OrdinalIgnoreCase))
                {
                    Verwirf(ziel);
                    throw new InvalidOperationException(aenderung.Name + " kam beschädigt an. Das Update wurde abgebrochen.");
                }
            }

            dateien?.Report(new Dateimeldung(null, aenderung.Pfad, 1));
            geladen += aenderung.Groesse;
            anteil?.Report(Math.Min(1d, geladen / (double)gesamt));
        }

        return new Paketstand(ordner, aenderungen, false);
    }

    /// <summary>
    /// Der volle Pfad von <paramref name="pfad"/> unterhalb von <paramref name="ordner"/>;
    /// ein Pfad, der aus dem Ordner hinausführt, bricht das Update ab.
    /// </summary>
    private static string ImOrdner(string ordner, string pfad)
    {
        var basis = Path.TrimEndingDirectorySeparator(Path.GetFullPath(ordner)) + Path.DirectorySeparatorChar;
        var ziel = Path.GetFullPath(Path.Combine(basis, pfad));
        if (!ziel.StartsWith(basis, StringComparison.OrdinalIgnoreCase) || ziel.Length == basis.Length)
            throw new InvalidOperationException("Die Dateiliste enthält einen ungültigen Pfad: " + pfad);
        return ziel;
    }

    /// <summary>
    /// <see langword="true"/> bei bereits vorhandener Datei mit gültigem Hashwert.
    /// </summary>
    private static bool Liegtschon(string datei, string sha256)
    {
        try
        {
            return File.Exists(datei)
                && string.Equals(Paketuebernahme.Pruefsumme(datei), sha256, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>
    /// Lädt das ganze Paket, wenn die Fassung keine Einzeldateien anbietet, und entpackt es.
    /// </summary>
    private async Task<Paketstand> HolePaketAsync(UpdateInfo info, IProgress<double> anteil, CancellationToken ct, IProgress<Dateimeldung>? dateien)
    {
        var adresse = info.PaketUrl;
        if (string.IsNullOrEmpty(adresse))
            throw new InvalidOperationException("Zu dieser Fassung gibt es kein Paket.");
        var archiv = Path.Combine(Path.GetTempPath(), $"MibeNix_{info.Version}_{Guid.NewGuid():N}.zip");

        dateien?.Report(new Dateimeldung(
            [new Aenderung("Update-Paket", Aenderungsart.Hinzugefuegt, info.PaketSize)], "", 0));
        await LadeAsync(adresse, archiv, info.PaketSize,
            new Progress<double>(teil =>
            {
                anteil?.Report(teil);
                dateien?.Report(new Dateimeldung(null, "Update-Paket", teil));
            }),
            ct);

        if (!string.IsNullOrEmpty(info.PaketSha256)
            && !string.Equals(Paketuebernahme.Pruefsumme(archiv), info.PaketSha256.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            Verwirf(archiv);
            throw new InvalidOperationException("Das heruntergeladene Paket ist beschädigt und wurde verworfen.");
        }

        var ordner = Zwischenlager.Neu();
        ZipFile.ExtractToDirectory(archiv, ordner, overwriteFiles: true);
        Verwirf(archiv);

        var paket = Paketuebernahme.Liste(ordner);
        if (paket.Count == 0)
            throw new InvalidOperationException("Das Paket ist leer.");

        var aenderungen = Paketabgleich.Vergleiche(
            new Paketliste(info.Version, paket),
            Paketuebernahme.Bestand(Zielordner, paket));
        return new Paketstand(ordner, aenderungen, true);
    }

    /// <summary>Der Ordner, aus dem der Helfer übernimmt.</summary>
    public static string Helferordner(Paketstand stand, IProgress<double> anteil)
        => stand.Vollstaendig ? stand.Ordner : Spiegle(Zielordner, anteil);

    /// <summary>
    /// Startet den Helfer aus dem Ordner <paramref name="helfer"/>, damit er den
    /// bereitgestellten Stand in den Programmordner übernimmt.
    /// </summary>
    public static Uebergabe Starte(Paketstand stand, string helfer, string fassung)
    {
        var oeffentlich = $"ps_update_{Guid.NewGuid():N}";
        var fortschritt = Path.Combine(Path.GetTempPath(), oeffentlich + ".progress");

        var beginn = new ProcessStartInfo
        {
            FileName = Path.Combine(helfer, "MibeNix.Windows.exe"),
            ArgumentList =
            {
                "--uebernehmen",
                stand.Ordner,
                Zielordner,
                "--pid", Environment.ProcessId.ToString(),
                "--fortschritt", fortschritt,
            },
            WorkingDirectory = helfer,
            UseShellExecute = true,
        };
        if (fassung.Length > 0)
        {
            beginn.ArgumentList.Add("--fenster");
            beginn.ArgumentList.Add("--fassung");
            beginn.ArgumentList.Add(fassung);
        }
        if (BrauchtRechte(Zielordner))
            beginn.Verb = "runas";

        var signal = new EventWaitHandle(false, EventResetMode.ManualReset, Uebergabe.Signalname(fortschritt));
        try
        {
            var prozess = Process.Start(beginn)
                ?? throw new InvalidOperationException("Das Update ließ sich nicht starten.");
            return new Uebergabe(prozess, signal, fortschritt);
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            signal.Dispose();
            throw new InvalidOperationException(
                "Für das Update werden Administratorrechte gebraucht, weil die App unter Programme liegt. " +
                "Die Abfrage wurde abgelehnt.");
        }
    }

    /// <summary>
    /// <see langword="true"/>, wenn <b>dieses</b> Konto im Ordner nicht schreiben darf,
    /// etwa unter Programme ohne Administratorrechte.
    /// </summary>
    public static bool BrauchtRechte(string ordner)
    {
        try
        {
            Directory.CreateDirectory(ordner);
            var probe = Path.Combine(ordner, $".schreibprobe_{Guid.NewGuid():N}");
            File.WriteAllText(probe, "x");
            File.Delete(probe);
            return false;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            return true;
        }
    }

    /// <summary>
    /// Den Programmordner in einen neuen Vorratsordner kopieren, damit der
    /// Helfer aus seiner eigenen Kopie arbeitet. Dateien, deren relativer Pfad
    /// mit .vorher beginnt, bleiben außen vor.
    /// </summary>
    private static string Spiegle(string quelle, IProgress<double>? anteil = null)
    {
        var ziel = Zwischenlager.Neu();
        var dateien = Directory.EnumerateFiles(quelle, "*", SearchOption.AllDirectories)
            .Where(datei => !Path.GetRelativePath(quelle, datei).StartsWith(".vorher", StringComparison.OrdinalIgnoreCase))
            .ToList();
        for (var i = 0; i < dateien.Count; i++)
        {
            var datei = dateien[i];
            var relativ = Path.GetRelativePath(quelle, datei);
            var rel = Path.Combine(ziel, relativ);
            Directory.CreateDirectory(Path.GetDirectoryName(rel)!);
            File.Copy(datei, rel, overwrite: true);
            anteil?.Report((i + 1d) / dateien.Count);
        }
        return ziel;
    }

    /// <param name="gemeldet">die gemeldete Größe, falls der Server keine Länge schickt.</param>
    private static async Task LadeAsync(string adresse, string ziel, long gemeldet,
        IProgress<double> anteil, CancellationToken ct)
    {
        using var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        using var antwort = await http.GetAsync(adresse, HttpCompletionOption.ResponseHeadersRead, ct);
        antwort.EnsureSuccessStatusCode();
        var gesamt = antwort.Content.Headers.ContentLength ?? gemeldet;

        await using var quelle = await antwort.Content.ReadAsStreamAsync(ct);
        await using var datei = File.Create(ziel);
        var puffer = new byte[81920];
        long geladen = 0;
        int gelesen;
        while ((gelesen = await quelle.ReadAsync(puffer, ct)) > 0)
        {
            await datei.WriteAsync(puffer.AsMemory(0, gelesen), ct);
            geladen += gelesen;
            if (gesamt > 0) anteil?.Report(geladen / (double)gesamt);
        }
    }

    private static void Verwirf(string datei)
    {
        try { if (File.Exists(datei)) File.Delete(datei); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
