/*
 * Checks for, downloads and starts installer updates, and works out which release channel and
 * installation folder the running app belongs to. The channel comes from the name of the folder
 * holding the process: "MibeNix" and "MibeNix Beta" count as installations, and anything else
 * falls back to the user's preference. SucheAsync and HoleKanalAsync fetch release info through
 * the ApiClient, and LadeHerunterAsync streams the installer to the temp folder and verifies its
 * SHA-256. StarteInstaller launches the installer with a progress file, which LiesFortschritt and
 * LiesFehler later parse line by line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MibeNix.Contracts.Updates;

namespace MibeNix.Services;

public sealed class UpdateService
{
    private ApiClient _api;
    private Einstellungen _einstellungen;
    public const string Hauptordner = "MibeNix";
    public const string Betaordner = "MibeNix Beta";
    public UpdateService(ApiClient api, Einstellungen einstellungen)
    {
        _api = api;
        _einstellungen = einstellungen;
    }
    /// <summary>
    /// Uses the version of the entry assembly, or of this assembly when there is none, and 0.0.0
    /// when the assembly carries no version.
    /// </summary>
    public static Version EigeneVersion => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version ?? new Version(0, 0, 0);
    public static string EigeneVersionText => $"{EigeneVersion.Major}.{EigeneVersion.Minor}.{EigeneVersion.Build}";
    public static bool AusDemBauordner
    {
        get
        {
            // Separators are normalised so a path with forward slashes still matches; the result
            // is true when the app runs from a bin\Debug or bin\Release folder.
            string text = AppContext.BaseDirectory.Replace('/', '\\');
            if (!text.Contains("\\bin\\Debug\\", StringComparison.OrdinalIgnoreCase))
            {
                return text.Contains("\\bin\\Release\\", StringComparison.OrdinalIgnoreCase);
            }
            return true;
        }
    }
    public async Task<UpdateInfo?> SucheAsync(CancellationToken ct = default(CancellationToken))
    {
        // Running from a build folder never offers an update.
        if (AusDemBauordner)
        {
            return null;
        }
        UpdateInfo info = await _api.NeuestesUpdateAsync(Kanal(_einstellungen.Vorabversionen), ct);
        if (info == null)
        {
            return null;
        }
        if (!System.Version.TryParse(info.Version, out var serverRev))
        {
            return null;
        }
        // Only these outcomes act: Nichts stores the server hash as the installed state and offers
        // nothing, EigenerFuehrung and Angeboten hand the info to the caller, and every other
        // outcome offers nothing.
        switch (Updateregeln.Beurteile(serverRev, EigeneVersion, info.Sha256, _einstellungen.InstallierterStand))
        {
            case Updatelage.Nichts:
                _einstellungen.InstallierterStand = info.Sha256;
                return null;
            case Updatelage.EigenerFuehrung:
            case Updatelage.Angeboten:
                return info;
            default:
                return null;
        }
    }
    public static bool Kanal(bool haken)
    {
        return Kanal(StehtInEinerInstallation(), LaeuftInDerBeta(), haken);
    }
    /// <summary>
    /// Inside an installation folder the folder decides the channel and the checkbox is ignored;
    /// for example, running from "MibeNix Beta" with haken false still yields true. Outside an
    /// installation the checkbox decides.
    /// </summary>
    public static bool Kanal(bool inInstallation, bool laeuftInBeta, bool haken)
    {
        if (!inInstallation)
        {
            return haken;
        }
        return laeuftInBeta;
    }
    public void MerkeStand(UpdateInfo info)
    {
        // A missing or empty hash leaves the stored state as it was, but version and notes are
        // always passed on.
        if (info.Sha256 is { Length: var length } && length > 0)
        {
            _einstellungen.InstallierterStand = info.Sha256;
        }
        _einstellungen.MerkeNeuerungen(info.Version, info.Notes);
    }
    public async Task<UpdateInfo?> HoleKanalAsync(bool vorabversionen, CancellationToken ct = default(CancellationToken))
    {
        // Unlike SucheAsync, this uses the channel given by the caller, skips the build-folder
        // check and returns any release with a parsable version, without comparing it to the
        // running version.
        UpdateInfo info = await _api.NeuestesUpdateAsync(vorabversionen, ct);
        if (info != null && System.Version.TryParse(info.Version, out var _))
        {
            return info;
        }
        return null;
    }
    public static bool IstEineAndere(UpdateInfo info)
    {
        if (System.Version.TryParse(info.Version, out var serverVersion))
        {
            // A server version that cannot be parsed counts as not different.
            return Updateregeln.Dreistellig(serverVersion) != Updateregeln.Dreistellig(EigeneVersion);
        }
        return false;
    }
    public async Task<string> LadeHerunterAsync(UpdateInfo info, IProgress<double>? anteil, CancellationToken ct = default(CancellationToken))
    {
        // The name carries the first eight hash characters, or "x" when the hash is shorter; for
        // example, version 1.4.2 with a hash starting ab12cd34 gives
        // MibeNix_Setup_1.4.2_ab12cd34.exe.
        string kurz = ((info.Sha256 ?? "").Length >= 8 ? info.Sha256!.Substring(0, 8) : "x");
        string ziel = Path.Combine(Path.GetTempPath(), $"MibeNix_Setup_{info.Version}_{kurz}.exe");
        // A file left by an earlier download is reused only if a hash is known and the file
        // matches it.
        if (File.Exists(ziel) && !string.IsNullOrWhiteSpace(info.Sha256) && PruefsummeStimmt(ziel, info.Sha256))
        {
            anteil?.Report(1.0);
            return ziel;
        }
        using HttpClient http = new HttpClient();
        // The transfer has no time limit, so only ct can cancel it; ResponseHeadersRead lets the
        // body be streamed rather than buffered.
        http.Timeout = Timeout.InfiniteTimeSpan;
        using HttpResponseMessage antwort = await http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead, ct);
        antwort.EnsureSuccessStatusCode();
        // Falls back to the size from the release info when the server sends no length; if the
        // total is zero or less, no progress is reported.
        long gesamt = antwort.Content.Headers.ContentLength ?? info.Size;
        await using (Stream quelle = await antwort.Content.ReadAsStreamAsync(ct))
        {
            // Anlegen may replace ziel with a unique name, so the path returned is the one
            // actually written.
            await using FileStream datei = Anlegen(ref ziel);
            byte[] puffer = new byte[81920];
            long geladen = 0L;
            int gelesen;
            while ((gelesen = await quelle.ReadAsync(puffer, 0, puffer.Length, ct)) > 0)
            {
                await datei.WriteAsync(puffer, 0, gelesen, ct);
                geladen += gelesen;
                if (gesamt > 0)
                {
                    // Progress is a fraction; for example, 40960 of 81920 bytes reports 0.5.
                    anteil?.Report((double)geladen / gesamt);
                }
            }
        }
        // Checked after the block above has closed the file, so the hash covers everything
        // written; a mismatch deletes the file and throws. Without a known hash, the file is
        // returned unchecked.
        if (!string.IsNullOrWhiteSpace(info.Sha256) && !PruefsummeStimmt(ziel, info.Sha256))
        {
            TryLoeschen(ziel);
            throw new InvalidOperationException("Die heruntergeladene Datei ist beschädigt und wurde verworfen.");
        }
        return ziel;
    }
    private static FileStream Anlegen(ref string ziel)
    {
        try
        {
            // If the fixed name is locked or not writable, one GUID-suffixed name in the same
            // folder is tried, and any failure there propagates.
            return File.Create(ziel);
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
        string ordner = Path.GetDirectoryName(ziel) ?? Path.GetTempPath();
        string name = Path.GetFileNameWithoutExtension(ziel);
        ziel = Path.Combine(ordner, $"{name}_{Guid.NewGuid():N}.exe");
        return File.Create(ziel);
    }
    public static string StarteInstaller(string installer, bool nachBeta = false)
    {
        // A unique temp path handed to the installer for progress lines, returned so callers can
        // read it with LiesFortschritt and LiesFehler.
        string progress = Path.Combine(Path.GetTempPath(), $"ps_update_{Guid.NewGuid():N}.progress");
        global::System.Diagnostics.ProcessStartInfo info = new global::System.Diagnostics.ProcessStartInfo
        {
            FileName = installer,
            UseShellExecute = true
        };
        // Passes this process's id, silent mode and the quoted progress path, plus a --beta flag
        // when switching to the beta.
        info.Arguments = $"--silent --keep-pid {Environment.ProcessId} --progress-file \"{progress}\"" + (nachBeta ? " --beta" : "");
        global::System.Diagnostics.Process.Start(info);
        return progress;
    }
    public static bool LaeuftInDerBeta()
    {
        return IstBetaordner(Eigenerordner);
    }
    private static string Eigenerordner
    {
        get
        {
            // The folder of the process path, falling back to the app base directory when that
            // cannot be determined.
            string? directoryName = Path.GetDirectoryName(Environment.ProcessPath);
            if (directoryName == null)
            {
                return AppContext.BaseDirectory;
            }
            return directoryName;
        }
    }
    public static bool StehtInEinerInstallation()
    {
        // Trailing separators are trimmed because GetFileName returns an empty string for a path
        // ending in a separator.
        string name = Path.GetFileName(Eigenerordner.TrimEnd(Path.DirectorySeparatorChar, '/'));
        if (!string.Equals(name, "MibeNix Beta", StringComparison.OrdinalIgnoreCase))
        {
            return string.Equals(name, "MibeNix", StringComparison.OrdinalIgnoreCase);
        }
        return true;
    }
    /// <summary>
    /// Returns a path only when running from an installation of the other channel whose sibling
    /// folder holds MibeNix.Windows.exe; for example, from C:\Apps\MibeNix with willBeta true it
    /// yields C:\Apps\MibeNix Beta\MibeNix.Windows.exe.
    /// </summary>
    public static string? Umleitung(bool willBeta)
    {
        if (!StehtInEinerInstallation())
        {
            return null;
        }
        if (LaeuftInDerBeta() == willBeta)
        {
            return null;
        }
        string? text = Path.GetDirectoryName(Eigenerordner.TrimEnd(Path.DirectorySeparatorChar, '/'));
        if (text == null || text.Length <= 0)
        {
            return null;
        }
        string path = Path.Combine(text, (willBeta ? "MibeNix Beta" : "MibeNix"), "MibeNix.Windows.exe");
        if (!File.Exists(path))
        {
            return null;
        }
        return path;
    }
    public static bool IstBetaordner(string ordner)
    {
        if (!string.IsNullOrWhiteSpace(ordner))
        {
            return string.Equals(Path.GetFileName(ordner.TrimEnd(Path.DirectorySeparatorChar, '/')), "MibeNix Beta", StringComparison.OrdinalIgnoreCase);
        }
        return false;
    }
    public static IReadOnlyList<UpdateSchritt> LiesFortschritt(string datei)
    {
        List<UpdateSchritt> ergebnis = new List<UpdateSchritt>();
        foreach (string zeile in Zeilen(datei))
        {
            string[] teile = zeile.Split('|');
            if (teile.Length != 4)
            {
                continue;
            }
            // Lines have the form KIND|name|current|total, and only FILE and SWAP lines with
            // numeric counts become steps. For example, FILE|app.dll|3|10 gives app.dll, 3 and 10,
            // and every other line is skipped.
            if ((teile[0] == "FILE" || teile[0] == "SWAP") && int.TryParse(teile[2], out var aktuell) && int.TryParse(teile[3], out var gesamt))
            {
                ergebnis.Add(new UpdateSchritt(teile[1], aktuell, gesamt));
            }
        }
        return ergebnis;
    }
    private static IReadOnlyList<string> Zeilen(string datei)
    {
        if (!File.Exists(datei))
        {
            return Array.Empty<string>();
        }
        // Sharing read, write and delete lets the file be read while the installer still writes or
        // removes it; a missing file or an IOException yields no lines.
        try
        {
            using FileStream quelle = new FileStream(datei, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            using StreamReader leser = new StreamReader(quelle);
            List<string> zeilen = new List<string>();
            string? zeile;
            while ((zeile = leser.ReadLine()) != null)
            {
                zeilen.Add(zeile);
            }
            return zeilen;
        }
        catch (IOException)
        {
            return Array.Empty<string>();
        }
    }
    public static string? LiesFehler(string datei)
    {
        // Takes the message field of the last four-part FEHLER line, or null when there is none.
        return Zeilen(datei).Select((string zeile) => zeile.Split('|')).Where((string[] teile) => teile.Length == 4 && teile[0] == "FEHLER")
            .Select((string[] teile) => teile[1])
            .LastOrDefault();
    }
    private static bool PruefsummeStimmt(string datei, string erwartet)
    {
        using FileStream stream = File.OpenRead(datei);
        // The hash is written as lowercase hex and compared case-insensitively with the trimmed
        // expected value.
        string ist = Convert.ToHexStringLower(SHA256.HashData(stream));
        return string.Equals(ist, erwartet.Trim(), StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Any failure to delete is ignored.
    /// </summary>
    private static void TryLoeschen(string datei)
    {
        try
        {
            if (File.Exists(datei))
            {
                File.Delete(datei);
            }
        }
        catch
        {
        }
    }
}
