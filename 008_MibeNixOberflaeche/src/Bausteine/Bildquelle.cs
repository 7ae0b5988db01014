using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

namespace MibeNix.Oberflaeche.Bausteine;

// Zeigt ein Produktbild. Das Verhalten steckt in diesem anhängbaren Wert: Wer ein Bild
// hinzufügen will, schreibt den Pfad an das Bild und holt sich das übrige fertig ab —
// das Laden vom Netz oder aus einer Datei, den Zwischenspeicher und das Herunterskalieren.
// Steht kein Pfad, bleibt das Bild leer.
//
// Geladen wird je Pfad und Breite nur einmal; wer dasselbe Bild erneut verlangt, erhält
// den schon laufenden oder fertigen Vorgang.
public sealed class Bildquelle : AvaloniaObject
{
    // Höchstzahl gespeicherter Bilder; darüber weichen die ältesten Einträge.
    public const int Hoechstzahl = 120;

    /// <summary>
    /// One client for every download; a timeout after 20 seconds surfaces as TaskCanceledException,
    /// which LiesAsync turns into an empty picture.
    /// </summary>
    private static readonly HttpClient Netz = new()
    {
        Timeout = System.TimeSpan.FromSeconds(20),
    };

    /// <summary>
    /// Holds tasks, not bitmaps, so a second request for a running download waits on the same task
    /// instead of starting another.
    /// </summary>
    private static readonly Dictionary<string, Task<Bitmap?>> Vorrat = new();

    // Die Einfügefolge dazu, damit die ältesten Einträge zuerst weichen.
    private static readonly Queue<string> Reihenfolge = new();

    public static readonly AttachedProperty<string?> AdresseProperty =
        AvaloniaProperty.RegisterAttached<Bildquelle, Image, string?>("Adresse");

    // 0 lädt das Bild in voller Größe.
    public static readonly AttachedProperty<int> BreiteProperty =
        AvaloniaProperty.RegisterAttached<Bildquelle, Image, int>("Breite", defaultValue: 0);

    public static void SetAdresse(Image ziel, string? wert) => ziel.SetValue(AdresseProperty, wert);
    public static string? GetAdresse(Image ziel) => ziel.GetValue(AdresseProperty);

    public static void SetBreite(Image ziel, int wert) => ziel.SetValue(BreiteProperty, wert);
    public static int GetBreite(Image ziel) => ziel.GetValue(BreiteProperty);

    static Bildquelle()
    {
        // Changing either the address or the width starts a new load; the cache stops a reload of
        // the same key from hitting the network again.
        AdresseProperty.Changed.AddClassHandler<Image>((bild, _) => Lade(bild));
        BreiteProperty.Changed.AddClassHandler<Image>((bild, _) => Lade(bild));
    }

    /// <summary>
    /// Fire and forget: LiesAsync catches the expected load failures, so the discarded task
    /// normally finishes without an error.
    /// </summary>
    private static void Lade(Image bild) => _ = LadeAsync(bild);

    private static async Task LadeAsync(Image bild)
    {
        string? pfad = GetAdresse(bild)?.Trim();
        if (string.IsNullOrEmpty(pfad))
        {
            bild.Source = null;
            return;
        }

        int breite = GetBreite(bild);
        // Control returns on the UI thread afterwards, where Source may be set.
        Bitmap? neu = await Hole(pfad, breite);

        // Was als Letztes verlangt wurde, entscheidet die Frage; der Vorrat behält jedes
        // Ergebnis — auch ein Wechsel zurück auf ein schon geholtes Bild startet kein Netz.
        if (GetAdresse(bild)?.Trim() == pfad)
            bild.Source = neu;
    }

    // breite > 0 liest die Datei beim Decodieren schon in Zielgröße, und den Vorgang
    // gibt es je Pfad und Breite nur einmal.
    public static Task<Bitmap?> Hole(string pfad, int breite)
    {
        // Vorrat and Reihenfolge are plain collections without locking, so every caller must be on
        // the UI thread.
        Dispatcher.UIThread.VerifyAccess();

        // Width 0 uses the bare path as key. For example, "a.png" at width 200 becomes
        // "a.png|200", which is cached apart from the full-size "a.png".
        string schluessel = breite > 0 ? $"{pfad}|{breite}" : pfad;
        if (Vorrat.TryGetValue(schluessel, out Task<Bitmap?>? geholt))
            return geholt;

        // Failures are cached too: a task that yielded null stays in Vorrat, so the same key is
        // not tried again until it is evicted.
        var auftrag = LiesAsync(pfad, breite);
        Lege(schluessel, auftrag);
        return auftrag;
    }

    private static async Task<Bitmap?> LiesAsync(string pfad, int breite)
    {
        // Relative paths yield no picture. Only absolute URIs, including file URIs, are read.
        if (!System.Uri.TryCreate(pfad, System.UriKind.Absolute, out System.Uri? adresse))
            return null;

        try
        {
            await using Stream strom = adresse.IsFile
                ? File.OpenRead(adresse.LocalPath)
                : new MemoryStream(await Netz.GetByteArrayAsync(adresse));

            return breite > 0
                ? Bitmap.DecodeToWidth(strom, breite, BitmapInterpolationMode.HighQuality)
                : new Bitmap(strom);
        }
        // Eine kaputte Antwort oder Datei ist kein Programmfehler — das Bild bleibt leer.
        catch (HttpRequestException) { return null; }
        catch (TaskCanceledException) { return null; } // der Zeitalarm
        catch (IOException) { return null; }
        catch (UnauthorizedAccessException) { return null; }
        catch (ArgumentException) { return null; }
        catch (InvalidOperationException) { return null; }
    }

    /// <summary>
    /// Eviction follows insertion order, not last use, because a cache hit in Hole returns early
    /// and is never queued again.
    /// </summary>
    private static void Lege(string schluessel, Task<Bitmap?> bild)
    {
        Vorrat[schluessel] = bild;
        Reihenfolge.Enqueue(schluessel);
        while (Reihenfolge.Count > Hoechstzahl)
            Vorrat.Remove(Reihenfolge.Dequeue());
    }
}
