using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Services;

namespace MibeNix.Finanzen;

/// <summary>
/// Das Formular des Werbebereichs: welche Werbung es gibt und was davon gebucht wird.
/// Der Server liefert und bucht, hier wird gezeigt und gewählt. Gebucht wird für
/// den Betrieb oder für die betreute Firma.
/// </summary>
public sealed partial class Werbebereich(ApiClient api) : ObservableObject
{
    /// <summary>Die Leitung zum Server für den eigenen Betrieb.</summary>
    private readonly ApiClient _api = api;

    /// <summary>Sind es Anzeigen im Bewerberbereich? — unser Blick der Anzeigenseite.</summary>
    private bool _ats;

    /// <summary>Die Firma, für die gebucht wird; leer, wo der Betrieb selbst bucht.</summary>
    private Firmenart? _firma;

    /// <summary>Was es gibt und wie es gerade aussieht; leer, solange nicht geladen wurde.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Angebote), nameof(Sprueche), nameof(OhneLogo))]
    private Werbestand? _stand;

    /// <summary>Der gewählte Spruch.</summary>
    [ObservableProperty]
    private string? _gewaehlterSpruch;

    [ObservableProperty]
    private bool _laedt;

    /// <summary>Die Leitung, über die gebucht wird: für die betreute Firma, sonst die eigene.</summary>
    private ApiClient Api => _firma is { } firma ? _api.Fuer(firma) : _api;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HatFehler))]
    private string _fehler = "";

    /// <summary>
    /// An empty string means no error; each load and booking clears it first.
    /// </summary>
    public bool HatFehler => Fehler.Length > 0;

    public IReadOnlyList<Werbeangebot> Angebote => Stand?.Angebote ?? [];

    public IReadOnlyList<string> Sprueche => Stand?.Sprueche ?? [];

    public bool OhneLogo => Stand is { HatLogo: false };

    /// <summary>
    /// Zeigt den Bereich für diese Anzeigenseite. Wechselt sie oder die Firma, wird
    /// der bisherige Stand verworfen. <paramref name="firma"/> gibt an, für welche
    /// Firma gebucht wird; leer für den eigenen Betrieb.
    /// </summary>
    public Task ZeigeAsync(bool ats, Firmenart? firma = null)
    {
        // Only a real change of page or firm discards the loaded state; calling again with the
        // same values reloads without clearing what is shown.
        if (_ats != ats || _firma != firma)
        {
            _ats = ats;
            _firma = firma;
            Stand = null;
        }
        return LadeAsync();
    }

    [RelayCommand]
    public async Task LadeAsync()
    {
        Fehler = "";
        try
        {
            var ats = _ats;
            var firma = _firma;
            var frisch = await Api.WerbungAsync(ats);
            // The page or firm may have changed while the request ran; a late answer for the old
            // selection is dropped so it cannot overwrite the newer one.
            if (ats == _ats && firma == _firma)
            {
                Uebernimm(frisch);
            }
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
    }

    /// <summary>Bucht die gewählte Anzeige mit dem gewählten Spruch.</summary>
    [RelayCommand]
    private async Task BuchenAsync(Werbeangebot angebot)
    {
        // While a booking runs, further bookings are ignored; loading does not set this flag.
        if (angebot is null || Laedt)
        {
            return;
        }
        // Die Stelle des gewählten Spruchs; ohne Wahl der erste.
        var spruch = GewaehlterSpruch is { } gewaehlt
            ? Math.Max(0, Sprueche.ToList().IndexOf(gewaehlt))
            : 0;

        Laedt = true;
        Fehler = "";
        try
        {
            var ats = _ats;
            var firma = _firma;
            var frisch = await Api.WerbungBuchenAsync(
                new Werbewunsch(ats, angebot.Art, spruch));
            // A late answer for a page or firm that is no longer shown is dropped.
            if (ats == _ats && firma == _firma)
            {
                Uebernimm(frisch);
            }
        }
        catch (ApiException fehler)
        {
            Fehler = Klartext(fehler);
        }
        finally
        {
            // Cleared in finally so a failed booking does not leave the form blocked.
            Laedt = false;
        }
    }

    /// <summary>
    /// Übernimmt den Stand vom Server und wählt den Spruch, den er nennt.
    /// </summary>
    private void Uebernimm(Werbestand stand)
    {
        Stand = stand;
        // The slogan is taken from the server's answer, so a local choice is replaced after every
        // load or booking.
        GewaehlterSpruch = Werberegeln.Spruch(stand.Spruch);
    }

    /// <summary>
    /// Only the forbidden code gets its own translated text; every other error shows the server's
    /// message as is.
    /// </summary>
    private static string Klartext(ApiException fehler) => fehler.Code switch
    {
        "forbidden" => Uebersetzung.Text("Dafür fehlt dir die Berechtigung."),
        _ => fehler.Message,
    };
}
