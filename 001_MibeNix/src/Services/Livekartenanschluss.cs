using System.Collections.ObjectModel;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Fahrt;
using MibeNix.ViewModels;

namespace MibeNix.Services;

/// <summary>
/// Prueft, ob die Livekarte freigeschaltet ist (<see cref="Overlaystand.LivekarteFrei"/>), meldet
/// Aenderungen weiter und oeffnet das Kartenfenster.
/// </summary>
public sealed class Livekartenanschluss : ILivekarte
{
    private readonly ApiClient _api;
    private readonly Fahrtdienst _fahrtdienst;
    private readonly ILivekartenfenster _fenster;
    private readonly Anhaengerkarte _anhaengerkarte;
    /// <summary>Oberflaechenkontext beim Anlegen; Aenderungen am Zustand laufen dort</summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;

    public Livekartenanschluss(ApiClient api, Fahrtdienst fahrtdienst, SessionState sitzung, ILivekartenfenster fenster)
    {
        _api = api;
        _fahrtdienst = fahrtdienst;
        _fenster = fenster;
        _anhaengerkarte = new Anhaengerkarte(api);
        // Every overlay change triggers a fresh check; the task is discarded, and failures of the
        // query already end as "not unlocked".
        fahrtdienst.OverlaystandGeaendert += () => _ = PruefeAsync();
        fahrtdienst.AnhaengerGeaendert += AufAnhaenger;
        // Sitzung weg = nichts zaehlt mehr
        sitzung.Changed += () =>
        {
            // A missing user clears the flag without a server query, which also closes an open map
            // window.
            if (sitzung.User is null) Setze(false);
            else _ = PruefeAsync();
        };
        // Checks once at construction so the flag does not wait for the first change event.
        _ = PruefeAsync();
    }

    public bool Frei { get; private set; }

    public event Action? FreiGeaendert;

    public event Action? ShopGewuenscht;
    public void WuenscheShop() => ShopGewuenscht?.Invoke();

    /// <summary>der Anhaengerstand auf der Karte</summary>
    public ObservableCollection<Kartenanhaenger> Anhaenger => _anhaengerkarte.Abgestellt;

    /// <summary>lebende Anhaenger fuer die Anhaenger-Karte holen</summary>
    public Task LadeAnhaengerAsync(SpielArt spiel, bool sofort) => _anhaengerkarte.LadeAsync(spiel, sofort);

    /// <summary>Anhaenger haben sich geaendert: bei freier Karte die Liste neu holen</summary>
    private void AufAnhaenger()
    {
        if (!Frei) return;
        // Without a UI context the reload runs on the raising thread and its task is not awaited.
        if (_oberflaeche is null) _anhaengerkarte.LadeNeuAsync();
        else _oberflaeche.Post(_ => _ = _anhaengerkarte.LadeNeuAsync(), null);
    }

    /// <summary>
    /// frische Freischaltung holen; scheitert die Abfrage, gilt die Karte als nicht freigeschaltet.
    /// </summary>
    public async Task PruefeAsync()
    {
        try
        {
            // A null status counts the same as a locked map.
            Overlaystand? stand = await _api.OverlaystandAsync();
            Setze(stand?.LivekarteFrei == true);
        }
        catch (Exception e) when (e is ApiException or HttpRequestException or TaskCanceledException)
        {
            Setze(false);
        }
    }

    private void Setze(bool frei)
    {
        // State changes and the event always run on the UI context captured at construction, so
        // handlers may touch bound UI.
        if (_oberflaeche is null) Anwenden();
        else _oberflaeche.Post(_ => Anwenden(), null);

        void Anwenden()
        {
            // Comparing inside the posted action keeps repeated results from raising the event or
            // closing the window twice.
            if (Frei == frei) return;
            Frei = frei;
            FreiGeaendert?.Invoke();
            // Losing the unlock closes an open map window at once.
            if (!frei) _fenster.Schliesse();
        }
    }

    /// <summary>
    /// die Karte oeffnen; ein schon offenes Fenster wird nur nach vorn geholt.
    /// </summary>
    public void OeffneFenster()
    {
        // Does nothing while locked, so the window can only open after a successful check.
        if (!Frei) return;
        if (_fenster.Offen)
        {
            _fenster.NachVorn();
            return;
        }

        // ein eigener Anhaengerstand fuer das Kartenfenster
        LivekartenfensterViewModel karte = new(_fahrtdienst, new(_api));
        _fenster.Zeige(karte, karte.Verlasse);
    }
}
