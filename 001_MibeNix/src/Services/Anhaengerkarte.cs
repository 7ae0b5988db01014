using System.Collections.ObjectModel;
using System.Net.Http;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Services;

/// <summary>
/// Die ausgestellten Anhänger dieser Firma, für die Karte (V. 3.10.0 / N10,
/// TmpMap). Sie liegen beim Server, er hat sie ausgestellt, und sie verschwinden,
/// wenn ein Fahrer sie mit einem LKW anhängt, denn dann sind sie weg (Übergabe
/// L17). Darum hier abgerufen und nicht in der Anwendung festgehalten.
/// </summary>
public sealed class Anhaengerkarte
{
    private readonly ApiClient _api;
    private SpielArt? _spiel;

    public Anhaengerkarte(ApiClient api)
    {
        _api = api;
        Abgestellt = new ObservableCollection<Kartenanhaenger>();
    }

    public ObservableCollection<Kartenanhaenger> Abgestellt { get; }

    /// <summary>
    /// Does nothing until a game has been loaded once.
    /// </summary>
    public Task LadeNeuAsync() => _spiel is { } spiel ? LadeAsync(spiel, sofort: true) : Task.CompletedTask;

    public async Task LadeAsync(SpielArt spiel, bool sofort)
    {
        // Without sofort, a repeat call for the same game skips the request.
        if (!sofort && _spiel == spiel) return;
        _spiel = spiel;
        try
        {
            var zeilen = await _api.AbgestellteAnhaengerAsync((int)spiel);
            if (_spiel != spiel) return;
            // An unchanged list leaves the collection untouched, so bound views get no change
            // events.
            if (Abgestellt.SequenceEqual(zeilen)) return;
            Abgestellt.Clear();
            foreach (var zeile in zeilen) Abgestellt.Add(zeile);
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            // On API, network or timeout failure the list is emptied rather than left showing old
            // trailers.
            if (_spiel == spiel) Abgestellt.Clear();
        }
    }
}
