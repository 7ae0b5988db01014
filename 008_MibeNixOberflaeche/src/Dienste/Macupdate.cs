using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json.Serialization;

namespace MibeNix.Oberflaeche.Dienste;

/// <summary>
/// Checks the published list for a newer Mac build, unpacks it into a temp folder and leaves the
/// bundle swap to a shell helper that runs once this process has exited.
/// </summary>
public sealed class Macupdate
{
    public const string Klient = "macupdate";

    private static string Adresse => AppConfig.MacupdateUrl;

    private readonly IHttpClientFactory _fabrik;

    public Macupdate(IHttpClientFactory fabrik)
    {
        _fabrik = fabrik;
    }

    /// <summary>
    /// Neuer als die, die hier läuft — oder nichts, wenn die Liste nicht da ist, nichts Taugliches steht
    /// oder man schon auf dem Laufenden ist.
    /// </summary>
    public async Task<Macfassung?> NeuereFassungAsync(CancellationToken ct = default)
    {
        Stand? nachlass;
        try
        {
            using var http = _fabrik.CreateClient(Klient);
            // Network, timeout and parse failures all mean "no update" and are never passed to the
            // caller.
            nachlass = await http.GetFromJsonAsync<Stand>(Adresse, ct);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            return null;
        }

        if (nachlass == null || !Version.TryParse(nachlass.Version, out var gefunden))
        {
            return null;
        }

        // Only the entry for the running CPU counts. A list without one for this architecture
        // yields no update.
        var datei = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? nachlass.Arm64 : nachlass.X64;
        if (datei == null)
        {
            return null;
        }

        // Assemblerversion ist vierstellig, die der Anwendung nicht.
        var eigene = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0);
        var eigener = new Version(eigene.Major, eigene.Minor, Math.Max(eigene.Build, 0));

        if (gefunden > eigener)
        {
            return new Macfassung(datei.Url, datei.Sha256);
        }

        // Gleiche Nummer, aber neuerer Bau.
        if (gefunden == eigener
            && nachlass.Baustempel is { } geliefert
            && EigenerBaustempel() is { } eigener2
            && geliefert > eigener2)
        {
            return new Macfassung(datei.Url, datei.Sha256);
        }

