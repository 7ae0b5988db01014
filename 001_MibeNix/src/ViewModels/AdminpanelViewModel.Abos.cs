/*
 * Builds the admin navigation from the logged-in role, connects helper parts and the ride
 * service's change events, and runs the list of in-game overlay subscriptions. LadeAbosAsync
 * fetches every row, wraps each as a card, counts the states and hands off to FiltereAbos, which
 * rebuilds the visible list from the cached full list. Opening a card loads its history into
 * Aboschritte, reusing IPs already revealed for that card. Extending or resetting goes through
 * dialog state held in AboEingriff and _aboEingriffKarte, is checked, sent to the API, and then
 * the list and the open history are reloaded. Beende undoes the four event subscriptions made in
 * the constructor.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Services;

namespace MibeNix.ViewModels;

/// <summary>
/// Der Adminbereich.
/// </summary>
public sealed partial class AdminpanelViewModel : ObservableObject
{
    /// <summary>
    /// Fixes the order in which navigation groups appear and sets a 300 ms search pause, both
    /// shared by every instance.
    /// </summary>
    static AdminpanelViewModel()
    {
        Navireihenfolge = [AdminNavGruppe.Start, AdminNavGruppe.Support, AdminNavGruppe.Betrieb, AdminNavGruppe.Leitung];
        Suchpause = TimeSpan.FromMilliseconds(300);
    }

    public AdminpanelViewModel(ApiClient api, SessionState sitzung, Fahrtdienst fahrtdienst,
        IAdminoberflaeche oberflaeche)
    {
        _api = api;
        _sitzung = sitzung;
        _fahrtdienst = fahrtdienst;
        _oberflaeche = oberflaeche;
        Produktschluessel = new Produktschluesselteil(api, oberflaeche, () => Rolle,
            text => Meldung = text, text => Fehler = text);
        Bot = new Botteil(api, () => Rolle, text => Meldung = text, text => Fehler = text);
        Raenge = new Systemrangteil();
        Betaweg = new Betatesterweg();
        Funktionsakte = new Funktionenteil();
        Betriebslage = new Betriebslage();
        // Both parts feed Auffaelligansichten, so any property change in either raises a change
        // for it and the view re-reads it.
        Bot.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Auffaelligansichten));
        Auffaellige.PropertyChanged += (_, _) => OnPropertyChanged(nameof(Auffaelligansichten));

        // The role is read once here, and Eintraege and Gruppen are get-only, so the navigation
        // reflects the role at construction time.
        var rolle = Rolle;
        Eintraege = Adminbereiche.Alle.Select(info => new Bereichseintrag(info, rolle)).ToList();
        // Groups follow Navireihenfolge, keep only entries this role may see, sort them by the
        // area's numeric enum value and drop groups left empty. For example, a role with no
        // allowed Leitung entries gets no Leitung group.
        Gruppen = Navireihenfolge
            .Select(gruppe => new Navigruppe
            {
                Name = Gruppenname(gruppe),
                Eintraege = Eintraege
                    .Where(eintrag => eintrag.Info.Gruppe == gruppe && eintrag.Darf)
                    .OrderBy(eintrag => (int)eintrag.Bereich)
                    .ToList()
            })
            .Where(gruppe => gruppe.Eintraege.Count > 0)
            .ToList();
        // Writes the backing field directly, so MerkeAuswahl has to run afterwards to mark the
        // matching entry as chosen.
        _bereich = Adminbereiche.Erster(rolle);
        MerkeAuswahl();

        // These handlers keep the view model reachable from the service until Beende removes them.
        _fahrtdienst.EingangGeaendert += AufEingang;
        _fahrtdienst.TicketGeaendert += AufNachschub;
        _fahrtdienst.AnkuendigungGeaendert += AufAnkuendigung;
        _fahrtdienst.SpeditionskasseGeaendert += AufSpeditionskasse;
    }

    public void Beende()
    {
        _fahrtdienst.EingangGeaendert -= AufEingang;
        _fahrtdienst.TicketGeaendert -= AufNachschub;
        _fahrtdienst.AnkuendigungGeaendert -= AufAnkuendigung;
        _fahrtdienst.SpeditionskasseGeaendert -= AufSpeditionskasse;
    }

    /// <summary>
    /// Switches to the UI thread and reloads only the area that is open. The loads are started
    /// without awaiting them.
    /// </summary>
    private void AufAnkuendigung() => AufOberflaeche(() =>
    {
        if (Bereich == Adminbereich.Betrieb)
            _ = LadeBetriebAsync();
        if (Bereich == Adminbereich.Ankuendigungen)
            _ = LadeAnkuendigungenAsync();
    });

    /// <summary>
    /// Fetches the inbox before loading the open area.
    /// </summary>
    public async Task InitializeAsync()
    {
        await HoleEingangAsync();
        await LadeBereichAsync();
    }

    // MARK: Rolle und Kopf

    /// <summary>Welche Stufe angemeldet ist.</summary>
    public Systemrolle Rolle => _sitzung.User?.Systemrolle ?? default;

    /// <summary>„Angemeldet als …“ mit dem Namen der Stufe.</summary>
    public string Rollenzeile => "Angemeldet als " + Systemrollen.Name(Rolle);

    /// <summary>Der Anzeigename des angemeldeten Benutzers.</summary>
    public string Anzeigename => _sitzung.User?.DisplayName ?? "";

    /// <summary>Die Initialen des Anzeigenamens.</summary>
    public string Initialen => Ereigniswissen.Initialen(Anzeigename);

    /// <summary>Die Stufe in Klartext.</summary>
    public string Stufenname => Systemrollen.Name(Rolle);

    /// <summary>
    /// These four compare against one role each, so at most one of them is true at a time.
    /// </summary>
    public bool StufeCyan => Rolle == Systemrolle.Inhaber;
    public bool StufeGelb => Rolle == Systemrolle.Alleinverwalter;
    public bool StufeLila => Rolle == Systemrolle.Verwalter;
    public bool StufeGruen => Rolle == Systemrolle.Angestellter;

    /// <summary>Alle Punkte der Navi.</summary>
    public System.Collections.Generic.IReadOnlyList<Bereichseintrag> Eintraege { get; }

    /// <summary>Die Punkte nach Gruppe, nur die sind drin, die diese Stufe sehen darf.</summary>
    public System.Collections.Generic.IReadOnlyList<Navigruppe> Gruppen { get; }

    /// <summary>
    /// Any group value other than the first three is named "Leitung".
    /// </summary>
    private static string Gruppenname(AdminNavGruppe gruppe) => gruppe switch
    {
        AdminNavGruppe.Start => "Start",
        AdminNavGruppe.Support => "Support",
        AdminNavGruppe.Betrieb => "Betrieb",
        _ => "Leitung",
    };

    // MARK: Oberfläche

    public bool ZeigeFehler => Fehler.Length > 0;
    public bool ZeigeMeldung => Meldung.Length > 0;

    /// <summary>
    /// Clears a message after a delay. If the token is cancelled first, the delay throws and the
    /// method returns without clearing, so a newer message is not wiped by an older timer.
    /// </summary>
    private async Task BlendeAusAsync(TimeSpan dauer, CancellationToken token, Action leeren)
    {
        try
        {
            await Task.Delay(dauer, token);
        }
        catch (TaskCanceledException)
        {
            return;
        }
        AufOberflaeche(leeren);
    }

    private void MerkeAuswahl()
    {
        foreach (var eintrag in Eintraege)
            eintrag.Gewaehlt = eintrag.Bereich == Bereich;
    }

    /// <summary>
    /// First throws when no entry matches the current area.
    /// </summary>
    private Bereichseintrag Aktuell => Eintraege.First(eintrag => eintrag.Bereich == Bereich);

    /// <summary>Titelzeile des offenen Bereichs.</summary>
    public string Titel => Aktuell.Name;

    // MARK: Ingame-Overlay-Abos

    public bool DarfAboEingreifen => Overlayaboregeln.DarfEntscheiden(Rolle);

    public ObservableCollection<Abokarte> Aboliste { get; } = new();

    public ObservableCollection<Abofilterchip> Abofilterliste { get; } = new();

    /// <summary>
    /// A null parameter falls back to "alle".
    /// </summary>
    [RelayCommand]
    private void WaehleAbofilter(string? filter) => Abofilter = filter ?? "alle";

    /// <summary>
    /// The chips are rebuilt on every pass so their selected flag follows the current Abofilter.
    /// The trimmed search and the filter are then applied to the cached _aboAlle, not to a new
    /// server response.
    /// </summary>
    private void FiltereAbos()
    {
        Abofilterliste.Clear();
        foreach (var (schluessel, text) in Abofiltertexte)
            Abofilterliste.Add(new Abofilterchip(schluessel, text, schluessel == Abofilter));

        var suche = Abosuche.Trim();
        Aboliste.Clear();
        foreach (var karte in _aboAlle.Where(karte => karte.Findet(suche) && karte.PasstZu(Abofilter)))
            Aboliste.Add(karte);
        AbosLeer = Aboliste.Count == 0;
    }

    [RelayCommand]
    private async Task LadeAbosAsync()
    {
        Fehler = "";
        try
        {
            // The time is captured once so every card is judged against the same instant.
            var jetzt = DateTime.UtcNow;
            var zeilen = await _api.AbolisteAsync(CancellationToken.None);
            _aboAlle = [.. zeilen.Select(zeile => new Abokarte(zeile, DarfAboEingreifen, jetzt))];
            AboAktivAnzahl = _aboAlle.Count(karte => karte.IstAktiv);
            AboProbeAnzahl = _aboAlle.Count(karte => karte.IstProbe);
            AboWartetAnzahl = _aboAlle.Count(karte => karte.IstWartet);
            FiltereAbos();

            // Points the open drawer at the refreshed card with the same UserId. If that user is
            // gone from the list, the old card stays open.
            var offen = AboOffeneKarte;
            if (offen != null)
                AboOffeneKarte = _aboAlle.FirstOrDefault(karte => karte.UserId == offen.UserId) ?? offen;
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    public bool ZeigeAboSchublade => AboOffeneKarte != null;

    public ObservableCollection<Aboschritt> Aboschritte { get; } = new();

    [RelayCommand]
    private async Task OeffneAboAsync(Abokarte? karte)
    {
        if (karte == null)
            return;
        // Clears IPs revealed for the previous card so they cannot appear under a new user.
        // AboschritteLeer is reset so no empty notice shows while loading.
        _aboGezeigteIps.Clear();
        Aboschritte.Clear();
        AboschritteLeer = false;
        AboOffeneKarte = karte;
        await LadeAboakteAsync(karte.UserId);
    }

    private async Task LadeAboakteAsync(int userId)
    {
        try
        {
            var akte = await _api.AboakteAsync(userId, CancellationToken.None);
            // Drops a late response when the drawer was closed or switched to another user during
            // the await.
            if (AboOffeneKarte?.UserId != userId)
                return;
            AboOffeneKarte = new Abokarte(akte.Zeile, DarfAboEingreifen, DateTime.UtcNow);
            Aboschritte.Clear();
            foreach (var ereignis in akte.Ereignisse)
            {
                // The lookup key joins source and id, e.g. source "a" with id 5 gives "a:5".
                // GetValueOrDefault yields null for IPs not yet revealed.
                var schluessel = $"{ereignis.IpQuelle}:{ereignis.IpId}";
                Aboschritte.Add(new Aboschritt(ereignis, _aboGezeigteIps.GetValueOrDefault(schluessel)));
            }
            AboschritteLeer = Aboschritte.Count == 0;
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    [RelayCommand]
    private void SchliesseAboakte()
    {
        AboOffeneKarte = null;
        Aboschritte.Clear();
        _aboGezeigteIps.Clear();
    }

    [RelayCommand]
    private async Task ZeigeAboIpAsync(Aboschritt? schritt)
    {
        // Needs a step that allows showing its IP and an open card. Both IP source and IP id must
        // also be present.
        if (schritt is null || !schritt.KannIpZeigen || AboOffeneKarte is not { } karte)
            return;
        if (schritt.Ereignis.IpQuelle is not { } quelle || schritt.Ereignis.IpId is not { } ipId)
            return;

        Fehler = "";
        try
        {
            var ip = await _api.AboIpAsync(karte.UserId, quelle, ipId, CancellationToken.None);
            // Caching the IP lets the reload below rebuild the steps with the revealed text kept
            // in place.
            _aboGezeigteIps[schritt.Ipschluessel] = ip;
            schritt.Iptext = ip;
            schritt.IpVersteckt = false;
            await LadeAboakteAsync(karte.UserId);
        }
        catch (ApiException ex)
        {
            Fehler = ex.Message;
        }
    }

    [RelayCommand]
    private async Task KopiereAboZahlungsidAsync(Aboschritt? schritt)
    {
        if (schritt is null || !schritt.HatZahlungsid)
            return;
        // Only reached when the step has a payment id, so nothing empty is copied.
        await _oberflaeche.KopiereAsync(schritt.Zahlungsid);
        Meldung = "Kopiert.";
    }

    public bool ZeigeAboVerlaengern => AboEingriff == "Verlaengern";
    public bool ZeigeAboZuruecksetzen => AboEingriff == "Zuruecksetzen";

    /// <summary>
    /// The name part is null-conditional, so a missing card leaves only the prefix.
    /// </summary>
    public string AboDialogtitel => AboEingriff switch
    {
        "Verlaengern" => "Ingame-Overlay verlängern: " + _aboEingriffKarte?.Name,
        "Zuruecksetzen" => "Ingame-Overlay zurücksetzen: " + _aboEingriffKarte?.Name,
        _ => "",
    };

    /// <summary>
    /// Resets days, reason and dialog error to defaults every time. AboEingriff is set last because
    /// it decides which dialog shows.
    /// </summary>
    private void OeffneAboEingriff(Abokarte karte, string eingriff)
    {
        _aboEingriffKarte = karte;
        AboTage = "7";
        AboGrund = "";
        AboDialogfehler = "";
        AboEingriff = eingriff;
    }

    [RelayCommand]
    private void FrageAboVerlaengern(Abokarte? karte)
    {
        if (karte != null && karte.KannVerlaengern)
            OeffneAboEingriff(karte, "Verlaengern");
    }

    [RelayCommand]
    private void FrageAboZuruecksetzen(Abokarte? karte)
    {
        if (karte != null && karte.KannZuruecksetzen)
            OeffneAboEingriff(karte, "Zuruecksetzen");
    }

    /// <summary>
    /// A null parameter falls back to 7 days.
    /// </summary>
    [RelayCommand]
    private void WaehleAboTage(string? tage) => AboTage = tage ?? "7";

    [RelayCommand]
    private void VerwirfAboEingriff()
    {
        AboEingriff = "";
        _aboEingriffKarte = null;
    }

    [RelayCommand]
    private async Task FuehreAboVerlaengernAusAsync()
    {
        var karte = _aboEingriffKarte;
        if (karte == null || !DarfAboEingreifen)
            return;
        // Days are trimmed and must parse to 1–365. " 30 " passes, while "0", "400" or "abc" set
        // the dialog error.
        if (!int.TryParse(AboTage.Trim(), out var tage) || tage < 1 || tage > 365)
        {
            AboDialogfehler = "Zwischen 1 und 365 Tagen.";
            return;
        }
        var grund = AboGrund.Trim();
        // The reason must be at least three characters after trimming, so "ok " becomes "ok" and
        // is rejected.
        if (grund.Length < 3)
        {
            AboDialogfehler = "Bitte einen Grund schreiben.";
            return;
        }

        AboDialogfehler = "";
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AboVerlaengernAsync(karte.UserId, tage, grund, CancellationToken.None);
            // The dialog closes only on success. API errors go to AboDialogfehler, so the dialog
            // stays open to show them.
            VerwirfAboEingriff();
            Meldung = $"{karte.Name}: {tage} Tage dazu. Der Fahrer bekommt eine Nachricht.";
            await NachAboEingriffAsync();
        }
        catch (ApiException ex)
        {
            AboDialogfehler = ex.Message;
        }
    }

    [RelayCommand]
    private async Task FuehreAboZuruecksetzenAusAsync()
    {
        var karte = _aboEingriffKarte;
        // Resetting checks only the permission and the reason, with no day count.
        if (karte == null || !DarfAboEingreifen)
            return;
        var grund = AboGrund.Trim();
        if (grund.Length < 3)
        {
            AboDialogfehler = "Bitte einen Grund schreiben.";
            return;
        }

        AboDialogfehler = "";
        Fehler = "";
        Meldung = "";
        try
        {
            await _api.AboZuruecksetzenAsync(karte.UserId, grund, CancellationToken.None);
            VerwirfAboEingriff();
            Meldung = "Zurückgesetzt.";
            await NachAboEingriffAsync();
        }
        catch (ApiException ex)
        {
            AboDialogfehler = ex.Message;
        }
    }

    /// <summary>
    /// LadeAbosAsync clears Fehler and may replace AboOffeneKarte, so the open card is read
    /// afterwards and its history is reloaded with the new state.
    /// </summary>
    private async Task NachAboEingriffAsync()
    {
        await LadeAbosAsync();
        var offen = AboOffeneKarte;
        if (offen != null)
            await LadeAboakteAsync(offen.UserId);
    }
}
