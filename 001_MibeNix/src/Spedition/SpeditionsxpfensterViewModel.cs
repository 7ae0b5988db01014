using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>
/// Der Spedition&Xp-Tab: die Spedition und der Bus. Welche Seite zu sehen
/// ist, wählen die zwei Firmenreiter.
/// </summary>
public sealed partial class SpeditionsxpfensterViewModel : ObservableObject
{
    private readonly ApiClient _api;

    // Mit Reitern hält jede Firmenart ihre eigene Sitzung.
    private readonly SessionState _speditionssitzung = new();
    private readonly SessionState _bussitzung = new();

    private readonly SpeditionsxpViewModel _spedition;
    private readonly SpeditionsxpViewModel _bus;

    /// <summary>Ob die Firmenreiter gezeigt werden: nur wenn der Nutzer umschalten darf.</summary>
    public bool HatReiter { get; }

    /// <summary>Welche Firmenart gerade geöffnet ist.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Aktiv)),
     NotifyPropertyChangedFor(nameof(IstSpeditionsreiter)),
     NotifyPropertyChangedFor(nameof(IstBusreiter))]
    private Firmenart _firmenreiter;

    /// <summary>Die Seite zur gewählten Firmenart; ohne Reiter immer die der Hauptsitzung.</summary>
    public SpeditionsxpViewModel Aktiv => Firmenreiter == Firmenart.Bus ? _bus : _spedition;

    /// <summary>
    /// Only true selects a tab; false is ignored, so deselecting one radio button does not change
    /// the active company.
    /// </summary>
    public bool IstSpeditionsreiter { get => Firmenreiter == Firmenart.Spedition; set { if (value) Firmenreiter = Firmenart.Spedition; } }
    public bool IstBusreiter { get => Firmenreiter == Firmenart.Bus; set { if (value) Firmenreiter = Firmenart.Bus; } }

    public SpeditionsxpfensterViewModel(ApiClient api, SessionState sitzung, Firmenart? start)
    {
        _api = api;
        HatReiter = sitzung.User is { KannUmschalten: true };
        if (HatReiter)
        {
            _spedition = new SpeditionsxpViewModel(api.Fuer(Firmenart.Spedition), _speditionssitzung);
            _bus = new SpeditionsxpViewModel(api.Fuer(Firmenart.Bus), _bussitzung);
            // Order of choice: the requested start, then the user's own company type, then
            // freight.
            Firmenreiter = start ?? sitzung.User?.Firmenart ?? Firmenart.Spedition;
        }
        else
        {
            // Without tabs there is a single page on the main session; _bus points to it as well,
            // so Aktiv is never null.
            _spedition = new SpeditionsxpViewModel(api, sitzung);
            _bus = _spedition;
        }
    }

    /// <summary>Meldet beide Firmen an und lädt ihre Seiten.</summary>
    public async Task LadeAsync()
    {
        if (!HatReiter)
        {
            await _spedition.LadeAsync();
            return;
        }

        // Both companies sign in and load in parallel; each works only on its own session, so
        // neither waits on the other.
        await Task.WhenAll(
            LadeTeilAsync(Firmenart.Spedition, _speditionssitzung, _spedition),
            LadeTeilAsync(Firmenart.Bus, _bussitzung, _bus));
    }

    private async Task LadeTeilAsync(Firmenart firma, SessionState sitzung, SpeditionsxpViewModel xp)
    {
        // The session must hold the user before the page loads, because the page reads that
        // session.
        sitzung.Set(await SpeditionViewModel.NutzerInAsync(_api.Fuer(firma), firma));
        await xp.LadeAsync();
    }
}
