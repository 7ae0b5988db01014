/*
 * Runs the phone app's whole screen logic as one view model. It signs the device in by a stored
 * session, a pairing code, Steam or Apple, and switches the top-level screen state. Each tab's
 * data loads on its first visit. Static hooks set by the platform layer (push token, installer,
 * store purchases, sign-in callbacks, incoming links) reach the live instance through _aktiv.
 * Their work is posted back to the synchronization context captured at construction via
 * AufOberflaeche. For users in both a forwarding and a bus company, it builds one part per company
 * and routes the page properties to the selected part or to a shared workshop. It also checks a
 * JSON manifest for a newer Android build, downloads and SHA-256-verifies it, and handles the
 * yearly overlay purchase and Apple in-app purchases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Auftraege;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Statistik;
using MibeNix.Dispo;
using MibeNix.Finanzen;
using MibeNix.Fahrt;
using MibeNix.Niederlassungen;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.Statistik;
using MibeNix.ViewModels;
using ContractsAuth = MibeNix.Contracts.Auth;
using WartungSpedition = MibeNix.Spedition.WartungViewModel;
using WerkstattvergabeNiederlassung = MibeNix.Niederlassungen.WerkstattvergabeViewModel;

namespace MibeNix.Oberflaeche.Handy;

public sealed partial class HandyViewModel : ObservableObject
{
    /// <summary>
    /// Tabs whose view models belong to one company part. Switching Firmenreiter removes exactly
    /// these from _geladen, so they load again for the newly selected part.
    /// </summary>
    private static readonly Handyreiter[] Firmenreiterseiten =
        [Handyreiter.Bewerbungen, Handyreiter.Mitglieder, Handyreiter.Firma];
    /// <summary>
    /// Name of the named HttpClient used for both the manifest request and the package download,
    /// passed to IHttpClientFactory.CreateClient.
    /// </summary>
    public const string Updateklient = "handyupdate";
    /// <summary>
    /// Manifest whose versionCode, url and optional sha256 fields are read into Androidstand by
    /// PruefeUpdateAsync.
    /// </summary>
    private const string Updateadresse = "https://app.mibenix.example/downloads/android/android.json";

    /// <summary>
    /// Installed build number set by the platform layer. While it is 0 or below, PruefeUpdateAsync
    /// returns at once and no update is ever offered.
    /// </summary>
    public static long Versionscode { get; set; }

    /// <summary>
    /// Apple identity kept after the server answered apple_unbekannt. The next successful sign-in
    /// by code or Steam links it through VerknuepfeAppleAsync; it is cleared when used or on
    /// cleanup.
    /// </summary>
    private Appleidentitaet? _wartendeApple;

    /// <summary>
    /// Sign-in sub-step. It only matters when Apple sign-in is available; without it ZeigeCodemaske
    /// shows the code form regardless of this value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeWillkommen), nameof(ZeigeAppleFehler), nameof(ZeigeCodemaske))]
    private Anmeldeschritt _schritt = Anmeldeschritt.Willkommen;

    /// <summary>
    /// Together with AppleStandBekannt this decides the link and unlink buttons. Neither button
    /// shows until the server state is known.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAppleVerknuepfen), nameof(ZeigeAppleVerknuepft))]
    private bool _appleVerknuepft;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAppleVerknuepfen), nameof(ZeigeAppleVerknuepft))]
    private bool _appleStandBekannt;

    /// <summary>
    /// Success notice after linking an Apple account, closed by AppleErfolgSchliessen.
    /// </summary>
    [ObservableProperty] private bool _zeigeAppleErfolg;

    /// <summary>
    /// Read from push.txt once at construction; OnPushAnChanged writes it back on every change.
    /// </summary>
    [ObservableProperty] private bool _pushAn = LiesPushAn();

    /// <summary>
    /// Token source of the Steam sign-in that is waiting, so the static BrichAnmeldungAb can cancel
    /// it. It is set to null again once CaptureAsync returns.
    /// </summary>
    private CancellationTokenSource? _steamAbbruch;
    /// <summary>
    /// Most recently constructed instance. Every static entry point below acts on it and does
    /// nothing while it is null.
    /// </summary>
    private static HandyViewModel? _aktiv;
    /// <summary>
    /// Link that arrived before start-up finished. StarteAsync takes it with Interlocked.Exchange,
    /// so it is handled at most once.
    /// </summary>
    private static string? _wartenderLink;
    /// <summary>
    /// Set only after the first MeldeAnAsync in StarteAsync. Until then incoming links are parked
    /// and Apple purchase notices are dropped.
    /// </summary>
    private bool _gestartet;

    /// <summary>
    /// Return address handed to SteamLoginFlow.CaptureAsync together with the opener delegate.
    /// </summary>
    public static string? Anmelderueckkehr { get; set; }

    /// <summary>
    /// Cancels only the active instance's Steam wait. With no instance or no running sign-in, the
    /// null-conditional calls make it a no-op.
    /// </summary>
    public static void BrichAnmeldungAb() => _aktiv?._steamAbbruch?.Cancel();

    /// <summary>
    /// Writable folder for the downloaded package. When null, LadeUpdateAsync just opens the
    /// download address through Oeffne.
    /// </summary>
    public static string? Updateordner { get; set; }

    /// <summary>
    /// Platform installer hook. A false result is reported to the user as missing permission to
    /// install apps.
    /// </summary>
    public static Func<string, bool>? Installiere { get; set; }

    /// <summary>
    /// Supplies the device push token. When null the push switch is hidden (ZeigePush) and
    /// MeldeGeraetAsync returns at once.
    /// </summary>
    public static Func<Task<string?>>? PushKennung { get; set; }

    /// <summary>
    /// Called when the platform gets a new push token; re-reports the device for the active
    /// instance without awaiting.
    /// </summary>
    public static void NeuePushKennung() => _aktiv?.MeldeGeraetAsync();

    /// <summary>
    /// Stored next to the session files, so it shares the folder that Sitzungsablage.Ordner
    /// returns.
    /// </summary>
    private static string Pushdatei => Path.Combine(Sitzungsablage.Ordner(), "push.txt");

    /// <summary>
    /// Push counts as on unless the file exists and holds exactly "aus" after trimming; a file that
    /// can't be read also counts as on. For example, content "aus\n" gives off, while "an" or no
    /// file gives on.
    /// </summary>
    private static bool LiesPushAn()
    {
        try { return !File.Exists(Pushdatei) || File.ReadAllText(Pushdatei).Trim() != "aus"; }
        catch (Exception x) when (x is IOException or UnauthorizedAccessException) { return true; }
    }

    public bool ZeigePush => PushKennung != null;

    /// <summary>
    /// Sends token, platform name and the push switch to the server, but only while signed in.
    /// Listed network and API errors are swallowed, so a failed report changes nothing on screen.
    /// </summary>
    private async Task MeldeGeraetAsync()
    {
        if (PushKennung == null || Zustand != Handyzustand.Angemeldet) return;
        try
        {
            var kennung = await PushKennung();
            // A null or empty token means none is available yet; nothing is sent.
            if (string.IsNullOrEmpty(kennung)) return;
            await _api.HandyGeraetMeldenAsync(new Handygeraetwunsch(kennung, Pushplattform, PushAn));
        }
        catch (Exception x) when (x is ApiException or HttpRequestException or TaskCanceledException or InvalidOperationException) { }
    }

    /// <summary>
    /// Persists the switch before re-reporting, so the server gets the new setting too. A failed
    /// write is ignored; the change then lasts only until the next start, when LiesPushAn reads the
    /// old file.
    /// </summary>
    partial void OnPushAnChanged(bool value)
    {
        try
        {
            Directory.CreateDirectory(Sitzungsablage.Ordner());
            File.WriteAllText(Pushdatei, value ? "an" : "aus");
        }
        catch (Exception x) when (x is IOException or UnauthorizedAccessException) { }
        // Not awaited; the property change finishes while the report runs.
        MeldeGeraetAsync();
    }

    /// <summary>
    /// Device name sent with pairing, Steam and Apple sign-in. The platform layer can replace the
    /// default through the public setter.
    /// </summary>
    public static string Geraetename { get; set; } = "Android-Handy";

    /// <summary>
    /// Salary of a single-company user, or the forwarding part's salary when the user belongs to
    /// both companies.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GehaltGezeigt))]
    private Gehaltstand? _gehalt;

    /// <summary>
    /// Bus salary, filled only when Dashboardquelle reports membership in both companies; it is
    /// null otherwise.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GehaltGezeigt))]
    private Gehaltstand? _gehaltBus;

    /// <summary>
    /// Vehicle money, hidden while the bus tab is selected (see FahrzeuggeldGezeigt).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FahrzeuggeldGezeigt))]
    private Fahrzeuggeldstand? _fahrzeuggeld;

    /// <summary>
    /// Platform name sent with the push token; the platform layer can set it.
    /// </summary>
    public static string Pushplattform { get; set; } = "android";

    /// <summary>
    /// Day span passed to Abrechnung.ZeigeOffeneAsync when the Abrechnen tab loads.
    /// </summary>
    public const int Abrechnungstage = 90;

    private readonly IHttpClientFactory _fabrik;
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    private readonly Fahrtdienst _fahrtdienst;
    private readonly Sitzungsablage _ablage;
    private readonly SteamLoginFlow _steam;
    private readonly Dashboardquelle _dashboardquelle;
    private readonly IServiceProvider _anbieter;
    /// <summary>
    /// Single-company workshop built in the constructor from the branch services; used when neither
    /// a shared nor a part workshop exists.
    /// </summary>
    private readonly WartungSpedition _werkstatt;
    private readonly WerkstattvergabeNiederlassung _werkstattvergabe;
    /// <summary>
    /// Workshop over both company parts through a Firmenverbund. It exists only when both parts
    /// were built, and it takes precedence in Werkstatt and Werkstattvergabe.
    /// </summary>
    private WartungSpedition? _gemeinsameWerkstatt;
    private WerkstattvergabeNiederlassung? _gemeinsameVergabe;
    private readonly PersonalViewModel _mitglieder;
    private readonly BewerbungenViewModel _bewerbungen;
    private readonly JobagenturViewModel _jobagentur;
    /// <summary>
    /// The two company parts. Both are non-null only for users who can switch, and only if both
    /// builds returned a part.
    /// </summary>
    private Firmenteil? _speditionsteil;
    private Firmenteil? _busteil;
    /// <summary>
    /// Whether Dispo and Statistik were last created for a two-company user. They are only replaced
    /// when this flips.
    /// </summary>
    private bool _seitenFuerZweiFirmen;
    private readonly ILivekarte _livekarte;
    /// <summary>
    /// Created on demand when the map tab opens with the live map unlocked; left through Verlasse
    /// and cleared on cleanup.
    /// </summary>
    [ObservableProperty] private LivekartenfensterViewModel? _livekartenmodell;

    /// <summary>
    /// Drivers shown for the current company tab, rebuilt from _alleUnterwegs by ZeigeUnterwegs.
    /// </summary>
    public ObservableCollection<Fahrerzeile> Unterwegs { get; } = [];

    /// <summary>
    /// Overlay subscription status. It is fetched when the map tab opens while the live map is
    /// locked, and reset to null on cleanup.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannJahresaboKaufen), nameof(BrauchtRechnungsdaten))]
    private Overlaystand? _overlaystand;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(KannJahresaboKaufen))]
    private bool _kaufBestaetigt;

    /// <summary>
    /// Top-level screen state. The Zeige flags for sign-in, main view, locked, offline and
    /// coming-soon all derive from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeAnmeldung), nameof(ZeigeHaupt), nameof(ZeigeGesperrt),
        nameof(ZeigeKeineVerbindung), nameof(ZeigeKommtBald), nameof(ZeigeWillkommen),
        nameof(ZeigeAppleFehler), nameof(ZeigeCodemaske))]
    private Handyzustand _zustand;

    /// <summary>
    /// Current page. Each Ist and Tab flag below is a two-way binding over this single value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstUnterwegs), nameof(IstBewerbungen), nameof(IstDispo), nameof(IstMitglieder),
        nameof(IstFinanzen), nameof(IstKarte), nameof(IstWerkstatt), nameof(IstAbrechnen), nameof(Seitentitel),
        nameof(IstPostfach), nameof(IstStatistik), nameof(IstZiele), nameof(IstJobagentur), nameof(IstSupport),
        nameof(IstFirma), nameof(IstSprache), nameof(TabDashboard), nameof(TabAuftraege), nameof(TabMehr))]
    private Handyreiter _reiter = Handyreiter.Unterwegs;

    /// <summary>
    /// Any navigation closes both menus and starts the page load without awaiting. LadeReiterAsync
    /// itself skips pages that are already loaded.
    /// </summary>
    partial void OnReiterChanged(Handyreiter value)
    {
        MenueOffen = false;
        SchnellOffen = false;
        LadeReiterAsync(value);
    }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(TabMehr))] private bool _menueOffen;
    [ObservableProperty] private bool _schnellOffen;

    /// <summary>
    /// Two-company users get the selected part's view model; everyone else gets the one built in
    /// the constructor.
    /// </summary>
    public BewerbungenViewModel Bewerbungen => Teil?.Firma.Bewerbungen ?? _bewerbungen;
    public Meldungsdienst Meldungen { get; }
    public DispoViewModel Dispo { get; private set; }
    /// <summary>
    /// Same routing as Bewerbungen, through the selected part's Personal.
    /// </summary>
    public PersonalViewModel Mitglieder => Teil?.Firma.Personal ?? _mitglieder;
    public FinanzenViewModel Finanzen { get; }

    public Fuehrerscheinbereich Fuehrerschein { get; }

    public Fahrersteuerbereich Steuer { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(WerkstattAuftraege))]
    private bool _werkstattAbgabe;

    /// <summary>
    /// Opening the assignment view loads it for the current workshop's game; closing it loads
    /// nothing.
    /// </summary>
    partial void OnWerkstattAbgabeChanged(bool value)
    {
        if (value) Werkstattvergabe.LadeAsync(Werkstatt.Spiel);
    }

    /// <summary>
    /// Precedence: shared workshop first, then the selected part's workshop, then the
    /// single-company fallback.
    /// </summary>
    public WartungSpedition Werkstatt => _gemeinsameWerkstatt ?? Teil?.Firma.Wartung ?? _werkstatt;

    public bool LivekarteFrei => _livekarte.Frei;
    public bool LivekarteGesperrt => !_livekarte.Frei;

    /// <summary>
    /// Runs on the UI context when the live map unlock changes. It re-announces both flags and
    /// creates the map model only if the map tab is currently shown and has no model yet.
    /// </summary>
    private void AufLivekarte()
    {
        OnPropertyChanged(nameof(LivekarteFrei));
        OnPropertyChanged(nameof(LivekarteGesperrt));
        if (_livekarte.Frei && Reiter == Handyreiter.Karte && Livekartenmodell == null)
            Livekartenmodell = new LivekartenfensterViewModel(_fahrtdienst, new Anhaengerkarte(_api));
    }

    /// <summary>
    /// Unlocked: create the map model once and keep it. Locked: fetch the overlay status so the
    /// page can offer the yearly purchase.
    /// </summary>
    private async Task LadeKarteAsync()
    {
        if (_livekarte.Frei)
        {
            if (Livekartenmodell == null)
                Livekartenmodell = new LivekartenfensterViewModel(_fahrtdienst, new Anhaengerkarte(_api));
        }
        else Overlaystand = await _api.OverlaystandAsync();
    }

    public AuftraegeViewModel Abrechnung { get; }
    public PostfachViewModel Postfach { get; }
    public ZielViewModel Ziele { get; }
    public StatistikViewModel Statistik { get; private set; }
    /// <summary>
    /// For two-company users the job agency always comes from the forwarding part, even on the bus
    /// tab. It falls back to the constructor's instance if that part gives null.
    /// </summary>
    public JobagenturViewModel Jobagentur => HatFirmenreiter ? _speditionsteil?.Firma.Jobagentur ?? _jobagentur : _jobagentur;
    public HandySupportViewModel Support { get; }
    public SpeditionViewModel Firma { get; }
    /// <summary>
    /// The selected part's company page, or the injected one outside two-company mode.
    /// </summary>
    public SpeditionViewModel Firmaseite => Teil?.Firma ?? Firma;
    /// <summary>
    /// Yields only the parts that exist, so between zero and two items.
    /// </summary>
    private IEnumerable<Firmenteil> Teile => new[] { _speditionsteil, _busteil }.OfType<Firmenteil>();
    /// <summary>
    /// Two-company mode needs both parts. If one build returned null, the user stays in
    /// single-company routing.
    /// </summary>
    public bool HatFirmenreiter => _speditionsteil != null && _busteil != null;

    /// <summary>
    /// Selected part, or null outside two-company mode; a null here makes every routed property
    /// fall back. For example, with both parts present and Firmenreiter set to Bus, this returns
    /// _busteil.
    /// </summary>
    private Firmenteil? Teil => HatFirmenreiter ? Firmenreiter == Firmenart.Bus ? _busteil : _speditionsteil : null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IstSpeditionsreiter), nameof(IstBusreiter))]
    private Firmenart _firmenreiter = Firmenart.Spedition;

    /// <summary>
    /// Company switch: leaves the assignment view, re-announces all routed properties, forgets the
    /// per-company tabs, and reloads the current tab against the newly selected part.
    /// </summary>
    partial void OnFirmenreiterChanged(Firmenart value)
    {
        WerkstattAbgabe = false;
        MeldeFirmenteil();
        foreach (var seite in Firmenreiterseiten) _geladen.Remove(seite);
        LadeReiterAsync(Reiter);
    }

    /// <summary>
    /// Radio-button pair over Firmenreiter; a false assignment is ignored and the other button does
    /// the switching.
    /// </summary>
    public bool IstSpeditionsreiter { get => Firmenreiter == Firmenart.Spedition; set { if (value) Firmenreiter = Firmenart.Spedition; } }
    public bool IstBusreiter { get => Firmenreiter == Firmenart.Bus; set { if (value) Firmenreiter = Firmenart.Bus; } }

    /// <summary>
    /// Raises change notices for every property that depends on the selected part, refilters the
    /// driver list, and lets the now-current assignment model recheck its rights.
    /// </summary>
    private void MeldeFirmenteil()
    {
        OnPropertyChanged(nameof(HatFirmenreiter));
        OnPropertyChanged(nameof(GehaltGezeigt));
        OnPropertyChanged(nameof(FahrzeuggeldGezeigt));
        ZeigeUnterwegs();
        OnPropertyChanged(nameof(Bewerbungen));
        OnPropertyChanged(nameof(Mitglieder));
        OnPropertyChanged(nameof(Werkstatt));
        OnPropertyChanged(nameof(Werkstattvergabe));
        OnPropertyChanged(nameof(Jobagentur));
        OnPropertyChanged(nameof(Firmaseite));
        OnPropertyChanged(nameof(DarfWerkstatt));
        OnPropertyChanged(nameof(DarfAbrechnen));
        Werkstattvergabe.PruefeRechte();
    }

    /// <summary>
    /// Old parts are always torn down first. Dispo and Statistik are swapped for new instances only
    /// when the two-company status flips, and the old ones are left through Verlasse before
    /// replacement. Clearing _geladen at the end forces every tab to load again through the new
    /// routing.
    /// </summary>
    private async Task BaueFirmenteileAsync()
    {
        LoeseFirmenteile();
        // Only a user whose KannUmschalten is true gets separate company parts.
        var zweiFirmen = _sitzung.User?.KannUmschalten == true;
        if (zweiFirmen != _seitenFuerZweiFirmen)
        {
            _seitenFuerZweiFirmen = zweiFirmen;
            Dispo.Verlasse();
            Dispo = _anbieter.GetRequiredService<DispoViewModel>();
            Statistik.Verlasse();
            Statistik = ActivatorUtilities.GetServiceOrCreateInstance<StatistikViewModel>(_anbieter);
            OnPropertyChanged(nameof(Dispo));
            OnPropertyChanged(nameof(Statistik));
        }
        if (zweiFirmen)
        {
            // Both parts are built concurrently. Task.WhenAll keeps argument order, so teile[0] is
            // the forwarding part and teile[1] the bus part.
            var teile = await Task.WhenAll([BaueTeilAsync(Firmenart.Spedition), BaueTeilAsync(Firmenart.Bus)]);
            _speditionsteil = teile[0];
            _busteil = teile[1];
            // Each subscription here is removed again in LoeseFirmenteile, so rebuilding does not
            // stack handlers.
            foreach (var teil in Teile) teil.Werkstattvergabe.Erteilt += AufWerkstattErteilt;
            if (_speditionsteil is { } sp && _busteil is { } bus)
            {
                var verbund = new Firmenverbund([sp.Zugang, bus.Zugang]);
                var meldung = _anbieter.GetRequiredService<INiederlassungsmeldung>();
                // The shared workshop and its warehouse both read and write through the
                // Firmenverbund over both parts' accesses.
                _gemeinsameWerkstatt = new WartungSpedition(verbund, meldung,
                    new LagerViewModel(verbund, meldung, _anbieter.GetRequiredService<ITakt>()),
                    _anbieter.GetRequiredService<ITakt>());
                _gemeinsameVergabe = new WerkstattvergabeNiederlassung(verbund, meldung);
                _gemeinsameVergabe.Erteilt += AufWerkstattErteilt;
            }
        }
        _geladen.Clear();
        MeldeFirmenteil();
    }

    /// <summary>
    /// Builds one part from the shared location list and services. The clock is passed as a
    /// factory, so the part resolves ITakt itself whenever it calls it.
    /// </summary>
    private Task<Firmenteil?> BaueTeilAsync(Firmenart art) =>
        Firmenteil.BaueAsync(_api, art, Firma.Standorte, Meldungen,
            _anbieter.GetRequiredService<INiederlassungsmeldung>(),
            _anbieter.GetRequiredService<IZwischenablage>(),
            () => _anbieter.GetRequiredService<ITakt>(), _fahrtdienst);

    /// <summary>
    /// Reverse of the build: unsubscribes, lets every part and the shared workshop leave, then
    /// nulls all references so the routed properties fall back to the single-company models.
    /// </summary>
    private void LoeseFirmenteile()
    {
        foreach (var teil in Teile)
        {
            teil.Werkstattvergabe.Erteilt -= AufWerkstattErteilt;
            teil.Verlasse();
        }
        if (_gemeinsameVergabe != null) _gemeinsameVergabe.Erteilt -= AufWerkstattErteilt;
        _gemeinsameWerkstatt?.Verlasse();
        _gemeinsameWerkstatt = null;
        _gemeinsameVergabe = null;
        _speditionsteil = null;
        _busteil = null;
    }

    /// <summary>
    /// Whenever any assignment model reports an assignment, reloads the workshop that is routed at
    /// that moment, on the UI context.
    /// </summary>
    private void AufWerkstattErteilt() => AufOberflaeche(() =>
    {
        // Die Vergabeliste lädt ErteileAsync selbst neu; ein zweites Laden zugleich legte jedes Fahrzeug doppelt hin.
        Werkstatt.InitializeAsync();
    });

    /// <summary>
    /// Two-company users load applications for both parts one after the other, so an incoming
    /// application is picked up whichever tab is selected.
    /// </summary>
    private async Task LadeBewerbungenAsync()
    {
        if (!HatFirmenreiter) { await Bewerbungen.InitializeAsync(); return; }
        foreach (var teil in Teile) await teil.Firma.Bewerbungen.InitializeAsync();
    }

    /// <summary>
    /// Single-company mode needs the billing-window right plus either the income or the expense
    /// right. In two-company mode one permitting part is enough.
    /// </summary>
    public bool DarfAbrechnen => HatFirmenreiter ? Teile.Any(teil => teil.DarfAbrechnen) : _sitzung.Darf(Recht.AbrechnungsfensterAbrufen) && (_sitzung.Darf(Recht.EinnahmenfensterAbrufen) || _sitzung.Darf(Recht.AuslagenfensterAbrufen));
    /// <summary>
    /// Same precedence as Werkstatt: shared, then selected part, then fallback.
    /// </summary>
    public WerkstattvergabeNiederlassung Werkstattvergabe => _gemeinsameVergabe ?? Teil?.Werkstattvergabe ?? _werkstattvergabe;

    /// <summary>
    /// Inverse radio button of WerkstattAbgabe; only true assignments act.
    /// </summary>
    public bool WerkstattAuftraege { get => !WerkstattAbgabe; set { if (value) WerkstattAbgabe = false; } }
    /// <summary>
    /// Single-company mode needs any of view, write, warehouse or bank-lock rights, and in every
    /// case the automatic-order right.
    /// </summary>
    public bool DarfWerkstatt => HatFirmenreiter ? Teile.Any(teil => teil.Firma.DarfWartung) : (_sitzung.Darf(Recht.WerkstattEinsehen) || _sitzung.Darf(Recht.WerkstattSchreiben) || _sitzung.Darf(Recht.LagerSchreiben) || _sitzung.Darf(Recht.Banksperre)) && _sitzung.Darf(Recht.WerkstattzubuchungenAutomatischerAuftrag);

    public static string Widerrufstitel => Uebersetzung.Text("Dein Widerrufsrecht");

    public static string Widerrufstext => Uebersetzung.Text(
        "Bei Fernabsatzverträgen steht dir grundsätzlich ein 14-tägiges Widerrufsrecht zu (§ 355 BGB). " +
        "Bei digitalen Dienstleistungen erlischt dieses Recht vorzeitig, wenn die Ausführung auf deinen " +
        "ausdrücklichen Wunsch sofort beginnt und du bestätigst, dass du dadurch dein Widerrufsrecht verlierst (§ 356 Abs. 4 BGB, § 312d BGB).");

    /// <summary>
    /// Fills name, price and months from the package info. Cents are divided by 100 and shown with
    /// two decimals; for example, 2999 cents appear as 29.99.
    /// </summary>
    public string Jahresabotext
    {
        get
        {
            var (name, monate, cent) = Overlaypakete.Info(OverlayPaket.Jahresabo);
            return Uebersetzung.Text("Paket {0} für {1:F2} €. Du bekommst {2} Monate Zugriff auf das Ingame-Overlay und die Live-Map, am PC und am Handy. Bei diesem Kauf handelt es sich um eine digitale Dienstleistung. Mit deiner Bestätigung beginnt die Ausführung sofort mit Vertragsschluss, dein 14-tägiges Widerrufsrecht erlischt dadurch bereits mit Beginn der Nutzung (§ 356 Abs. 4 BGB i. V. m. § 312d BGB).",
                name, (decimal)cent / 100m, monate);
        }
    }

    public string Jahresaboknopf => Overlaypakete.Knopftext(OverlayPaket.Jahresabo);

    /// <summary>
    /// True only for a known status that is neither exempt nor has billing data. A null status
    /// gives false.
    /// </summary>
    public bool BrauchtRechnungsdaten => Overlaystand is { IstBefreit: false, RechnungsdatenVorhanden: false };
    /// <summary>
    /// Buying needs the confirmation ticked, billing data present and no other request running.
    /// </summary>
    public bool KannJahresaboKaufen => KaufBestaetigt && Overlaystand?.RechnungsdatenVorhanden == true && !Laeuft;

    /// <summary>
    /// Starts checkout. With a checkout URL the Oeffne hook opens it; otherwise the server's
    /// message, or a default note, is shown. The confirmation is reset after a successful start, so
    /// another purchase needs a fresh tick.
    /// </summary>
    [RelayCommand]
    private async Task KaufeJahresaboAsync()
    {
        if (!KannJahresaboKaufen) return;
        Fehler = "";
        Laeuft = true;
        try
        {
            var ergebnis = await _api.OverlayKaufStartenAsync(new Overlaykaufwunsch(OverlayPaket.Jahresabo, "1.0", true));
            if (!string.IsNullOrEmpty(ergebnis.CheckoutUrl)) Oeffne?.Invoke(ergebnis.CheckoutUrl);
            else Meldungen.Info(ergebnis.Message ?? Uebersetzung.Text("Kauf vorgemerkt."));
            KaufBestaetigt = false;
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Bitte gleich noch einmal versuchen."); }
        finally { Laeuft = false; OnPropertyChanged(nameof(KannJahresaboKaufen)); }
    }

    public bool ZeigeKommtBald => Zustand == Handyzustand.KommtBald;
    public bool ZeigeAnmeldung => Zustand == Handyzustand.Anmeldung;
    public bool ZeigeHaupt => Zustand == Handyzustand.Angemeldet;
    public bool ZeigeGesperrt => Zustand == Handyzustand.NichtFrei;
    public bool ZeigeKeineVerbindung => Zustand == Handyzustand.KeineVerbindung;

    /// <summary>
    /// Menu and quick panel exclude each other; opening one closes the other.
    /// </summary>
    [RelayCommand]
    private void Menue()
    {
        SchnellOffen = false;
        MenueOffen = !MenueOffen;
    }

    [RelayCommand]
    private void Schnell()
    {
        MenueOffen = false;
        SchnellOffen = !SchnellOffen;
    }

    /// <summary>
    /// Bottom-bar binding; a false assignment is ignored.
    /// </summary>
    public bool TabDashboard
    {
        get => Reiter == Handyreiter.Unterwegs;
        set { if (value) Reiter = Handyreiter.Unterwegs; }
    }

    public bool TabAuftraege
    {
        get => Reiter == Handyreiter.Abrechnen;
        set { if (value) Reiter = Handyreiter.Abrechnen; }
    }

    public bool TabMehr
    {
        // The "more" tab counts as active while the menu is open and for every page outside the bottom bar.
        get => MenueOffen || Reiter is not (Handyreiter.Unterwegs or Handyreiter.Dispo or Handyreiter.Finanzen or Handyreiter.Abrechnen);
        // A false assignment re-announces TabMehr later instead of changing state, so the bar
        // shows the computed value again.
        set
        {
            if (value) OeffneMenue();
            else MeldeTabMehrSpaeter();
        }
    }

    [RelayCommand]
    private void OeffneMenue()
    {
        SchnellOffen = false;
        MenueOffen = true;
        MeldeTabMehrSpaeter();
    }

    /// <summary>
    /// Posted to the Avalonia UI thread so the notice arrives after the current binding update has
    /// finished, and the control then re-reads the computed value.
    /// </summary>
    private void MeldeTabMehrSpaeter() => Dispatcher.UIThread.Post(
        () => OnPropertyChanged(nameof(TabMehr)));

    /// <summary>
    /// ImBusunternehmen is false for switching users, so they get the forwarding wording.
    /// </summary>
    public string Firmenwort => ImBusunternehmen ? Uebersetzung.Text("Busunternehmen") : Uebersetzung.Text("Spedition");
    public string Dispowort => ImBusunternehmen ? Uebersetzung.Text("Linien") : Uebersetzung.Text("Dispo");

    /// <summary>
    /// Jumps to the workshop, selects the order view and then its warehouse sub-view; setting
    /// Reiter first starts the workshop load.
    /// </summary>
    [RelayCommand]
    private void OeffneLager()
    {
        Reiter = Handyreiter.Werkstatt;
        WerkstattAuftraege = true;
        Werkstatt.IstLager = true;
        MenueOffen = false;
    }

    /// <summary>
    /// The bus salary shows only in two-company mode with the bus tab selected; in every other case
    /// the plain salary shows.
    /// </summary>
    public Gehaltstand? GehaltGezeigt => !HatFirmenreiter || !IstBusreiter ? Gehalt : GehaltBus;
    public Fahrzeuggeldstand? FahrzeuggeldGezeigt => !HatFirmenreiter || !IstBusreiter ? Fahrzeuggeld : null;

    /// <summary>
    /// Loads one value after another; errors are not caught here but reach LadeReiterAsync, which
    /// un-marks the tab. Both salaries are fetched only when the source reports both companies.
    /// </summary>
    private async Task LadeDashboardAsync()
    {
        if (_dashboardquelle.InBeidenFirmen)
        {
            Gehalt = await _dashboardquelle.GehaltAsync(Firmenart.Spedition);
            GehaltBus = await _dashboardquelle.GehaltAsync(Firmenart.Bus);
        }
        else
        {
            Gehalt = await _dashboardquelle.GehaltAsync();
            GehaltBus = null;
        }
        Fahrzeuggeld = await _dashboardquelle.FahrzeuggeldAsync();
        await Fuehrerschein.LadeAsync();
        await Steuer.LadeAsync();
    }

    /// <summary>
    /// Tab names come as strings from the view. An unknown name leaves the page unchanged, but both
    /// menus still close.
    /// </summary>
    [RelayCommand]
    private void GeheZu(string ziel)
    {
        if (Enum.TryParse<Handyreiter>(ziel, out var reiter)) Reiter = reiter;
        MenueOffen = false;
        SchnellOffen = false;
    }

    /// <summary>
    /// Tabs without a title, such as unknown values, get an empty title.
    /// </summary>
    public string Seitentitel => Reiter switch
    {
        Handyreiter.Unterwegs => Uebersetzung.Text("Dashboard"),
        Handyreiter.Bewerbungen => Uebersetzung.Text("Bewerbungen"),
        Handyreiter.Dispo => ImBusunternehmen ? Uebersetzung.Text("Linien") : Uebersetzung.Text("Dispo"),
        Handyreiter.Mitglieder => Uebersetzung.Text("Mitglieder"),
        Handyreiter.Finanzen => Uebersetzung.Text("Finanzen"),
        Handyreiter.Werkstatt => Uebersetzung.Text("Werkstatt"),
        Handyreiter.Karte => Uebersetzung.Text("Karte"),
        Handyreiter.Abrechnen => Uebersetzung.Text("Aufträge"),
        Handyreiter.Postfach => Uebersetzung.Text("Postfach"),
        Handyreiter.Statistik => Uebersetzung.Text("Statistik"),
        Handyreiter.Ziele => Uebersetzung.Text("Ziele"),
        Handyreiter.Jobagentur => Uebersetzung.Text("Jobagentur"),
        Handyreiter.Support => Uebersetzung.Text("Support"),
        Handyreiter.Firma => Uebersetzung.Text("Firma"),
        Handyreiter.Sprache => Uebersetzung.Text("Sprache"),
        _ => "",
    };

    /// <summary>
    /// Busy flag. Commands set it around their server calls, and the Apple commands refuse to start
    /// while it is set.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(KannJahresaboKaufen))] private bool _laeuft;
    [ObservableProperty] private string _codeEingabe = "";
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeFehler))] private string _fehler = "";

    [ObservableProperty] private string _anmeldehinweis = "";

    /// <summary>
    /// Starts as true so the trial offer stays hidden until LadeProbestandAsync learns otherwise.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(NichtFreiTitel), nameof(NichtFreiText), nameof(ZeigeProbeKauf))] private bool _probeGenutzt = true;
    /// <summary>
    /// Default price formatted in the current culture. LadeApplepreisAsync replaces it with the
    /// store's price string.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(NichtFreiText), nameof(Freischaltknopf))] private string _freischaltpreis = $"{4.49m:N2} €";

    /// <summary>
    /// Latest unfiltered driver list from Fahrtdienst.
    /// </summary>
    private IReadOnlyList<Fahrerzeile> _alleUnterwegs = [];

    /// <summary>
    /// Builds the single-company workshop and assignment model from the branch services and
    /// resolves most page models from the provider. It wires the Fahrtdienst and live map events
    /// through AufOberflaeche. It must run on the UI thread, because the field initializer captures
    /// SynchronizationContext.Current, and it registers itself as the active instance last.
    /// </summary>
    public HandyViewModel(ApiClient api, SessionState sitzung, Fahrtdienst fahrtdienst, Sitzungsablage ablage,
        IHttpClientFactory fabrik, SteamLoginFlow steam, Meldungsdienst meldungen, DispoViewModel dispo, FinanzenViewModel finanzen, ILivekarte livekarte,
        INiederlassungsdienst fuhrpark, INiederlassungsrechte fuhrparkrechte, INiederlassungsmeldung fuhrparkmeldung, IServiceProvider anbieter)
    {
        _werkstatt = new WartungSpedition(fuhrpark, fuhrparkrechte, fuhrparkmeldung, new LagerViewModel(api, fuhrpark, fuhrparkrechte, fuhrparkmeldung, anbieter.GetRequiredService<ITakt>()), api, anbieter.GetRequiredService<ITakt>());
        _werkstattvergabe = new WerkstattvergabeNiederlassung(fuhrpark, fuhrparkrechte, fuhrparkmeldung);
        _werkstattvergabe.Erteilt += AufWerkstattErteilt;
        _anbieter = anbieter;
        _livekarte = livekarte;
        _livekarte.FreiGeaendert += () => AufOberflaeche(AufLivekarte);
        _steam = steam;
        Meldungen = meldungen;
        Dispo = dispo;
        Finanzen = finanzen;
        _dashboardquelle = new Dashboardquelle(api, sitzung);
        Fuehrerschein = new Fuehrerscheinbereich(_dashboardquelle);
        Steuer = new Fahrersteuerbereich(api);
        _mitglieder = new PersonalViewModel(api, sitzung, meldungen);
        _fabrik = fabrik;
        _api = api;
        _sitzung = sitzung;
        _fahrtdienst = fahrtdienst;
        _ablage = ablage;
        _bewerbungen = new BewerbungenViewModel(api, sitzung);
        Abrechnung = anbieter.GetRequiredService<AuftraegeViewModel>();
        Postfach = anbieter.GetRequiredService<PostfachViewModel>();
        Ziele = anbieter.GetRequiredService<ZielViewModel>();
        Statistik = ActivatorUtilities.GetServiceOrCreateInstance<StatistikViewModel>(anbieter);
        _jobagentur = ActivatorUtilities.GetServiceOrCreateInstance<JobagenturViewModel>(anbieter);
        Support = new HandySupportViewModel(api);
        Firma = anbieter.GetRequiredService<SpeditionViewModel>();
        // Each new driver list replaces the stored one and is refiltered on the UI context.
        _fahrtdienst.FahrerGeaendert += fahrer => AufOberflaeche(() => Uebernimm(fahrer));
        // A server-side sign-out of this device runs the full cleanup, with the given reason shown
        // as the error.
        _fahrtdienst.HandyAbgemeldet += grund => AufOberflaeche(() => MeldeHierAbAsync(grund));
        _fahrtdienst.BewerbungEingegangen += (_, _) => AufOberflaeche(() => LadeBewerbungenAsync());
        _aktiv = this;
    }

    /// <summary>
    /// Shape of the update manifest; the checksum may be absent.
    /// </summary>
    private sealed record Androidstand(
        [property: JsonPropertyName("versionCode")] long Versionscode,
        [property: JsonPropertyName("url")] string Url,
        [property: JsonPropertyName("sha256")] string? Pruefsumme = null);
    /// <summary>
    /// Checksum from the manifest, kept only when it offered a newer build.
    /// </summary>
    private string? _updatePruefsumme;

    public bool ZeigeUpdate => UpdateAdresse != null;

    /// <summary>
    /// Offers an update only for a non-empty url with a strictly greater version code. For example,
    /// installed 41 against a manifest of 42 sets UpdateAdresse, while 41 against 41 leaves it
    /// unchanged. Network or JSON errors clear the address and hide the banner.
    /// </summary>
    private async Task PruefeUpdateAsync()
    {
        if (Versionscode <= 0) return;
        try
        {
            using var http = _fabrik.CreateClient(Updateklient);
            if (await http.GetFromJsonAsync<Androidstand>(Updateadresse) is { Url.Length: > 0 } stand
                && stand.Versionscode > Versionscode)
            {
                _updatePruefsumme = stand.Pruefsumme;
                UpdateAdresse = stand.Url;
            }
        }
        catch (Exception x) when (x is HttpRequestException or TaskCanceledException or JsonException) { UpdateAdresse = null; }
    }

    /// <summary>
    /// An error text wins over progress, and progress over the default note. {0:P0} turns 0.37 into
    /// a whole percentage, 37 %.
    /// </summary>
    public string Updatehinweis => Updatefehler.Length > 0 ? Updatefehler
        : LaedtUpdate ? Uebersetzung.Text("Das Update wird geladen, {0:P0}.", Updatefortschritt)
        : Uebersetzung.Text("Eine neue Version der App ist da.");

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ZeigeUpdate))]
    private string? _updateAdresse;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Updatehinweis))]
    private double _updatefortschritt;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Updatehinweis))]
    private bool _laedtUpdate;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Updatehinweis))]
    private string _updatefehler = "";

    /// <summary>
    /// Falls back to opening the address when no folder or installer hook is set, or when the
    /// checksum is not exactly 64 characters, the hex length of SHA-256. Otherwise it downloads,
    /// verifies and installs. A mismatching file is deleted and a retry message shown.
    /// </summary>
    [RelayCommand]
    private async Task LadeUpdateAsync()
    {
        var adresse = UpdateAdresse;
        // The LaedtUpdate check stops a second tap from starting a parallel download.
        if (adresse is null || LaedtUpdate) return;
        var ordner = Updateordner;
        if (ordner is null || Installiere is null || _updatePruefsumme is not { Length: 64 })
        {
            Oeffne?.Invoke(adresse);
            return;
        }
        LaedtUpdate = true;
        Updatefortschritt = 0;
        Updatefehler = "";
        try
        {
            Directory.CreateDirectory(ordner);
            // Fixed file name; File.Create overwrites the previous attempt.
            var datei = Path.Combine(ordner, "MibeNix.apk");
            await LadeHerunterAsync(adresse, datei);
            if (!await PasstAsync(datei, _updatePruefsumme))
            {
                File.Delete(datei);
                Updatefehler = Uebersetzung.Text("Das Update kam nicht vollständig an. Tippe noch einmal auf Aktualisieren.");
                return;
            }
            // The install hook returning false is reported as missing install permission.
            if (!Installiere(datei))
                Updatefehler = Uebersetzung.Text("Erlaube der App einmal, Apps zu installieren, und tippe dann noch einmal auf Aktualisieren.");
        }
        catch (Exception x) when (x is HttpRequestException or IOException or TaskCanceledException or UnauthorizedAccessException)
        {
            Updatefehler = Uebersetzung.Text("Das Update ließ sich gerade nicht laden. Versuch es gleich noch einmal.");
        }
        finally { LaedtUpdate = false; }
    }

    /// <summary>
    /// Reads headers first so the body streams through an 81920-byte buffer instead of being held
    /// in memory. Progress updates only when Content-Length is known; for example, 20 MB read of 40
    /// MB gives 0.5. A failure status throws HttpRequestException, which LadeUpdateAsync catches.
    /// </summary>
    private async Task LadeHerunterAsync(string adresse, string datei)
    {
        using var http = _fabrik.CreateClient(Updateklient);
        using var antwort = await http.GetAsync(adresse, HttpCompletionOption.ResponseHeadersRead);
        antwort.EnsureSuccessStatusCode();
        var gesamt = antwort.Content.Headers.ContentLength ?? 0;
        await using var quelle = await antwort.Content.ReadAsStreamAsync();
        await using var ziel = File.Create(datei);
        var puffer = new byte[81920];
        long gelesen = 0;
        int anzahl;
        while ((anzahl = await quelle.ReadAsync(puffer)) > 0)
        {
            await ziel.WriteAsync(puffer.AsMemory(0, anzahl));
            gelesen += anzahl;
            if (gesamt > 0) Updatefortschritt = (double)gelesen / gesamt;
        }
    }

    /// <summary>
    /// Convert.ToHexString yields uppercase, so the comparison ignores case to also match a
    /// lowercase checksum.
    /// </summary>
    private static async Task<bool> PasstAsync(string datei, string pruefsumme)
    {
        await using var inhalt = File.OpenRead(datei);
        var hash = await SHA256.HashDataAsync(inhalt);
        return string.Equals(Convert.ToHexString(hash), pruefsumme, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Takes the code from a link; a null result means the link held none and is ignored. The code
    /// is shown with a hyphen after its fifth character, for example "ABCDE12345" becomes
    /// "ABCDE-12345". Then it pairs exactly as if it had been typed, and KoppelnAsync parses
    /// CodeEingabe again with the same helper.
    /// </summary>
    private async Task NimmLinkAsync(string adresse)
    {
        var code = Handyregeln.CodeAusAdresse(adresse);
        if (code == null) return;
        CodeEingabe = code[..5] + "-" + code[5..];
        await KoppelnAsync();
    }

    /// <summary>
    /// Without a captured context the step runs inline. With one, it is always posted, even when
    /// already on the UI thread.
    /// </summary>
    private void AufOberflaeche(Action schritt)
    {
        if (_oberflaeche == null) { schritt(); return; }
        _oberflaeche.Post(_ => schritt(), null);
    }

    /// <summary>
    /// Captured once when the instance is created.
    /// </summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;
    /// <summary>
    /// Tabs loaded since the last clear. HashSet.Add returning false is how LadeReiterAsync detects
    /// a repeat.
    /// </summary>
    private readonly HashSet<Handyreiter> _geladen = [];

    /// <summary>
    /// Resume attempts in MeldeAnAsync; the waits between them are 3 s and then 6 s.
    /// </summary>
    private const int Anmeldeversuche = 3;

    /// <summary>
    /// Decides which locked-screen text users without Apple purchases see.
    /// </summary>
    public static bool KaufAmHandy { get; set; } = true;

    /// <summary>
    /// Store purchase hook taking a product id and the account token from the server. Its presence
    /// alone turns on every Apple purchase path.
    /// </summary>
    public static Func<string, Guid, Task<Applekauf>>? KaufeBeiApple { get; set; }
    /// <summary>
    /// Store query for signed transactions. Restore calls it with true, and the start-up report of
    /// pending ones calls it with false.
    /// </summary>
    public static Func<bool, Task<string[]>>? AppleEinkaeufe { get; set; }
    public static bool AppleKauf => KaufeBeiApple != null;

    /// <summary>
    /// Store price lookup by product id.
    /// </summary>
    public static Func<string, Task<string>>? ApplePreis { get; set; }

    /// <summary>
    /// Called with a signed transaction only after the server accepted it, because a failing report
    /// throws before this line.
    /// </summary>
    public static Action<string>? AppleAbschliessen { get; set; }

    /// <summary>
    /// Dropped until start-up has finished; after that it is reported on the UI context.
    /// StarteAsync separately asks the store for pending purchases once sign-in is done.
    /// </summary>
    public static void EmpfangeAppleKauf(string signiert)
    {
        var modell = _aktiv;
        if (modell is not { _gestartet: true }) return;
        modell.AufOberflaeche(() => modell.MeldeAppleKaufAsync(signiert));
    }

    /// <summary>
    /// Before start-up finishes, the link is parked, and a second early link replaces the first.
    /// </summary>
    public static void EmpfangeLink(string adresse)
    {
        var modell = _aktiv;
        if (modell is not { _gestartet: true })
        {
            _wartenderLink = adresse;
            return;
        }
        modell.AufOberflaeche(() => modell.NimmLinkAsync(adresse));
    }

    /// <summary>
    /// The update check starts without awaiting and runs alongside sign-in. _gestartet is set only
    /// after MeldeAnAsync, so links and purchase notices wait for the sign-in result. The Apple
    /// price and pending purchases run unawaited, and a parked link is handled last.
    /// </summary>
    public async Task StarteAsync()
    {
        PruefeUpdateAsync();
        await MeldeAnAsync();
        _gestartet = true;
        if (AppleKauf)
        {
            LadeApplepreisAsync();
            MeldeOffeneAppleKaeufeAsync();
        }
        if (Interlocked.Exchange(ref _wartenderLink, null) is { } wartet) await NimmLinkAsync(wartet);
    }

    /// <summary>
    /// With no stored session it goes straight to the sign-in screen. Otherwise it resumes and
    /// retries failures. The specific API catches come before the general one: a locked device
    /// loads its trial state, and an unauthorized or forbidden answer forgets the stored session.
    /// Any other error is retried until the third attempt, then the offline screen shows.
    /// </summary>
    private async Task MeldeAnAsync()
    {
        var stored = _ablage.Lade();
        if (stored == null)
        {
            Zustand = Handyzustand.Anmeldung;
            return;
        }
        _api.UseSession(stored);
        _sitzung.MerkeSchluessel(stored);
        for (var versuch = 1; ; versuch++)
        {
            try
            {
                _sitzung.Set(await _api.ResumeSessionAsync());
                await NachAnmeldungAsync();
                return;
            }
            catch (ApiException ex) when (ex.Code == "handy_nicht_frei")
            {
                await LadeProbestandAsync();
                Zustand = Handyzustand.NichtFrei;
                return;
            }
            catch (ApiException ex) when (ex.Code is "unauthorized" or "forbidden")
            {
                _ablage.Loesche();
                _api.UseSession(null);
                Zustand = Handyzustand.Anmeldung;
                return;
            }
            catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
            {
                if (versuch >= Anmeldeversuche)
                {
                    Zustand = Handyzustand.KeineVerbindung;
                    return;
                }
                // Linear back-off: attempt 1 waits 3 s, attempt 2 waits 6 s, and attempt 3 gives
                // up without waiting.
                await Task.Delay(TimeSpan.FromSeconds(versuch * 3));
            }
        }
    }

    /// <summary>
    /// Validates the typed code before contacting the server and disconnects the live connection
    /// before pairing. The input is cleared only after a successful sign-in.
    /// </summary>
    [RelayCommand]
    private async Task KoppelnAsync()
    {
        var code = Handyregeln.CodeAusAdresse(CodeEingabe);
        if (code is null)
        {
            Fehler = Uebersetzung.Text("Der Code hat 10 Zeichen. Du findest ihn in der PC-App unter Profil, Einstellungen, Verbindung.");
            return;
        }
        Fehler = "";
        Laeuft = true;
        try
        {
            await _fahrtdienst.TrenneAsync();
            var antwort = await _api.HandyKoppelnAsync(new Handykoppelwunsch(code, Geraetename, AppleKauf));
            await UebernimmAnmeldungAsync(antwort);
            CodeEingabe = "";
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Bitte gleich noch einmal versuchen."); }
        finally { Laeuft = false; }
    }

    /// <summary>
    /// Opens the Steam page through OeffneAnmeldung, or Oeffne when that is unset, and waits for
    /// the callback. The wait can be cancelled through BrichAnmeldungAb. A kommt_bald answer
    /// switches to the coming-soon screen, and a local listener failure counts as no connection.
    /// </summary>
    [RelayCommand]
    private async Task SteamAnmeldenAsync()
    {
        Fehler = "";
        Laeuft = true;
        try
        {
            await _fahrtdienst.TrenneAsync();
            using var abbruch = new CancellationTokenSource();
            _steamAbbruch = abbruch;
            var ergebnis = await _steam.CaptureAsync(abbruch.Token,
                OeffneAnmeldung ?? Oeffne, Anmelderueckkehr);
            _steamAbbruch = null;
            // A null result means the wait was cancelled or timed out.
            if (ergebnis is not { } antwort) { Fehler = Uebersetzung.Text("Die Anmeldung bei Steam wurde abgebrochen oder hat zu lange gedauert."); return; }
            var anmeldung = await MeldeBeiSteamAnAsync(antwort);
            await UebernimmAnmeldungAsync(anmeldung);
        }
        catch (ApiException ex) when (ex.Code == "kommt_bald") { Zustand = Handyzustand.KommtBald; }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or HttpListenerException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Bitte gleich noch einmal versuchen."); }
        finally { Laeuft = false; }
    }

    /// <summary>
    /// While the server answers "offline" it retries every 2 s for up to one minute, roughly 30
    /// attempts, with a hint shown. After the deadline the offline error is thrown to the caller,
    /// and the hint is always cleared.
    /// </summary>
    private async Task<ContractsAuth.LoginResponse> MeldeBeiSteamAnAsync(Dictionary<string, string> antwort)
    {
        var bis = DateTime.UtcNow.AddMinutes(1);
        try
        {
            while (true)
            {
                try { return await _api.HandySteamLoginAsync(antwort, Geraetename, AppleKauf); }
                catch (ApiException ex) when (ex.Code == "offline" && DateTime.UtcNow < bis)
                {
                    Anmeldehinweis = Uebersetzung.Text("Bei Steam angemeldet. Wechsle zurück zur App, gleich geht es weiter.");
                    await Task.Delay(TimeSpan.FromSeconds(2));
                }
            }
        }
        finally { Anmeldehinweis = ""; }
    }

    /// <summary>
    /// Puts the new session into the client, the session state and local storage before setting the
    /// user. It then disconnects the live connection, links a waiting Apple identity, and runs the
    /// shared post-sign-in step.
    /// </summary>
    private async Task UebernimmAnmeldungAsync(ContractsAuth.LoginResponse antwort)
    {
        var gespeichert = new StoredSession(antwort.UserId, antwort.SessionKey);
        _api.UseSession(gespeichert);
        _sitzung.MerkeSchluessel(gespeichert);
        _ablage.Speichere(gespeichert);
        _sitzung.Set(antwort.User);
        await _fahrtdienst.TrenneAsync();
        await VerknuepfeAppleAsync();
        await NachAnmeldungAsync();
    }

    public bool ZeigeAppleKauf => AppleKauf;
    /// <summary>
    /// The trial offer appears only with store purchases available and the trial not yet used.
    /// </summary>
    public bool ZeigeProbeKauf => AppleKauf && !ProbeGenutzt;
    public string Freischaltknopf => Uebersetzung.Text("Freischalten für {0}", Freischaltpreis);

    public string NichtFreiTitel => !AppleKauf || ProbeGenutzt
        ? Uebersetzung.Text("Probezeit vorbei")
        : Uebersetzung.Text("Handy-App freischalten");

    /// <summary>
    /// Chooses between trial offer, expired trial with a store price, a pointer to the PC app, and
    /// a plain locked note. KaufAmHandy decides only for devices without Apple purchases.
    /// </summary>
    public string NichtFreiText => AppleKauf
        ? ProbeGenutzt
            ? Uebersetzung.Text("Deine {0} Tage sind um. Schalte die Handy-App einmalig für {1} frei, dann geht es hier sofort weiter.", 7, Freischaltpreis)
            : Uebersetzung.Text("Teste die Handy-App {0} Tage kostenlos. Danach schaltest du sie einmalig für {1} frei. Hast du sie schon am PC oder unter Android gekauft, ist sie hier bereits frei.", 7, Freischaltpreis)
        : KaufAmHandy
            ? Uebersetzung.Text("Deine 7 Tage sind um. Die Handy-App gibt es einmalig in der PC-App unter Profil, Einstellungen, Verbindung. Danach geht es hier sofort weiter.")
            : Uebersetzung.Text("Deine 7 Tage sind um. Die Handy-App ist für dein Konto gerade nicht freigeschaltet.");

    /// <summary>
    /// A set ProbeBisAm means the trial was already used. On any error the trial is treated as
    /// used, which hides the trial offer.
    /// </summary>
    private async Task LadeProbestandAsync()
    {
        try { ProbeGenutzt = (await _api.HandystandAsync()).ProbeBisAm != null; }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            ProbeGenutzt = true;
        }
    }

    /// <summary>
    /// A non-empty store price replaces the default, applied through AufOberflaeche.
    /// </summary>
    private async Task LadeApplepreisAsync()
    {
        if (ApplePreis is { } abfrage && await abfrage("com.mibenix.app.freischaltung") is { Length: > 0 } preis)
            AufOberflaeche(() => Freischaltpreis = preis);
    }

    [RelayCommand] private Task ProbezeitStartenAsync() => KaufeBeiAppleAsync("com.mibenix.app.probezeit7");
    [RelayCommand] private Task FreischaltenAsync() => KaufeBeiAppleAsync("com.mibenix.app.freischaltung");

    /// <summary>
    /// Fetches the account token from the server before each purchase and passes it to the store. A
    /// signed result is reported; otherwise a non-empty store error is shown, and with neither
    /// nothing happens.
    /// </summary>
    private async Task KaufeBeiAppleAsync(string produkt)
    {
        if (KaufeBeiApple is not { } kauf) return;
        Fehler = "";
        Laeuft = true;
        try
        {
            var antwort = await kauf(produkt, (await _api.AppleKontoAsync()).Token);
            if (antwort.Signiert is { } signiert) await UebernimmAppleKaufAsync(signiert);
            else if (antwort.Fehler is { Length: > 0 } gemeldet) Fehler = gemeldet;
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Dein Kauf ist nicht verloren, er wird beim nächsten Start nachgemeldet."); }
        finally { Laeuft = false; }
    }

    /// <summary>
    /// Restores earlier purchases, reporting each signed transaction in order. An empty list gets a
    /// message instead, and an InvalidOperationException from the store shows its own message.
    /// </summary>
    [RelayCommand]
    private async Task WiederherstellenAsync()
    {
        if (AppleEinkaeufe is not { } abfrage) return;
        Fehler = "";
        Laeuft = true;
        try
        {
            var offene = await abfrage(true);
            if (offene.Length == 0) { Fehler = Uebersetzung.Text("Mit diesem Apple Account wurde die Handy-App noch nicht gekauft."); return; }
            foreach (var signiert in offene) await UebernimmAppleKaufAsync(signiert);
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (InvalidOperationException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Bitte gleich noch einmal versuchen."); }
        finally { Laeuft = false; }
    }

    /// <summary>
    /// Reports the transaction before finishing it in the store. If the device was locked, the
    /// post-sign-in step runs again so the unlocked view can open.
    /// </summary>
    private async Task UebernimmAppleKaufAsync(string signiert)
    {
        await _api.AppleKaufMeldenAsync(new Applekaufwunsch(signiert));
        AppleAbschliessen?.Invoke(signiert);
        if (Zustand == Handyzustand.NichtFrei) await NachAnmeldungAsync();
    }

    /// <summary>
    /// Start-up report of store transactions that have not been finished yet.
    /// </summary>
    private async Task MeldeOffeneAppleKaeufeAsync()
    {
        if (AppleEinkaeufe is null) return;
        foreach (var signiert in await AppleEinkaeufe(false)) await MeldeAppleKaufAsync(signiert);
    }

    /// <summary>
    /// Keeps the unfiltered list so a company switch can refilter without a new server push.
    /// </summary>
    private void Uebernimm(IReadOnlyList<Fahrerzeile> fahrer)
    {
        _alleUnterwegs = fahrer;
        ZeigeUnterwegs();
    }

    /// <summary>
    /// Single-company users see every row. In two-company mode only rows that Dashboardregeln
    /// assigns to the selected tab are kept, with a row counting as bus if either bus flag is set.
    /// </summary>
    private void ZeigeUnterwegs()
    {
        Unterwegs.Clear();
        var user = _sitzung.User;
        foreach (var reihe in _alleUnterwegs)
            if (!HatFirmenreiter || Dashboardregeln.ZeigeFahrer(reihe.CompanyId, reihe.Busfahrzeug || reihe.Bus, Firmenreiter, user?.SpeditionId, user?.BusunternehmenId))
                Unterwegs.Add(reihe);
        OnPropertyChanged(nameof(KeinerUnterwegs));
        OnPropertyChanged(nameof(KeinerUnterwegsBus));
        OnPropertyChanged(nameof(KeinerUnterwegsSpedition));
    }

    public bool KeinerUnterwegs => Unterwegs.Count == 0;
    /// <summary>
    /// Empty-state flags; the forwarding text also covers single-company users and an empty
    /// forwarding tab.
    /// </summary>
    public bool KeinerUnterwegsBus => KeinerUnterwegs && HatFirmenreiter && IstBusreiter;
    public bool KeinerUnterwegsSpedition => KeinerUnterwegs && !KeinerUnterwegsBus;

    /// <summary>
    /// Ignored while already on the sign-in screen. The reason is set after cleanup so it is what
    /// the sign-in screen shows.
    /// </summary>
    private async Task MeldeHierAbAsync(string grund)
    {
        if (Zustand == Handyzustand.Anmeldung) return;
        await RaeumeAufAsync();
        Fehler = grund;
    }

    /// <summary>
    /// Full local sign-out. It disconnects first, forgets the session everywhere, clears lists,
    /// loaded tabs, the map and overlay state, releases both company parts and re-announces the
    /// fallbacks. It leaves the workshop and resets the Apple state. Zustand is set last, so the
    /// screen switches only after everything is reset.
    /// </summary>
    private async Task RaeumeAufAsync()
    {
        await _fahrtdienst.TrenneAsync();
        _ablage.Loesche();
        _api.UseSession(null);
        _sitzung.Set(null);
        _alleUnterwegs = [];
        Unterwegs.Clear();
        _geladen.Clear();
        Livekartenmodell?.Verlasse();
        Livekartenmodell = null;
        Overlaystand = null;
        LoeseFirmenteile();
        MeldeFirmenteil();
        Werkstatt.Verlasse();
        WerkstattAbgabe = false;
        Support.OffenesTicket = null;
        Support.NeuOffen = false;
        Reiter = Handyreiter.Unterwegs;
        Schritt = Anmeldeschritt.Willkommen;
        AppleStandBekannt = false;
        AppleVerknuepft = false;
        ZeigeAppleErfolg = false;
        _wartendeApple = null;
        Zustand = Handyzustand.Anmeldung;
    }

    /// <summary>
    /// Shows the starting state while the resume attempts run again.
    /// </summary>
    [RelayCommand]
    private async Task ErneutAsync()
    {
        Zustand = Handyzustand.Startet;
        await MeldeAnAsync();
    }

    /// <summary>
    /// The local cleanup runs even when the server logout fails; the message then advises unpairing
    /// from the PC app.
    /// </summary>
    [RelayCommand]
    private async Task AbmeldenAsync()
    {
        try { await _api.LogoutAsync(); Fehler = ""; }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            Fehler = Uebersetzung.Text("Das Abmelden am Server hat nicht geklappt. Trenne das Handy zur Sicherheit in der PC-App unter Profil, Einstellungen, Verbindung.");
        }
        await RaeumeAufAsync();
    }

    public bool ZeigeApple => AppleAnmeldung != null;
    /// <summary>
    /// The welcome and Apple-error steps exist only on the sign-in screen with Apple sign-in
    /// available.
    /// </summary>
    public bool ZeigeWillkommen => ZeigeAnmeldung && ZeigeApple && Schritt == Anmeldeschritt.Willkommen;
    public bool ZeigeAppleFehler => ZeigeAnmeldung && ZeigeApple && Schritt == Anmeldeschritt.AppleUnbekannt;
    public bool ZeigeCodemaske => ZeigeAnmeldung && (!ZeigeApple || Schritt == Anmeldeschritt.Code);

    public IReadOnlyList<Anmeldestufe> StufenWillkommen => Stufen(0);
    public IReadOnlyList<Anmeldestufe> StufenFehler => Stufen(1);

    /// <summary>
    /// Marks the step whose number equals hier. Stufen(0) highlights none, while Stufen(1)
    /// highlights the first.
    /// </summary>
    private static IReadOnlyList<Anmeldestufe> Stufen(int hier) =>
    [
        new(1, Uebersetzung.Text("Verbinden"), Uebersetzung.Text("Code in der PC-App öffnen und hier eingeben."), hier == 1),
        new(2, Uebersetzung.Text("Apple verknüpfen"), Uebersetzung.Text("In den Einstellungen einmal Apple verknüpfen."), hier == 2),
        new(3, Uebersetzung.Text("Mit Apple anmelden"), Uebersetzung.Text("Ab dann reicht Apple am iPhone."), hier == 3),
    ];

    public static Action<string>? Oeffne { get; set; }
    public static Action<string>? OeffneAnmeldung { get; set; }
    public static Func<Task<Appleidentitaet?>>? AppleAnmeldung { get; set; }
    [RelayCommand] private void MitCodeVerbinden() => Schritt = Anmeldeschritt.Code;
    [RelayCommand] private void ZurueckZumWillkommen() => Schritt = Anmeldeschritt.Willkommen;
    [RelayCommand] private void AppleErfolgSchliessen() => ZeigeAppleErfolg = false;

    /// <summary>
    /// A null identity means the user cancelled. An apple_unbekannt answer, caught in the inner try
    /// before the outer handlers, keeps the identity for later linking and shows the
    /// unknown-account step instead of an error.
    /// </summary>
    [RelayCommand]
    private async Task AppleAnmeldenAsync()
    {
        if (AppleAnmeldung is null || Laeuft) return;
        Fehler = "";
        Laeuft = true;
        try
        {
            var ident = await AppleAnmeldung();
            if (ident is null) return;
            try
            {
                await _fahrtdienst.TrenneAsync();
                var antwort = await _api.AppleAnmeldenAsync(ident.Token, ident.Nonce, Geraetename);
                await UebernimmAnmeldungAsync(antwort);
            }
            catch (ApiException ex) when (ex.Code == "apple_unbekannt")
            {
                _wartendeApple = ident;
                Schritt = Anmeldeschritt.AppleUnbekannt;
            }
        }
        catch (ApiException ex) when (ex.Code == "kommt_bald") { Zustand = Handyzustand.KommtBald; }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Bitte gleich noch einmal versuchen."); }
        finally { Laeuft = false; }
    }

    /// <summary>
    /// Links an Apple account to the session that is already signed in, then marks the state as
    /// known and linked and shows the success notice.
    /// </summary>
    [RelayCommand]
    private async Task AppleKontoVerknuepfenAsync()
    {
        if (AppleAnmeldung is null || Laeuft) return;
        Fehler = "";
        Laeuft = true;
        try
        {
            var ident = await AppleAnmeldung();
            if (ident is null) return;
            await _api.AppleVerknuepfenAsync(ident.Token, ident.Nonce);
            AppleVerknuepft = true;
            AppleStandBekannt = true;
            ZeigeAppleErfolg = true;
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Bitte gleich noch einmal versuchen."); }
        finally { Laeuft = false; }
    }

    /// <summary>
    /// Unlinks on the server; the state stays known, so the link button appears again.
    /// </summary>
    [RelayCommand]
    private async Task AppleKontoLoesenAsync()
    {
        if (Laeuft) return;
        Fehler = "";
        Laeuft = true;
        try
        {
            await _api.AppleLoesenAsync();
            AppleVerknuepft = false;
        }
        catch (ApiException ex) { Fehler = ex.Message; }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException) { Fehler = Uebersetzung.Text("Keine Verbindung zum Server. Bitte gleich noch einmal versuchen."); }
        finally { Laeuft = false; }
    }

    /// <summary>
    /// Queried only when Apple sign-in exists. A failure marks the state unknown, which hides both
    /// link buttons.
    /// </summary>
    private async Task LadeAppleStandAsync()
    {
        if (!ZeigeApple) return;
        try
        {
            var stand = await _api.AppleStandAsync();
            AppleVerknuepft = stand.Verknuepft;
            AppleStandBekannt = true;
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            AppleStandBekannt = false;
        }
    }

    /// <summary>
    /// Clears the waiting identity before trying, so a failure is not retried automatically; the
    /// message points to the settings instead.
    /// </summary>
    private async Task VerknuepfeAppleAsync()
    {
        if (_wartendeApple is not { } ident) return;
        _wartendeApple = null;
        try
        {
            await _api.AppleVerknuepfenAsync(ident.Token, ident.Nonce);
            AppleVerknuepft = true;
            AppleStandBekannt = true;
            ZeigeAppleErfolg = true;
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            Fehler = Uebersetzung.Text("Die Apple-ID ließ sich noch nicht verknüpfen. Du kannst das in den Einstellungen nachholen.");
        }
    }

    public bool ZeigeAppleVerknuepfen => ZeigeApple && AppleStandBekannt && !AppleVerknuepft;
    public bool ZeigeAppleVerknuepft => ZeigeApple && AppleStandBekannt && AppleVerknuepft;

    public string Anzeigename => _sitzung.User?.Anzeigename ?? "";
    public bool ZeigeFehler => Fehler.Length > 0;

    /// <summary>
    /// Switching users see both company names joined with " · ".
    /// </summary>
    public string Speditionsname => _sitzung.User is { KannUmschalten: true } user ? user.SpeditionName + " · " + user.BusunternehmenName : _sitzung.User?.CompanyName ?? "";

    /// <summary>
    /// Always false for switching users, even though they belong to a bus company.
    /// </summary>
    public bool ImBusunternehmen => _sitzung.User is { ImBusunternehmen: true } user && !user.KannUmschalten;

    public bool KannUmschalten => _sitzung.User?.KannUmschalten == true;

    public bool ZeigeDispo => !ImBusunternehmen;

    public string Firmensymbol => ImBusunternehmen ? "🚌" : "🚛";

    public string Firmenhinweis => KannUmschalten
        ? Uebersetzung.Text("Spedition und Busunternehmen")
        : ImBusunternehmen ? Uebersetzung.Text("Busunternehmen") : Uebersetzung.Text("Spedition");

    /// <summary>
    /// Re-announces every property derived from the signed-in user and their company.
    /// </summary>
    private void MeldeFirma()
    {
        OnPropertyChanged(nameof(Speditionsname));
        OnPropertyChanged(nameof(Anzeigename));
        OnPropertyChanged(nameof(ImBusunternehmen));
        OnPropertyChanged(nameof(KannUmschalten));
        OnPropertyChanged(nameof(ZeigeDispo));
        OnPropertyChanged(nameof(Seitentitel));
        OnPropertyChanged(nameof(Firmensymbol));
        OnPropertyChanged(nameof(Firmenhinweis));
        OnPropertyChanged(nameof(Firmenwort));
        OnPropertyChanged(nameof(Dispowort));
        OnPropertyChanged(nameof(DarfWerkstatt));
        OnPropertyChanged(nameof(DarfAbrechnen));
    }

    public IReadOnlyList<Sprachwahl> Sprachauswahl => Uebersetzung.Alle;

    /// <summary>
    /// Null when the current language code is not in the list. Assigning null or the current
    /// language does nothing.
    /// </summary>
    public Sprachwahl? Oberflaechensprache
    {
        get => Uebersetzung.Alle.FirstOrDefault(s => s.Kuerzel == Uebersetzung.Aktuell);
        set
        {
            if (value == null || value.Kuerzel == Uebersetzung.Aktuell) return;
            Uebersetzung.Waehle(value.Kuerzel);
            OnPropertyChanged(nameof(Oberflaechensprache));
            OnPropertyChanged(nameof(Seitentitel));
        }
    }

    /// <summary>
    /// Forgets the loaded tabs and raises a change with an empty name, which tells bindings that
    /// every property changed. It then reloads the current tab so its texts come back in the new
    /// language.
    /// </summary>
    public void SpracheGewechselt()
    {
        _geladen.Clear();
        OnPropertyChanged(string.Empty);
        LadeReiterAsync(Reiter);
    }

    /// <summary>
    /// Works only while signed in. The tab is marked loaded before the request, so a second trigger
    /// during loading returns at once, and a failure removes the mark again. An unauthorized answer
    /// signs this device out with the other-device text. Tabs without the needed right are marked
    /// loaded without any request, and tabs missing from the switch only get marked.
    /// </summary>
    private async Task LadeReiterAsync(Handyreiter reiter)
    {
        if (Zustand != Handyzustand.Angemeldet || !_geladen.Add(reiter)) return;
        try
        {
            await (reiter switch
            {
                Handyreiter.Dispo => Dispo.InitializeAsync(),
                Handyreiter.Mitglieder => Mitglieder.InitializeAsync(),
                Handyreiter.Unterwegs => LadeDashboardAsync(),
                Handyreiter.Finanzen => Finanzen.InitializeAsync(),
                Handyreiter.Karte => LadeKarteAsync(),
                Handyreiter.Werkstatt => DarfWerkstatt ? Werkstatt.InitializeAsync() : Task.CompletedTask,
                Handyreiter.Abrechnen => DarfAbrechnen ? Abrechnung.ZeigeOffeneAsync(Abrechnungstage) : Task.CompletedTask,
                Handyreiter.Postfach => Postfach.LadeCommand.ExecuteAsync(null),
                Handyreiter.Statistik => Statistik.InitializeAsync(),
                Handyreiter.Ziele => Ziele.LadeAsync(),
                Handyreiter.Jobagentur => Jobagentur.LadeCommand.ExecuteAsync(null),
                Handyreiter.Support => Support.LadeAsync(),
                Handyreiter.Firma => Firmaseite.InitializeAsync(),
                _ => Task.CompletedTask,
            });
        }
        catch (ApiException ex) when (ex.Code == "unauthorized")
        {
            await MeldeHierAbAsync(Handyregeln.AnderesHandyText);
        }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        {
            _geladen.Remove(reiter);
            Fehler = Uebersetzung.Text("Dieser Bereich ließ sich gerade nicht laden. Tippe den Reiter gleich noch einmal an.");
        }
    }

    /// <summary>
    /// Menu bindings over Reiter; only true assignments change the page.
    /// </summary>
    public bool IstDispo { get => Reiter == Handyreiter.Dispo; set { if (value) Reiter = Handyreiter.Dispo; } }
    public bool IstMitglieder { get => Reiter == Handyreiter.Mitglieder; set { if (value) Reiter = Handyreiter.Mitglieder; } }
    public bool IstWerkstatt { get => Reiter == Handyreiter.Werkstatt; set { if (value) Reiter = Handyreiter.Werkstatt; } }
    public bool IstKarte { get => Reiter == Handyreiter.Karte; set { if (value) Reiter = Handyreiter.Karte; } }
    public bool IstAbrechnen { get => Reiter == Handyreiter.Abrechnen; set { if (value) Reiter = Handyreiter.Abrechnen; } }
    public bool IstFinanzen { get => Reiter == Handyreiter.Finanzen; set { if (value) Reiter = Handyreiter.Finanzen; } }
    public bool IstUnterwegs { get => Reiter == Handyreiter.Unterwegs; set { if (value) Reiter = Handyreiter.Unterwegs; } }
    public bool IstPostfach { get => Reiter == Handyreiter.Postfach; set { if (value) Reiter = Handyreiter.Postfach; } }
    public bool IstStatistik { get => Reiter == Handyreiter.Statistik; set { if (value) Reiter = Handyreiter.Statistik; } }
    public bool IstZiele { get => Reiter == Handyreiter.Ziele; set { if (value) Reiter = Handyreiter.Ziele; } }
    public bool IstFirma { get => Reiter == Handyreiter.Firma; set { if (value) Reiter = Handyreiter.Firma; } }
    public bool IstSprache { get => Reiter == Handyreiter.Sprache; set { if (value) Reiter = Handyreiter.Sprache; } }
    public bool IstSupport { get => Reiter == Handyreiter.Support; set { if (value) Reiter = Handyreiter.Support; } }
    public bool IstJobagentur { get => Reiter == Handyreiter.Jobagentur; set { if (value) Reiter = Handyreiter.Jobagentur; } }
    public bool IstBewerbungen { get => Reiter == Handyreiter.Bewerbungen; set { if (value) Reiter = Handyreiter.Bewerbungen; } }
}
