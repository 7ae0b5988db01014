/*
 * Base view model for the application shells. It keeps the selected area in Bereich, with one
 * boolean per tab wrapped around it, along with the current page, the menu state and the signed-in
 * user's labels and rights. Subclasses decide how an area is rendered, how a notice is shown,
 * whether pre-release features count, and how the Speditionsxp page opens. Feature flags from
 * LadeFunktionenAsync gate the savegame and advent tabs. Rights for the own company come from
 * SessionState, and rights for a second linked company come from HoleAndereRechteAsync, which then
 * calls MeldeRechte to re-announce tab visibility, refresh counters and leave pages that are no
 * longer allowed.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Auftragswache;
using MibeNix.Contracts;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Services;
using System.ComponentModel;
using System.Diagnostics;

namespace MibeNix.ViewModels;

/// <summary>
/// Was beide Hüllen gleich haben: das Menü, die Reiter, wer angemeldet ist.
/// </summary>
public abstract partial class Shellgrundlage : ObservableObject
{
    protected readonly ApiClient _api;
    protected readonly SessionState _sessionState;

    [ObservableProperty] private ObservableObject? _currentPage;
    [ObservableProperty] private bool _isSignedIn;
    [ObservableProperty] private bool _hasCompany;
    /// <summary>
    /// Every Is… tab property reads this one value, so the change notifications for all of them are
    /// raised here; a change also runs OnBereichChanged, which renders the area only when
    /// HasCompany is true.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IstDashboard), nameof(IstFahrt), nameof(IstAuftraege), nameof(IstFinanzen), nameof(IstSpedition), nameof(IstProfil), nameof(IstStatistik), nameof(IstDispo))] private Bereich _bereich = Bereich.Dashboard;
    [ObservableProperty] private bool _menueOffen;

    protected abstract bool NimmtVorabversionen { get; }
    protected abstract void ZeigeBereich();
    protected abstract Task ZeigeHinweisAsync(string titel, string text);

    protected Shellgrundlage(ApiClient api, SessionState sessionState)
    {
        _api = api;
        _sessionState = sessionState;
        Advent = new AdventskalenderViewModel(api);
        // The advent tab flags depend on the calendar's own state, so its change event has to
        // re-raise both of them here.
        Advent.Geaendert += () =>
        {
            OnPropertyChanged(nameof(ZeigeAdventknopf));
            OnPropertyChanged(nameof(ZeigeAdventpunkt));
        };
        // The returned task is discarded, so the session event handler returns without waiting for
        // the page to open.
        _sessionState.SpeditionsxpGewuenscht += art => _ = ZeigeSpeditionXpMitNachschubAsync(art);
        // Requests from the session for a page go through the Bereich setter, so they are rendered
        // the same way as a click on a tab.
        _sessionState.SeiteGewuenscht += bereich => Bereich = bereich;
    }
    /// <summary>Der Adventskalender; er lädt nur, wenn die Funktion freigegeben ist.</summary>
    public AdventskalenderViewModel Advent { get; }

    /// <summary>Der Reiter im Menü: an, solange die Funktion freigegeben ist und der Kalender läuft.</summary>
    public bool ZeigeAdventknopf => IstFreigegeben("Adventskalender") && Advent.Aktiv;
    public bool ZeigeAdventpunkt => ZeigeAdventknopf && Advent.HatPunkt;

    /// <summary>Die Statistikseite ist gerade offen.</summary>
    public bool IstStatistik { get => Bereich == Bereich.Statistik; set => Bereich = value ? Bereich.Statistik : Bereich.Dashboard; }
    public bool IstDispo { get => Bereich == Bereich.Dispo; set => Bereich = value ? Bereich.Dispo : Bereich.Dashboard; }

    [RelayCommand] private void KlappMenue() => MenueOffen = !MenueOffen;
    [RelayCommand] private void OeffneWebseite() => Oeffne("https://www.beispielstudio.example");
    [RelayCommand] private void OeffneDiscord() => Oeffne("https://discord.gg/EINLADUNG");
    [RelayCommand] private void OeffneSpenden() => Oeffne("https://payment-links.mollie.com/de/payment/ZAHLUNGSLINK");

    // Geht die Adresse im Browser nicht auf, liegt keine Mitteilung darauf
    internal static void Oeffne(string adresse)
        { try { Process.Start(new ProcessStartInfo(adresse) { UseShellExecute = true }); } catch (Exception e) when ((e is Win32Exception) || (e is InvalidOperationException)) { } }

    /// <summary>Die eigene Statistikseite.</summary>
    [RelayCommand] private void ZeigeStatistik()
    {
        MenueOffen = false;
        Bereich = Bereich.Statistik;
    }

    /// <summary>Die Speditionsxp-Seite.</summary>
    [RelayCommand] private async Task OeffneSpeditionXpAsync() { MenueOffen = false; await ZeigeSpeditionXpMitNachschubAsync(null); }

    /// <summary>
    /// The page is opened first, and XpNachschub is then called on whatever CurrentPage ends up
    /// being, if it implements ISpeditionsseite; with the base ZeigeSpeditionXpAsync this is the
    /// page that was already showing.
    /// </summary>
    private async Task ZeigeSpeditionXpMitNachschubAsync(Firmenart? art)
    {
        await ZeigeSpeditionXpAsync(art);
        if (CurrentPage is ISpeditionsseite spieloberflaeche)
            spieloberflaeche.XpNachschub();
    }

    /// <summary>
    /// The default opens nothing and completes at once.
    /// </summary>
    protected virtual Task ZeigeSpeditionXpAsync(Firmenart? art) => Task.CompletedTask;

    [RelayCommand] private void ZeigeSavegamemanager() { MenueOffen = false; Bereich = Bereich.Savegame; }

    /// <summary>
    /// Hook that runs after every change of Funktionen, once the savegame fallback has been
    /// applied.
    /// </summary>
    protected virtual void NachFunktionen() { }

    /// <summary>Der Reiter im Menü, solange der Savegamemanager freigegeben ist.</summary>
    public bool ZeigeSavegamemanagerKnopf => IstFreigegeben("SavegameManager");

    /// <summary>Ob die Funktion zum Schlüssel bekannt und nicht aus ist; Vorabfunktionen nur, wenn Vorabversionen genommen werden.</summary>
    protected bool IstFreigegeben(string schluessel)
    {
        // The first entry with a matching key wins; later duplicates are never looked at.
        var funktion = Funktionen.FirstOrDefault(funktion => funktion.Schluessel == schluessel);
        // An unknown key gives false. A key that is not switched off but not stable, for example,
        // passes only when NimmtVorabversionen is true.
        return funktion is not null && !funktion.IstAus && (funktion.IstStable || NimmtVorabversionen);
    }

    /// <summary>Holt die Funktionen und den Handystand; <see cref="ZeigeSavegamemanagerKnopf"/> folgt sogleich.</summary>
    protected async Task LadeFunktionenAsync()
    {
        // The three steps run in order. An ApiException part way through keeps the earlier
        // results, for example a new Funktionen with an old HandyFreigegeben. The advent check
        // already sees the freshly fetched Funktionen.
        try { Funktionen = await _api.FunktionenAsync(); HandyFreigegeben = (await _api.HandystandAsync()).Freigegeben; if (IstFreigegeben("Adventskalender")) await Advent.LadeAsync(); }
        catch (ApiException) { }
    }
    public bool IstSpedition { get => Bereich == Bereich.Spedition; set { if (value) Bereich = Bereich.Spedition; } }
    public bool IstProfil { get => Bereich == Bereich.Profil; set => Bereich = value ? Bereich.Profil : Bereich.Dashboard; }
    /// <summary>Ob der obere Reiter Fahrt noch da ist. Im abgetrennten Fenster lebt nur das Spiel weiter.</summary>
    public bool ZeigeFahrtReiter => !FahrtAbgetrennt;
    public bool IstDashboard { get => Bereich == Bereich.Dashboard; set { if (value) Bereich = Bereich.Dashboard; } }
    public bool IstFahrt { get => Bereich == Bereich.Fahrt; set { if (value) Bereich = Bereich.Fahrt; } }
    public bool IstAuftraege { get => Bereich == Bereich.Auftraege; set { if (value) Bereich = Bereich.Auftraege; } }
    public bool IstFinanzen { get => Bereich == Bereich.Finanzen; set { if (value) Bereich = Bereich.Finanzen; } }

    public string Firmenwort
    {
        get
        {
            var user = _sessionState.User;
            // The generic word is used for signed-out users and for anyone who can switch between
            // both companies; only a bus company member without a second company gets the bus
            // word.
            return user is null || !user.ImBusunternehmen || user.KannUmschalten
                ? Uebersetzung.Text("Spedition")
                : Uebersetzung.Text("Busunternehmen");
        }
    }

    // Name der Firma, die die Bewerbung angenommen hat
    [ObservableProperty] private string _angenommenBei = "";

    public async Task PruefeBewerbungAsync()
    {
        var nutzer = _sessionState.User;
        // Nur wer schon in einer Firma ist und die zweite noch nicht hat, wartet auf eine Antwort
        if (nutzer is null || nutzer.CompanyId is null || nutzer.KannUmschalten) { AngenommenBei = ""; return; }
        try
        {
            // Only the first accepted application is considered.
            var angenommen = (await _api.MyApplicationsAsync()).FirstOrDefault(bewerbung => bewerbung.State == ApplicationState.Accepted);
            // The notice appears only when the accepted company name differs from the stored one,
            // so repeated polling of the same acceptance shows it once.
            bool neu = angenommen is not null && AngenommenBei != angenommen.CompanyName;
            AngenommenBei = angenommen?.CompanyName ?? "";
            if (neu)
            {
                // The type offered is the one the user does not yet have: no SpeditionId means
                // Spedition, otherwise Busunternehmen.
                var art = nutzer.SpeditionId is null ? Firmenart.Spedition : Firmenart.Busunternehmen;
                await ZeigeHinweisAsync(Uebersetzung.Text("Bewerbung angenommen"),
                    Uebersetzung.Text("{0} hat deine Bewerbung angenommen. Öffne im Profil „Konto und Mitgliedschaft“, klick auf {1} gründen oder beitreten und bestätige den Beitritt.", AngenommenBei, Firmenarten.Name(art)));
            }
        }
        catch (ApiException) { AngenommenBei = ""; }
    }

    /// <summary>Die zweite Firma, wenn beide am Konto hängen; sonst null.</summary>
    private Firmenart? AndereFirma
    {
        get
        {
            var user = _sessionState.User;
            // For example, a user who can switch and is currently in the Busunternehmen gets
            // Spedition; a user who cannot switch gets null.
            return user is null || !user.KannUmschalten ? null : user.Firmenart == Firmenart.Busunternehmen ? Firmenart.Spedition : Firmenart.Busunternehmen;
        }
    }

    // Die Rechte in der anderen Firma und die zuletzt gezeigte Firma
    private (Firmenart Firma, long Rechte)? _andere;
    private int? _firmaGezeigt;

    /// <summary>
    /// Stored rights count only while they belong to the current other company, so rights saved
    /// before a switch yield null.
    /// </summary>
    private long? AndereRechte => _andere is { } andere && andere.Firma == AndereFirma ? andere.Rechte : null;

    private bool AndereDarf(Recht recht) => AndereRechte is { } rechte && Rechtekatalog.Erlaubt(rechte, recht);

    protected async Task HoleAndereRechteAsync()
    {
        // Without a second company, the stored rights are cleared and no request is made.
        if (AndereFirma is not { } firma) { _andere = null; return; }
        try
        {
            var beide = await _api.Fuer(firma).ResumeSessionAsync();
            var endes = firma == Firmenart.Busunternehmen ? beide.BusunternehmenId : beide.SpeditionId;
            // The resumed session is accepted only when its current company is the one of that
            // type. An owner gets every right; anyone else gets the session's permission bits.
            _andere = beide.CompanyId == endes ? (firma, beide.IsOwner ? Rechtekatalog.Alle : beide.Permissions) : null;
        }
        catch (ApiException) { _andere = null; }
        // This runs after both success and failure, so the tabs reflect the new or cleared rights.
        MeldeRechte();
    }

    protected bool FirmaGewechselt(SessionUser user)
    {
        // Examples for the stored and incoming CompanyId: 5 then 7 gives true, 7 then null gives
        // true, and null then 7 gives false, because an empty record never counts as a switch.
        bool gewechselt = _firmaGezeigt is not null && _firmaGezeigt != user.CompanyId;
        _firmaGezeigt = user.CompanyId;
        return gewechselt;
    }

    public string AuftragZaehler => Zaehlerregeln.Text(Zaehler.Auftraege);
    public bool ZeigeAuftragZaehler => Zaehlerregeln.Zeigen(Zaehler.Auftraege);
    public string BewerbungZaehler => Zaehlerregeln.Text(Zaehler.Bewerbungen);
    public bool ZeigeBewerbungZaehler => Zaehlerregeln.Zeigen(Zaehler.Bewerbungen);

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(AuftragZaehler), nameof(ZeigeAuftragZaehler), nameof(BewerbungZaehler), nameof(ZeigeBewerbungZaehler))] private Nachrichtenstand _zaehler = Nachrichtenstand.Leer;

    /// <summary>
    /// Reentrancy guard shared by every HoleZaehlerAsync call; a second call that arrives while one
    /// is running only sets _nochmalZaehlen.
    /// </summary>
    private bool _zaehltGerade;
    private bool _nochmalZaehlen;

    /// <summary>Holt die Zähler der eigenen und, wenn erlaubt, der anderen Firma; wer währenddessen fragt, bekommt danach noch eine Runde.</summary>
    public async Task HoleZaehlerAsync()
    {
        // Eine Abfrage gleichzeitig genügt
        if (_zaehltGerade) { _nochmalZaehlen = true; return; }
        _zaehltGerade = true;
        try
        {
            do
            {
                // This flag is reset before any await, so a request that arrives during the fetch
                // causes one more pass.
                _nochmalZaehlen = false;
                // Inside do-while, continue jumps to the loop condition, so a pending repeat
                // request is still honoured.
                if (!HasCompany) { Zaehler = Nachrichtenstand.Leer; continue; }
                try
                {
                    // Jeder Zähler läuft über die Firma, die ihn zählt, gegen deren Recht
                    var stand = await _api.ZaehlerAsync();
                    // The own counters are filtered by the own rights from the session.
                    var gefiltert = Zaehlerregeln.Gefiltert(stand, _sessionState.Darf(Recht.Busauftraege), _sessionState.Darf(Recht.Bewerbungen));
                    // Counters of the second company are added only while its stored rights are
                    // current.
                    if (AndereFirma is { } firma && AndereRechte is { } rechte)
                    {
                        var andere = await _api.Fuer(firma).ZaehlerAsync();
                        var anderes = Zaehlerregeln.Gefiltert(andere, Rechtekatalog.Erlaubt(rechte, Recht.Busauftraege), Rechtekatalog.Erlaubt(rechte, Recht.Bewerbungen));
                        // For example, own 2 orders and 1 application plus other 3 and 0 gives 5
                        // and 1.
                        gefiltert = new Nachrichtenstand(gefiltert.Auftraege + anderes.Auftraege, gefiltert.Bewerbungen + anderes.Bewerbungen);
                    }
                    Zaehler = gefiltert;
                }
                catch (ApiException) { Zaehler = Nachrichtenstand.Leer; }
            } while (_nochmalZaehlen);
        }
        finally { _zaehltGerade = false; }
    }

    // Die Reiter und Seiten gehen nach diesen Rechten
    public bool DarfAuftraege => _sessionState.Darf(Recht.Busauftraege) || AndereDarf(Recht.Busauftraege);

    /// <summary>
    /// The Dispo tab is shown with a company and any of the three dispo rights, or for a bus
    /// company member, or for a user who can switch.
    /// </summary>
    public bool ZeigeDispo => HasCompany && (_sessionState.Darf(Recht.Dispoplan) || _sessionState.Darf(Recht.Dispo) || _sessionState.Darf(Recht.Sonderdispo) || (_sessionState.User?.ImBusunternehmen ?? false) || (_sessionState.User?.KannUmschalten ?? false));
    public bool DarfFinanzen => HasCompany;
    /// <summary>
    /// Access is granted if either the own rights or the current rights in the other company allow
    /// it.
    /// </summary>
    public bool DarfSpedition => Rechtekatalog.DarfInDieSpedition(_sessionState.Rechte) || AndereRechte is { } rechte && Rechtekatalog.DarfInDieSpedition(rechte);

    /// <summary>Meldet die Rechte neu an die Reiter und verlässt Seiten, die nicht mehr erlaubt sind.</summary>
    protected void MeldeRechte()
    {
        OnPropertyChanged(nameof(DarfAuftraege));
        OnPropertyChanged(nameof(ZeigeDispo));
        OnPropertyChanged(nameof(DarfSpedition));
        OnPropertyChanged(nameof(BrilleAuf));
        OnPropertyChanged(nameof(Brillentext));
        OnPropertyChanged(nameof(DarfFinanzen));
        // Von dem, was nicht mehr freigegeben ist, spricht der Reiter nicht weiter
        Zaehler = Zaehlerregeln.Gefiltert(Zaehler, DarfAuftraege, _sessionState.Darf(Recht.Bewerbungen) || AndereDarf(Recht.Bewerbungen));
        _ = HoleZaehlerAsync();
        // Each page that is no longer permitted falls back to Dashboard, which in turn runs
        // OnBereichChanged.
        if (Bereich == Bereich.Auftraege && !DarfAuftraege) Bereich = Bereich.Dashboard;
        if (Bereich == Bereich.Dispo && !ZeigeDispo) Bereich = Bereich.Dashboard;
        if (Bereich == Bereich.Finanzen && !DarfFinanzen) Bereich = Bereich.Dashboard;
        if (Bereich == Bereich.Spedition && !DarfSpedition) Bereich = Bereich.Dashboard;
    }

    public bool BrilleAuf => _sessionState.BrilleAuf;
    public string Brillentext => Uebersetzung.Text("Ansicht als {0}", _sessionState.Brillenname);

    [ObservableProperty] private string _displayName = "";

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeSpedition))] private string _spedition = "";
    public bool ZeigeSpedition => Spedition.Length > 0;

    [ObservableProperty] private string _rolle = "";
    [ObservableProperty] private string _rollenfarbe = "#FF32C8C8";

    public string Systemrollentext => Systemrollen.Name(_sessionState.User?.Systemrolle ?? Systemrolle.Nutzer);
    public bool ZeigeAdminpanel => _sessionState.User?.DarfInsAdminpanel ?? false;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Eingangszahl), nameof(ZeigeEingangszahl))] private Eingang _eingang = new();
    public string Eingangszahl => Eingangsregeln.Anzeige(Eingang.Summe);
    /// <summary>
    /// The inbox count shows only for users allowed into the admin panel, and only when the sum is
    /// positive.
    /// </summary>
    public bool ZeigeEingangszahl => ZeigeAdminpanel && Eingang.Summe > 0;

    public async Task HoleEingangAsync()
    {
        // Users without admin panel access get an empty inbox without a request.
        if (!ZeigeAdminpanel) { Eingang = new Eingang(); return; }
        try { Eingang = await _api.AdminEingangAsync(); }
        catch (ApiException) { Eingang = new Eingang(); }
    }

    /// <summary>Rechte und Systemrolle frisch holen.</summary>
    protected async Task HoleRechteAsync()
    {
        // When the request fails, the existing session state stays unchanged.
        try { _sessionState.Set(await _api.ResumeSessionAsync()); }
        catch (ApiException) { }
    }

    [ObservableProperty] private bool _isStarting = true;
    [ObservableProperty] private string? _avatarUrl;

    /// <summary>Die Funktionen mit ihrem Freigabestand.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeSavegamemanagerKnopf), nameof(ZeigeAdventknopf), nameof(ZeigeAdventpunkt))] private Funktionszeile[] _funktionen = [];

    /// <summary>Ob die Handyanbindung freigegeben ist.</summary>
    [ObservableProperty] private bool _handyFreigegeben;

    /// <summary>Ob die Fahrt in einem eigenen Fenster läuft.</summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeFahrtReiter))] private bool _fahrtAbgetrennt;

    partial void OnCurrentPageChanging(ObservableObject? value)
    {
        // Reassigning the same page is skipped, so a page that stays is never told it is being
        // left.
        if (CurrentPage == value) return;
        (CurrentPage as ISeitenabschied)?.Verlasse();
    }

    /// <summary>
    /// Without a company the area is only recorded; nothing is rendered.
    /// </summary>
    partial void OnBereichChanged(Bereich value) { if (HasCompany) ZeigeBereich(); }

    // Ohne Savegamemanager zurück zum Dashboard
    partial void OnFunktionenChanged(Funktionszeile[] value)
    {
        // If the savegame tab disappears while its page is open, the page falls back to Dashboard
        // before the subclass hook runs.
        if (Bereich == Bereich.Savegame && !ZeigeSavegamemanagerKnopf) Bereich = Bereich.Dashboard;
        NachFunktionen();
    }

    partial void OnFahrtAbgetrenntChanged(bool value)
    {
        // Abgetrennt verlässt die Hülle den Fahrtreiter
        if (value && Bereich == Bereich.Fahrt) Bereich = Bereich.Dashboard;
        // Zurücknehmen springt in den Fahrtreiter
        if (!value) Bereich = Bereich.Fahrt;
    }
}