        return null;
    }

    /// <summary>
    /// Der Bau dieses Klienten.
    /// </summary>
    private static long? EigenerBaustempel()
    {
        var text = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;
        if (text == null)
        {
            return null;
        }
        // The stamp is whatever follows the first '+', so "1.4.2+1718" gives 1718. Anything
        // non-numeric there yields null, which turns off the same-version check.
        var teile = text.IndexOf('+');
        if (teile < 0 || !long.TryParse(text[(teile + 1)..], out var stempel))
        {
            return null;
        }
        return stempel;
    }

    /// <summary>
    /// Das Bundle, von dem dies Programm gestartet wurde — oder nichts, wenn es etwas anderes ist.
    /// </summary>
    /// <remarks>
    /// Der Pfad führt aus MacOS durch Contents nach außen an den Bundle-Ordner.
    ///
    /// Wer per dotnet läuft, ist hier falsch am Platze.
    /// </remarks>
    public static string? EigenesBuendel()
    {
        var lauf = Environment.ProcessPath;
        if (string.IsNullOrEmpty(lauf))
        {
            return null;
        }
        // The executable sits at X.app/Contents/MacOS/name, so three levels up is the bundle. Any
        // other layout fails the ".app" check.
        var buendel = Directory.GetParent(lauf)?.Parent?.Parent?.FullName;
        if (buendel == null || !buendel.EndsWith(".app", StringComparison.Ordinal))
        {
            return null;
        }
        return buendel;
    }

    /// <summary>
    /// Ob das Bundle ersetzt werden kann, ohne Rechte zu erfragen.
    /// </summary>
    public static bool KannErsetzen(string buendel)
    {
        var ordner = Path.GetDirectoryName(buendel);
        if (string.IsNullOrEmpty(ordner))
        {
            return false;
        }
        // Writes a throwaway file into the bundle's parent folder, because the swap has to move
        // entries there.
        var probe = Path.Combine(ordner, $".mibenix-probe-{Guid.NewGuid():N}");
        try
        {
            File.WriteAllText(probe, "");
            File.Delete(probe);
            return true;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            return false;
        }
    }

    /// <summary>
    /// Lädt das Abbild, prüft es, packt das Bundle aus — dann übernimmt der
    /// Helfer, der nach dem Beenden dieses Prozesses tauscht.
    /// </summary>
    public async Task<bool> SpieleEinAsync(Macfassung fassung, IProgress<double> fortschritt,
        CancellationToken ct = default)
    {
        // Checked here so nothing is downloaded when the swap could not be carried out.
        if (EigenesBuendel() is not { } buendel || !KannErsetzen(buendel))
        {
            return false;
        }

        var arbeit = Path.Combine(Path.GetTempPath(), $"mibenix-update-{Guid.NewGuid():N}");
        var dmg = Path.Combine(arbeit, "neu.dmg");
        var bild = Path.Combine(arbeit, "bild");
        var neu = Path.Combine(arbeit, "MibeNix.app");
        var eingehangen = false;
        Directory.CreateDirectory(arbeit);

        try
        {
            if (!await LadeAsync(fassung, dmg, fortschritt, ct))
            {
                return false;
            }
            Directory.CreateDirectory(bild);
            // Mounts at a known private folder rather than under /Volumes, so the bundle path
            // inside is predictable. -nobrowse keeps the volume out of Finder.
            if (!await FuehreAusAsync("hdiutil", ["attach", "-nobrowse", "-readonly", "-noverify", "-mountpoint", bild, dmg], ct))
            {
                return false;
            }
            // Set only after a successful attach, so the finally block detaches only what was
            // actually mounted.
            eingehangen = true;

            // Copies the bundle out of the read-only image before it is detached.
            if (!await FuehreAusAsync("ditto", [Path.Combine(bild, "MibeNix.app"), neu], ct))
            {
                return false;
            }
            // The exit code is ignored here, and once the flag is cleared the finally block does
            // not detach again.
            await FuehreAusAsync("hdiutil", ["detach", bild, "-force"], ct);
            eingehangen = false;

            // Removes the quarantine mark from the copy so it is not treated as a fresh download
            // when it is opened.
            if (!await FuehreAusAsync("xattr", ["-dr", "com.apple.quarantine", neu], ct))
            {
                return false;
            }

            // Returns before anything is swapped. The helper proceeds only after this process
            // exits.
            StarteAustausch(buendel, neu, arbeit);
            return true;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or UnauthorizedAccessException or TaskCanceledException
            or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
            return false;
        }
        finally
        {
            if (eingehangen)
            {
                // Uses CancellationToken.None so a cancelled install still detaches the image.
                await FuehreAusAsync("hdiutil", ["detach", bild, "-force"], CancellationToken.None);
            }
        }
    }

    private async Task<bool> LadeAsync(Macfassung fassung, string ziel, IProgress<double> fortschritt, CancellationToken ct)
    {
        using var http = _fabrik.CreateClient(Klient);
        // ResponseHeadersRead streams the body instead of buffering the whole image in memory.
        using var antwort = await http.GetAsync(fassung.Url, HttpCompletionOption.ResponseHeadersRead, ct);
        if (!antwort.IsSuccessStatusCode)
        {
            return false;
        }

        // Without a Content-Length no progress is reported, but the download still runs.
        var gesamt = antwort.Content.Headers.ContentLength ?? 0;
        using var hash = SHA256.Create();
        await using (var quelle = await antwort.Content.ReadAsStreamAsync(ct))
        await using (var datei = File.Create(ziel))
        {
            var puffer = new byte[81920];
            long gelesen = 0;
            int n;
            while ((n = await quelle.ReadAsync(puffer, ct)) > 0)
            {
                await datei.WriteAsync(puffer.AsMemory(0, n), ct);
                // Hashes each chunk as it is written, so the file is never read a second time.
                hash.TransformBlock(puffer, 0, n, null, 0);
                gelesen += n;
                if (gesamt > 0)
                {
                    fortschritt.Report((double)gelesen / gesamt);
                }
            }
        }
        // Hash is only set after this final call.
        hash.TransformFinalBlock([], 0, 0);

        var gefunden = Convert.ToHexString(hash.Hash ?? []);
        // Hex from ToHexString is upper case, so the comparison ignores case. An empty checksum in
        // the list always fails.
        return !string.IsNullOrEmpty(fassung.Pruefsumme)
            && string.Equals(gefunden, fassung.Pruefsumme, StringComparison.OrdinalIgnoreCase);
    }

    /// <returns>True nur bei Exit-Code 0.</returns>
    private static async Task<bool> FuehreAusAsync(string programm, string[] argumente, CancellationToken ct)
    {
        var start = new ProcessStartInfo(programm) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in argumente)
        {
            // ArgumentList passes each entry verbatim, so paths with spaces need no quoting.
            start.ArgumentList.Add(a);
        }
        using var prozess = Process.Start(start);
        if (prozess == null)
        {
            return false;
        }
        // Cancelling stops the wait but does not kill the child process.
        await prozess.WaitForExitAsync(ct);
        return prozess.ExitCode == 0;
    }

    /// <summary>
    /// Bleibt als Helfer stehen, wenn dieses Programm beendet wird, wartet auf
    /// seinen Tod und überschreibt erst dann das Bündel.
    /// </summary>
    /// <remarks>
    /// Der Helfer läuft in einer POSIX-Schale.
    ///
    /// Lässt sich das Neue nicht an seinen Platz schieben, kommt das Alte zurück.
    /// </remarks>
    private static void StarteAustausch(string buendel, string neueApp, string arbeit)
    {
        // $0 is "mibenix", $1 the PID to wait for, $2 the old bundle, $3 the new one and $4 the
        // work folder. The old bundle is parked in the work folder first, so a failed second move
        // can put it back. Either way the app is reopened and the work folder removed.
        Process.Start(new ProcessStartInfo("/bin/sh")
        {
            UseShellExecute = false,
            ArgumentList =
            {
                "-c",
                "while kill -0 \"$1\" 2>/dev/null; do sleep 0.3; done; if mv \"$2\" \"$4/alt.app\"; then if mv \"$3\" \"$2\"; then open \"$2\"; else mv \"$4/alt.app\" \"$2\"; open \"$2\"; fi; else open \"$2\"; fi; rm -rf \"$4\"",
                "mibenix", Environment.ProcessId.ToString(), buendel, neueApp, arbeit,
            },
        });
    }

    /// <summary>Die neuere Fassung und ihre Prüfsumme.</summary>
    public sealed record Macfassung(string Url, string Pruefsumme);

    private sealed record Datei([property: JsonPropertyName("url")] string Url, [property: JsonPropertyName("sha256")] string Sha256);

    private sealed record Stand(
        [property: JsonPropertyName("version")] string Version,
        [property: JsonPropertyName("stand")] long? Baustempel,
        [property: JsonPropertyName("arm64")] Datei? Arm64,
        [property: JsonPropertyName("x64")] Datei? X64);
}
