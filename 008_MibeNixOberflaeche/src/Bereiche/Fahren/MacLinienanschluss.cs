using MibeNix.Dispo;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Holt die nächste Tour, legt sie aber nicht ins Spiel: das geht allein unter
/// Windows. Am Mac wird die Tour angesehen, nicht gelegt.
/// </summary>
public sealed class MacLinienanschluss : ILinienleger
{
    private readonly MibeNix.Services.ApiClient _api;
    private readonly MibeNix.Services.SessionState _sitzung;

    public MacLinienanschluss(
        MibeNix.Services.ApiClient api,
        MibeNix.Services.SessionState sitzung,
        MibeNix.Services.Fahrtdienst dienst)
    {
        _api = api;
        _sitzung = sitzung;
        // Ändern sich Dispo oder Sitzung, wird das weitergemeldet.
        dienst.DispoGeaendert += () => Geaendert?.Invoke();
        // Both sources forward to the same event, so subscribers cannot tell which one changed.
        sitzung.Changed += () => Geaendert?.Invoke();
    }

    public event Action? Geaendert;

    public Task<MibeNix.Contracts.Dispo.Buslinienplan?> NaechsteTourAsync()
        => Bustouren.NaechsteAsync(_api, _sitzung);

    /// <summary>
    /// Never places the tour; it always completes at once with a translated message for the caller
    /// to show.
    /// </summary>
    public Task<string> LegeAsync(MibeNix.Contracts.Dispo.Buslinienplan linie)
        => Task.FromResult(Uebersetzung.Text("Am Mac kann die App die Tour nicht ins Spiel legen."));
}
