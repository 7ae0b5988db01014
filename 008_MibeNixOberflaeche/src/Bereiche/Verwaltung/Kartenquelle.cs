namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

using MibeNix.Contracts.Karte;
using MibeNix.Dispo;
using MibeNix.Oberflaeche;
using MibeNix.Oberflaeche.Dienste;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

/// <summary>
/// Hält die gewählte Karte und bezieht ihren Aufbau im Hintergrund.
/// Die Wahl wird in der Sitzungsablage festgehalten. Der Aufbau wird je Ordner einmal
/// geholt und gehalten, spätere Abfragen liefern ihn ohne erneuten Abruf.
/// </summary>
public sealed class Kartenquelle: IKartenquelle
{
    private readonly IHttpClientFactory _fabrik;
    private readonly string _pfad;
    /// <summary>
    /// Ordinal keys treat "Nord" and "nord" as separate folders with separate fetches.
    /// </summary>
    private readonly Dictionary<string, Kartenaufbau?> _aufbauten;
    private Kartenwahl? _wahl;

    private sealed record Ebenenliste(
        Kartenerweiterung[] Erweiterungen,
        Kartenebene[] Ebenen,
        string? Voll
    );

    /// <summary>
    /// Web defaults match JSON names like "erweiterungen" to the record properties without regard
    /// to case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions =
        new JsonSerializerOptions(JsonSerializerDefaults.Web);

    public Kartenquelle(IHttpClientFactory fabrik)
    {
        _fabrik = fabrik;
        _pfad = Path.Combine(Sitzungsablage.Ordner(), "kartenwahl.txt");
        _aufbauten =
            new Dictionary<string, Kartenaufbau?>(StringComparer.Ordinal);
    }

    /// <summary>Die gewählte Karte.</summary>
    public Kartenwahl Wahl => _wahl ??= (Kartenwahl.Lies(Lies()));

    /// <summary>
    /// Nimmt die Wahl entgegen und hält sie fest.
    /// </summary>
    public void Waehle(Kartenwahl wahl)
    {
        // The choice is kept in memory before writing, so it holds for this run even if the write
        // fails.
        _wahl = wahl;
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_pfad)!);
            File.WriteAllText(_pfad, wahl.Schreib());
        }
        catch (Exception f) when (f is IOException or UnauthorizedAccessException)
        {
            // Festhalten scheitert, die Wahl gilt nur für diesen Lauf.
        }
    }

    /// <summary>Liest den Aufbau der Karte im Ordner; gehalten nach dem ersten Bezug.</summary>
    public async Task<Kartenaufbau?> HoleAufbauAsync(string ordner)
    {
        // A cached null is returned as is, without a new request.
        if (_aufbauten.TryGetValue(ordner, out var vorhanden))
        {
            return vorhanden;
        }

        try
        {
            using var http = _fabrik.CreateClient("Kartenquelle");
            // A request running past 20 seconds throws TaskCanceledException, which the filter
            // below turns into null.
            http.Timeout = TimeSpan.FromSeconds(20);
            var ziel = AppConfig.KartenBaseUrl.TrimEnd('/') + "/" + ordner + "/ebenen.json";
            using var antwort = await http.GetAsync(ziel);
            if (!antwort.IsSuccessStatusCode)
            {
                return null;
            }
            var tragwerk = JsonSerializer.Deserialize<Ebenenliste>(
                await antwort.Content.ReadAsStringAsync(),
                JsonOptions);
            // Both arrays must be present; Voll may stay null.
            var aufbau = tragwerk?.Erweiterungen is { } erweiterungen && tragwerk.Ebenen is { } ebenen
                ? new Kartenaufbau(erweiterungen, ebenen, tragwerk.Voll)
                : null;
            // Null is cached too, so a reply with missing lists is never fetched again, while a
            // failed status or an exception below leaves no entry and the next call retries.
            _aufbauten[ordner] = aufbau;
            return aufbau;
        }
        catch (Exception f) when (f is HttpRequestException
            or TaskCanceledException
            or JsonException)
        {
            return null;
        }
    }

    private string? Lies()
    {
        try
        {
            // A missing or unreadable file yields null.
            return File.Exists(_pfad) ? File.ReadAllText(_pfad) : null;
        }
        catch (Exception f) when (f is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
