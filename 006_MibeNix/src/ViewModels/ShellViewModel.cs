/*
 * Acts as the main window's view model. It picks the current page from the signed-in session and
 * the chosen Bereich, and shows modal windows for announcements, surveys, news and notices. The
 * constructor subscribes to Fahrtdienst, SessionState and settings events, sends most of those
 * events to the UI dispatcher, and starts loading announcements and then a survey. StartAsync
 * resumes a stored session with retries. Every later session change runs OnSessionChanged, which
 * routes to login, onboarding, company gate or the Bereich page. _ankuendigungen and
 * _zeigtAnkuendigungen together let only one announcement loop run at a time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Anmeldung;
using MibeNix.Aktualisierung;
using MibeNix.Auftraege;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Dispo;
using MibeNix.Fahrt;
using MibeNix.Finanzen;
using MibeNix.Spedition;
using MibeNix.Profil;
using MibeNix.Statistik;
using MibeNix.Bausteine;
using MibeNix.Services;
using MibeNix.Views;
using Application = System.Windows.Application;
using Uebersetzung = MibeNix.Uebersetzung;

namespace MibeNix.ViewModels;

public sealed partial class ShellViewModel : Shellgrundlage
{
    /// <summary>
    /// Page view models are resolved from here at each navigation instead of being held as fields.
    /// </summary>
    private readonly IServiceProvider _services;
    /// <summary>
    /// Pending announcements. Each load replaces the whole array, and each shown entry is removed
    /// by Id. It starts empty, so nothing is shown before the first load.
    /// </summary>
    private Ankuendigung[] _ankuendigungen = [];
    private readonly SessionStore _sessionStore;
    private readonly TelemetriePflege _telemetriePflege;
    private readonly Fahrtdienst _fahrtdienst;
    private readonly Einstellungen _einstellungen;
    private readonly FahrtViewModel _fahrt;

    /// <summary>Frühestens so lange nach der Prüfung beim Start wird bei einem Sitzungswechsel erneut nach einem Update gesehen.</summary>
    private static readonly TimeSpan Startruhe = TimeSpan.FromMinutes(1);

    /// <summary>Werden gerade Ankündigungen gezeigt, reihen sich neue Meldungen nur ein.</summary>
    private bool _zeigtAnkuendigungen;

    /// <summary>
    /// The generated EigenerHintergrund property also raises ZeigeEigenenHintergrund, because that
    /// flag is derived from this value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeEigenenHintergrund))]
    private System.Windows.Media.ImageSource? eigenerHintergrund;

    /// <summary>
    /// Holds 1 only until HoleHintergrund in the constructor copies the value from the settings.
    /// </summary>
    [ObservableProperty]
    private double hintergrunddeckung = 1;

    /// <summary>Wann das Update beim Start geprüft worden ist.</summary>
    private DateTime _updateBeimStart = DateTime.MinValue;

    /// <summary>
    /// False when no user is signed in. It is raised again on each session change because it has no
    /// backing field.
    /// </summary>
    public bool ZeigeZweitfenster => !Zweitfenster.An && _sessionState.User is { Zweitfenster: true };

    /// <summary>
    /// Launches another process of the same executable with "--zweitkonto". If the path is unknown,
    /// nothing happens. Start errors of the two caught types are dropped, so the menu command does
    /// not crash.
    /// </summary>
    [RelayCommand]
    private void OeffneZweitfenster()
    {
        MenueOffen = false;
        try
        {
            var pfad = Environment.ProcessPath;
            if (string.IsNullOrEmpty(pfad))
            {
                return;
            }
            Process.Start(new ProcessStartInfo
            {
                FileName = pfad,
                Arguments = "--zweitkonto",
                UseShellExecute = true
            });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
        }
    }

    /// <summary>
    /// The feature-gated properties are computed, so after features reload their changes are raised
    /// by hand and the Navi flag is pushed into the trip view model.
    /// </summary>
    protected override void NachFunktionen()
    {
        OnPropertyChanged(nameof(ZeigeHalloween));
        OnPropertyChanged(nameof(ZeigeWeihnachten));
        OnPropertyChanged(nameof(ZeigeMacWerbung));
        PruefeNavi();
    }

    public FahrtViewModel Fahrtdaten => _fahrt;

    private void PruefeNavi()
    {
        // FahrtViewModel has no access to the feature list itself, so the flag is copied into it
        // here.
        _fahrt.NaviFrei = IstFreigegeben("Navi");
    }

    /// <summary>
    /// Both the Eventdeko setting and the feature must be on. A change to the setting raises this
    /// property through EventdekoGeaendert in the constructor.
    /// </summary>
    public bool ZeigeHalloween => _einstellungen.Eventdeko && IstFreigegeben("HalloweenDeko");

    public bool ZeigeWeihnachten => _einstellungen.Eventdeko && IstFreigegeben("WeihnachtsDeko");

    public bool ZeigeMacWerbung => IstFreigegeben("MacWerbung");

    /// <summary>
    /// In an installed build, the beta channel decides and the user setting is ignored. Only
    /// otherwise does the Vorabversionen setting apply.
    /// </summary>
    protected override bool NimmtVorabversionen => UpdateService.StehtInEinerInstallation()
        ? UpdateService.LaeuftInDerBeta()
        : _einstellungen.Vorabversionen;

    public UpdateViewModel Update { get; }

    public ZielViewModel Ziel { get; }

    public PausenleisteViewModel Pausen { get; }

    public PostfachViewModel Postfach { get; }

    /// <summary>
    /// Raised on every session change so the version text is refreshed after login.
    /// </summary>
    public string Fassung => _einstellungen.Vorabversionen
        ? "OPEN BETA " + UpdateService.EigeneVersionText
        : UpdateService.EigeneVersionText;

    public bool ZeigeWerkzeuge => false;

    [RelayCommand]
    private void OeffneAdminpanel()
    {
        // The menu is closed first so it does not stay open over the new window.
        MenueOffen = false;
        // Repeats the visibility check, so invoking the command while the panel is hidden does
        // nothing.
        if (!ZeigeAdminpanel)
        {
            return;
        }
        var haupt = Application.Current.MainWindow;
        // The panel is modeless (Show, not ShowDialog).
        var fenster = new Adminpanel(_services.GetRequiredService<AdminpanelViewModel>()) { Owner = haupt };
        if (haupt is not null)
        {
            // Owner alone does not close the panel, so it is closed when the main window closes.
            haupt.Closed += (_, _) => fenster.Close();
        }
        fenster.Show();
        fenster.Activate();
    }

    [RelayCommand]
    private void OeffneRechtevorschau()
    {
    }

    [RelayCommand]
    private void OeffneNeuigkeiten()
    {
        MenueOffen = false;
        ZeigeNeuigkeit();
    }

    [RelayCommand]
    private async Task OeffneAdventskalenderAsync()
    {
        MenueOffen = false;
        try
        {
            // A load error ends with a notice and no window. An inactive calendar after a
            // successful load also opens nothing.
            await Advent.LadeAsync();
        }
        catch (ApiException)
        {
            await ZeigeHinweisAsync(Uebersetzung.Text("Adventskalender"),
                Uebersetzung.Text("Der Adventskalender lässt sich gerade nicht laden. Versuch es gleich noch einmal."));
            return;
        }
        if (!Advent.Aktiv)
        {
            return;
        }
        // As in the other dialogs here, Owner and centring are set only when the main window is
        // loaded. ShowDialog blocks until the calendar is closed.
        var fenster = new Adventskalenderfenster(Advent);
        var haupt = Application.Current?.MainWindow;
        if (haupt is { IsLoaded: true })
        {
            fenster.Owner = haupt;
            fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        fenster.ShowDialog();
    }

    private async Task ZeigeNeuigkeitEinmalAsync()
    {
        // Changing this key makes the news show once more for everyone who saw the previous key.
        const string neuigkeit = "handy-app-video-2";
        if (_einstellungen.NeuigkeitGesehen == neuigkeit)
        {
            return;
        }
        // The key is marked as seen before the wait for the foreground, so an app closed while
        // waiting will not show this news again.
        _einstellungen.NeuigkeitGesehen = neuigkeit;
        await WarteBisAppVornAsync();
        ZeigeNeuigkeit();
    }

    protected override Task ZeigeSpeditionXpAsync(Firmenart? art)
    {
        // The view model is built per call with the shared API client and session state.
        var xp = new SpeditionsxpfensterViewModel(_api, _sessionState, art);
        var fenster = new Speditionsxpfenster(xp);
        var haupt = Application.Current?.MainWindow;
        if (haupt is { IsLoaded: true })
        {
            fenster.Owner = haupt;
            fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        // Loading starts without awaiting, so data arrives while the modal window is already open.
        xp.LadeAsync();
        fenster.ShowDialog();
        return Task.CompletedTask;
    }

    private static void ZeigeNeuigkeit()
    {
        // Used both by the menu command and by the one-time display, so it always opens a fresh
        // window.
        var fenster = new Neuigkeitenfenster(new NeuigkeitViewModel());
        var haupt = Application.Current?.MainWindow;
        if (haupt is { IsLoaded: true })
        {
            fenster.Owner = haupt;
            fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        fenster.ShowDialog();
    }

    public ShellViewModel(
        IServiceProvider services,
        ApiClient api,
        SessionStore sessionStore,
        SessionState sessionState,
        UpdateViewModel update,
        TelemetriePflege telemetriePflege,
        Einstellungen einstellungen,
        Fahrtdienst fahrtdienst,
        ZielViewModel ziel,
        PausenleisteViewModel pausen,
        PostfachViewModel postfach,
        FahrtViewModel fahrt)
        : base(api, sessionState)
    {
        Ziel = ziel;
        Pausen = pausen;
        Postfach = postfach;
        _fahrt = fahrt;
        // Only the Abgetrennt change is mirrored into FahrtAbgetrennt. Other property changes of
        // the trip view model are ignored here.
        fahrt.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(FahrtViewModel.Abgetrennt))
            {
                FahrtAbgetrennt = fahrt.Abgetrennt;
            }
        };
        _services = services;
        _sessionStore = sessionStore;
        Update = update;
        _telemetriePflege = telemetriePflege;
        _einstellungen = einstellungen;
        _fahrtdienst = fahrtdienst;

        // Every session change, including those from StartAsync, WirfHinaus and AufEntlassung,
        // ends up in OnSessionChanged.
        _sessionState.Changed += OnSessionChanged;
        _sessionState.ZweiteFirmaGewuenscht += ZeigeZweiteFirma;
        _einstellungen.HintergrundGeaendert += HoleHintergrund;
        _einstellungen.EventdekoGeaendert += () =>
        {
            OnPropertyChanged(nameof(ZeigeHalloween));
            OnPropertyChanged(nameof(ZeigeWeihnachten));
        };
        // PruefeUpdateAufDerOberflaeche itself sends the update check to the dispatcher.
        fahrtdienst.UpdateBereit += PruefeUpdateAufDerOberflaeche;
        // Like the handlers below, this uses Dispatcher.BeginInvoke, so the work runs on the UI
        // thread. When Application.Current is null, the null-conditional call skips it.
        _telemetriePflege.NeustartNoetig += () => Application.Current?.Dispatcher.BeginInvoke(() =>
            ZeigeHinweisAsync("Spiel neu starten", "Für die App liegt eine neue Telemetrie-Erweiterung bereit. Das laufende Spiel hält noch die alte fest. Bitte ETS2 oder ATS einmal beenden und neu starten, die App legt die neue dann selbst ins Spiel."),
            System.Array.Empty<object>());
        fahrtdienst.Rausgeworfen += grund => Application.Current?.Dispatcher.BeginInvoke(
            () => WirfHinaus(grund), System.Array.Empty<object>());
        fahrtdienst.Entlassen += grund => Application.Current?.Dispatcher.BeginInvoke(
            () => AufEntlassung(grund), System.Array.Empty<object>());
        // Both counter events go through ZaehleAufDerOberflaeche, which does its own dispatching.
        fahrtdienst.BewerbungEingegangen += (_, _) => ZaehleAufDerOberflaeche();
        fahrtdienst.BewerbungEntschieden += () => Application.Current?.Dispatcher.BeginInvoke(
            () => PruefeBewerbungAsync(), System.Array.Empty<object>());
        // Marshalled inside ZaehleAufDerOberflaeche like the event above.
        fahrtdienst.ZaehlerGeaendert += ZaehleAufDerOberflaeche;
        // Wer im Dienst rauf oder runter gestuft wird, soll den neuen Zuschnitt sehen, ohne sich neu anzumelden.
        fahrtdienst.OverlaystandGeaendert += () => Application.Current?.Dispatcher.BeginInvoke(
            () => LadeFunktionenAsync(), System.Array.Empty<object>());
        // Refreshes only the incoming data through HoleEingangAsync, without a full page reload.
        fahrtdienst.EingangGeaendert += () => Application.Current?.Dispatcher.BeginInvoke(
            () => HoleEingangAsync(), System.Array.Empty<object>());
        fahrtdienst.RechteGeaendert += () => Application.Current?.Dispatcher.BeginInvoke(
            () => HoleRechteAsync(), System.Array.Empty<object>());
        // These pushes reach the Spedition page only while it is current. With any other page
        // open, the event is ignored.
        fahrtdienst.BewerbungsgespraechGeaendert += (int bewerbung) => Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            if (CurrentPage is SpeditionViewModel spedition) spedition.BewerbungNachschub(bewerbung);
        }, System.Array.Empty<object>());
        fahrtdienst.PartnergespraechGeaendert += (int partnerschaft) => Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            if (CurrentPage is SpeditionViewModel spedition) spedition.PartnerNachschub(partnerschaft);
        }, System.Array.Empty<object>());
        fahrtdienst.GeteiltGeaendert += () => Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            if (CurrentPage is SpeditionViewModel spedition) spedition.GeteiltNachschub();
        }, System.Array.Empty<object>());
        fahrtdienst.LogoGeaendert += (int firma, string logo, string alt) => Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            // The cached entry for the old logo is forgotten whatever page is open. Only a current
            // Spedition page receives the new logo.
            Logoquelle.Vergiss(alt);
            if (CurrentPage is SpeditionViewModel spedition) spedition.AufLogo(firma, logo);
        }, System.Array.Empty<object>());
        // Requests from the mailbox bar navigate to the profile page. See HoleProfilAsync.
        Postfach.TicketGewuenscht += id => ZeigeTicketAsync(id);
        Postfach.PostfachGewuenscht += () => ZeigePostfachAsync();
        // GetService returns null when no ILivekarte is registered, so this subscription is
        // optional.
        if (services.GetService(typeof(MibeNix.Fahrt.ILivekarte)) is MibeNix.Fahrt.ILivekarte livekartenfenster)
        {
            livekartenfenster.ShopGewuenscht += () => ZeigeShopAsync();
        }
        // Ticket replies reach the profile page only while it is current.
        fahrtdienst.Ticketantwort += id => Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            if (CurrentPage is ProfilViewModel profil) profil.ZiehNachAsync(id);
        }, System.Array.Empty<object>());
        // A reload during an active display loop is picked up by that loop. See
        // ZeigeAnkuendigungenAsync.
        fahrtdienst.AnkuendigungGeaendert += () => Application.Current?.Dispatcher.BeginInvoke(
            () => LadeAnkuendigungenAsync(), System.Array.Empty<object>());
        // The background is loaded once here. Later changes arrive through HintergrundGeaendert.
        HoleHintergrund();
        // Runs without awaiting, so the constructor returns before any dialog opens.
        _ = LadeHinweiseAsync();
    }

    /// <summary>
    /// Awaiting in sequence keeps the survey dialog back until every announcement dialog of this
    /// load has been closed.
    /// </summary>
    private async Task LadeHinweiseAsync()
    {
        await LadeAnkuendigungenAsync();
        await LadeUmfrageAsync();
    }

    /// <summary>
    /// Ist die App gerade im Vordergrund, kommt der Hinweis gleich. Steht eine andere App vor ihr, wartet der Hinweis
    /// auf die erste Gelegenheit nach vorne.
    /// </summary>
    private static Task WarteBisAppVornAsync()
    {
        // Completes at once when there is no window, it is not loaded yet, or it is already
        // active. Otherwise the task waits for the next Activated event and never completes if
        // that event never comes.
        var fenster = Application.Current?.MainWindow;
        if (fenster is null || !fenster.IsLoaded || fenster.IsActive)
        {
            return Task.CompletedTask;
        }
        // RunContinuationsAsynchronously keeps the awaiting code, which usually opens a dialog,
        // from running inside the Activated handler.
        var quelle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        EventHandler? beiVorn = null;
        beiVorn = (_, _) =>
        {
            // The handler removes itself, so the first activation completes the task and later
            // activations are not tracked.
            fenster.Activated -= beiVorn;
            quelle.TrySetResult();
        };
        fenster.Activated += beiVorn;
        return quelle.Task;
    }

    private async Task LadeUmfrageAsync()
    {
        // Only the first open survey is shown per call. An API error or an empty list shows
        // nothing.
        Umfrage[] offene;
        try
        {
            offene = await _api.OffeneUmfragenAsync();
        }
        catch (ApiException)
        {
            return;
        }
        if (offene.Length == 0)
        {
            return;
        }
        await WarteBisAppVornAsync();
        var fenster = new Umfragefenster(new UmfragefensterViewModel(_api, offene[0]));
        var haupt = Application.Current?.MainWindow;
        if (haupt is { IsLoaded: true })
        {
            fenster.Owner = haupt;
            fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        fenster.ShowDialog();
    }

    private async Task LadeAnkuendigungenAsync()
    {
        try
        {
            // The field is replaced, not merged. A loop already running reads the new array on its
            // next round, and this call then stops at the guard below.
            _ankuendigungen = await _api.AnkuendigungenAsync();
        }
        catch (ApiException)
        {
            return;
        }
        await ZeigeAnkuendigungenAsync();
    }

    /// <summary>
    /// Jede offene Meldung nacheinander zeigen. Meldungen, die zwischendurch kommen, nehmen wir gleich mit.
    /// </summary>
    private async Task ZeigeAnkuendigungenAsync()
    {
        // The flag stops a second loop from opening dialogs while one is already running.
        if (_zeigtAnkuendigungen || _ankuendigungen.Length == 0)
        {
            return;
        }
        _zeigtAnkuendigungen = true;
        var gezeigt = false;
        try
        {
            await WarteBisAppVornAsync();
            while (_ankuendigungen.Length > 0)
            {
                var erste = _ankuendigungen[0];
                gezeigt = true;
                var fenster = new Views.Ankuendigungsfenster(erste);
                var haupt = Application.Current?.MainWindow;
                if (haupt is { IsLoaded: true })
                {
                    fenster.Owner = haupt;
                    fenster.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                fenster.ShowDialog();
                // Removal goes by Id, not by index, so it also works when the array was replaced
                // while the dialog was open. Example: [A,B] with A showing, reloaded to [A,B,C];
                // after closing A it becomes [B,C].
                _ankuendigungen = _ankuendigungen.Where(a => a.Id != erste.Id).ToArray();
            }
            // The server is told once, after all announcements are closed, and only if at least
            // one was shown. Its failure is ignored.
            if (gezeigt)
            {
                try
                {
                    await _api.AnkuendigungAusgeblendetAsync();
                }
                catch (ApiException)
                {
                }
            }
        }
        finally
        {
            // The flag is reset even after an exception. Without this, no later load could show
            // announcements.
            _zeigtAnkuendigungen = false;
        }
    }

    /// <summary>Ist gerade ein eigenes Hintergrundbild gewaehlt.</summary>
    public bool ZeigeEigenenHintergrund => EigenerHintergrund is not null;

    /// <summary>
    /// Setting EigenerHintergrund also raises ZeigeEigenenHintergrund.
    /// </summary>
    private void HoleHintergrund()
    {
        Hintergrunddeckung = _einstellungen.Hintergrunddeckung;
        EigenerHintergrund = MibeNix.Services.Bildlader.Lade(_einstellungen.Hintergrundbild, 2560);
    }

    private void ZaehleAufDerOberflaeche()
    {
        // Without a running Application, the counters are fetched directly. Otherwise the fetch is
        // queued on the UI dispatcher.
        var oberflaeche = System.Windows.Application.Current;
        if (oberflaeche is null)
        {
            _ = HoleZaehlerAsync();
            return;
        }
        _ = oberflaeche.Dispatcher.BeginInvoke(() => HoleZaehlerAsync());
    }

    private void PruefeUpdateAufDerOberflaeche()
    {
        // Unlike the counters, the update check is skipped entirely when there is no Application.
        var oberflaeche = System.Windows.Application.Current;
        if (oberflaeche is null)
        {
            return;
        }
        _ = oberflaeche.Dispatcher.BeginInvoke(() => Update.PruefeAsync());
    }

    /// <summary>
    /// Order matters here: the stored session is put into the API client before the update check
    /// and telemetry maintenance start, and _updateBeimStart is set so OnSessionChanged can skip a
    /// second check right after start.
    /// </summary>
    public async Task StartAsync()
    {
        MibeNix.Aktualisierung.Neuerungenfenster.ZeigeWennNoetig(_einstellungen);
        var stored = _sessionStore.Load();
        if (stored is not null)
        {
            _api.UseSession(stored);
        }

        _updateBeimStart = DateTime.UtcNow;
        _ = Update.PruefeAsync();
        _ = _telemetriePflege.PflegeAsync();

        if (stored is not null)
        {
            _sessionState.MerkeSchluessel(stored);
            // Up to three attempts. A network-type error waits 3 s after the first attempt and 6 s
            // after the second; after the third, the loop ends.
            for (var versuch = 1; versuch <= 3; versuch++)
            {
                try
                {
                    _sessionState.Set(await _api.ResumeSessionAsync());
                    // IsStarting is cleared only after Set, so the session change is handled
                    // before the start screen goes away.
                    IsStarting = false;
                    return;
                }
                catch (ApiException ex) when (ex.Code is "unauthorized" or "forbidden")
                {
                    // Sitzung ungültig: zurück zur Anmeldung.
                    _sessionStore.Clear();
                    // Only a rejected session deletes the stored one. Network failures keep it for
                    // the next start.
                    break;
                }
                catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
                {
                    // Server nicht erreichbar (Neustart): die gemerkte Anmeldung mit kurzer Pause noch zwei Mal
                    // versuchen. Klappt es nicht, kommt die Anmeldemaske wie bisher; abmelden tut sie nicht.
                    if (versuch >= 3)
                    {
                        break;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(versuch * 3));
                }
            }
            // After failed attempts, the API client and session state forget the key, and the
            // login page follows through Set(null).
            _api.UseSession(null);
            _sessionState.MerkeSchluessel(null);
        }

        IsStarting = false;
        _sessionState.Set(null);
    }

    /// <summary>Das Konto wurde gesperrt: die Verbindung trennen, zur Anmeldung zurueck und den Grund zeigen.</summary>
    private async void WirfHinaus(string grund)
    {
        // Disconnect errors are ignored so the sign-out always goes ahead.
        try { await _fahrtdienst.TrenneAsync(); } catch { }
        _api.UseSession(null);
        _sessionState.MerkeSchluessel(null);
        _sessionStore.Clear();
        // Set(null) makes OnSessionChanged show the login page before the message appears.
        _sessionState.Set(null);
        // Den Hinweis erst zeigen, wenn das Fenster vorn ist, damit er nicht unterm Spiel liegt.
        await WarteBisAppVornAsync();
        // A null or empty reason gives the short text without a "Grund" line.
        System.Windows.MessageBox.Show(
            grund is { Length: > 0 } ? "Dein Konto wurde gesperrt.\n\nGrund: " + grund : "Dein Konto wurde gesperrt.",
            "Gesperrt", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
    }

    /// <summary>Hinweis nicht unter einem anderen Fenster zeigen, in dem man gerade selbst etwas tun will.</summary>
    protected override async Task ZeigeHinweisAsync(string titel, string text)
    {
        // Overrides the base notice so every notice waits until the app is in front.
        await WarteBisAppVornAsync();
        System.Windows.MessageBox.Show(text, titel, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    }

    /// <summary>Aus der Spedition entlassen: die Sitzung neu holen und den Grund zeigen.</summary>
    private async void AufEntlassung(string grund)
    {
        try
        {
            // The session is fetched again so the user data no longer shows the company. On
            // failure the old session stays, but the message is still shown.
            _sessionState.Set(await _api.ResumeSessionAsync());
        }
        catch
        {
        }
        await WarteBisAppVornAsync();
        System.Windows.MessageBox.Show(
            grund is { Length: > 0 } ? "Du bist nicht mehr in der Spedition.\n\nGrund: " + grund : "Du bist nicht mehr in der Spedition.",
            "Entlassen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
    }

    /// <summary>
    /// UebernimmSitzung runs before any routing, so the base class has the new user before pages
    /// change.
    /// </summary>
    private async void OnSessionChanged()
    {
        var user = _sessionState.User;
        OnPropertyChanged(nameof(Fassung));
        OnPropertyChanged(nameof(ZeigeZweitfenster));
        UebernimmSitzung(user);

        if (user is null)
        {
            CurrentPage = _services.GetRequiredService<LoginViewModel>();
            return;
        }

        // Example: a resume 20 s after the startup check is skipped because Startruhe is one
        // minute, while a session switch minutes later checks again.
        if (DateTime.UtcNow - _updateBeimStart >= Startruhe)
        {
            Update.PruefeAsync();
        }

        // During onboarding the trip service and features are not started. The method stops here.
        if (user.NeedsOnboarding)
        {
            var setup = _services.GetRequiredService<OnboardingViewModel>();
            CurrentPage = setup;
            await setup.InitializeAsync();
            return;
        }

        // Both start without awaiting, so routing continues at once.
        _ = _fahrtdienst.StarteAsync();
        _ = LadeFunktionenAsync();

        // Einen noch nicht gemeldeten Fehler beim letzten Update melden.
        var updatefehler = Updatefehler.Ungemeldet();
        if (updatefehler is not null)
        {
            _services.GetRequiredService<Fehlermelder>().Melde(new MibeNix.Contracts.Diagnose.Fehlermeldung(
                "Update", "Übernehmen", "Auf " + UpdateService.EigeneVersionText + ": " + updatefehler)
            { Art = "Update" });
        }

        // Users without a company are held at the company gate.
        if (user.CompanyId is null)
        {
            var gate = _services.GetRequiredService<CompanyGateViewModel>();
            CurrentPage = gate;
            await gate.InitializeAsync();
            return;
        }

        // Clearing CurrentPage makes SeiteStehtSchon false, so ZeigeBereich builds the page again
        // for the new company.
        if (FirmaGewechselt(user))
        {
            CurrentPage = null;
        }
        ZeigeBereich();

        // Runs without awaiting, so the application check below is not held up by the news.
        _ = ZeigeNeuigkeitEinmalAsync();

        await PruefeBewerbungAsync();
    }

    /// <summary>Das Namensfenster einer zweiten Firma oeffnen, Merkmal vorausgewaehlt.</summary>
    private async void ZeigeZweiteFirma(Firmenart art)
    {
        var gate = _services.GetRequiredService<CompanyGateViewModel>();
        gate.Nur = art;
        gate.Zurueck += () =>
        {
            CurrentPage = null;
            ZeigeBereich();
        };
        CurrentPage = gate;
        await gate.InitializeAsync();
    }

    /// <summary>Steht die Seite zum Bereich schon da, bleibt alles wie es ist.</summary>
    private bool SeiteStehtSchon() => Bereich switch
    {
        Bereich.Auftraege => CurrentPage is AuftraegeViewModel,
        Bereich.Finanzen => CurrentPage is FinanzenViewModel,
        Bereich.Spedition => CurrentPage is SpeditionViewModel,
        Bereich.Statistik => CurrentPage is StatistikViewModel,
        Bereich.Dispo => CurrentPage is DispoViewModel,
        Bereich.Savegame => CurrentPage is SavegamemanagerViewModel,
        Bereich.Profil => CurrentPage is ProfilViewModel,
        Bereich.Dashboard => CurrentPage is DashboardViewModel,
        _ => CurrentPage is FahrtViewModel
    };

    /// <summary>
    /// The counters are refreshed on every call, even when the page already stands. Bereich values
    /// without their own branch fall through to the trip page.
    /// </summary>
    protected override async void ZeigeBereich()
    {
        _ = HoleZaehlerAsync();

        if (SeiteStehtSchon())
        {
            return;
        }

        if (Bereich == Bereich.Auftraege)
        {
            var auftraege = _services.GetRequiredService<AuftraegeViewModel>();
            // CurrentPage is set before InitializeAsync, so the page shows while its data loads.
            // Savegame and Profil pages get no InitializeAsync call here.
            CurrentPage = auftraege;
            await auftraege.InitializeAsync();
            return;
        }

        if (Bereich == Bereich.Finanzen)
        {
            var finanzen = _services.GetRequiredService<FinanzenViewModel>();
            CurrentPage = finanzen;
            await finanzen.InitializeAsync();
            return;
        }

        if (Bereich == Bereich.Spedition)
        {
            var spedition = _services.GetRequiredService<SpeditionViewModel>();
            // Passes a factory, so ITakt is resolved only when the Spedition page calls it.
            spedition.ZeigeBeideFirmen(() => _services.GetRequiredService<ITakt>());
            CurrentPage = spedition;
            await spedition.InitializeAsync();
            return;
        }

        if (Bereich == Bereich.Statistik)
        {
            var statistik = _services.GetRequiredService<StatistikViewModel>();
            CurrentPage = statistik;
            await statistik.InitializeAsync();
            return;
        }

        if (Bereich == Bereich.Dispo)
        {
            var dispo = _services.GetRequiredService<DispoViewModel>();
            CurrentPage = dispo;
            await dispo.InitializeAsync();
            return;
        }

        if (Bereich == Bereich.Savegame)
        {
            CurrentPage = _services.GetRequiredService<SavegamemanagerViewModel>();
            return;
        }

        if (Bereich == Bereich.Profil)
        {
            CurrentPage = _services.GetRequiredService<ProfilViewModel>();
            return;
        }

        if (Bereich == Bereich.Dashboard)
        {
            var startseite = _services.GetRequiredService<DashboardViewModel>();
            CurrentPage = startseite;
            await startseite.InitializeAsync();
            return;
        }

        CurrentPage = _services.GetRequiredService<FahrtViewModel>();
    }

    /// <summary>
    /// Zur Profilseite wechseln und ein paar Durchläufe warten, bis sie steht.
    /// </summary>
    private async Task<ProfilViewModel?> HoleProfilAsync()
    {
        Bereich = Bereich.Profil;
        for (var versuch = 0; versuch < 20; versuch++)
        {
            if (CurrentPage is ProfilViewModel profil)
            {
                return profil;
            }
            await Task.Yield();
        }
        return CurrentPage as ProfilViewModel;
    }

    private async Task ZeigeTicketAsync(int id)
    {
        var profil = await HoleProfilAsync();
        if (profil is not null)
        {
            // Opening the ticket waits until the profile page is in place.
            await profil.ZeigeTicketAsync(id);
        }
    }

    private async Task ZeigePostfachAsync()
    {
        var profil = await HoleProfilAsync();
        if (profil is null)
        {
            return;
        }
        // A position requested by the mailbox bar is opened directly. Otherwise only the Post tab
        // is selected.
        if (Postfach.Gewuenscht is { } stelle)
        {
            profil.ZeigePostfach(stelle);
        }
        else
        {
            profil.Bereich = Profilbereich.Post;
        }
    }

    private async Task ZeigeShopAsync()
    {
        var profil = await HoleProfilAsync();
        if (profil is not null)
        {
            // Selects the Shop tab of the profile page. This is reached from the live map.
            profil.Bereich = Profilbereich.Shop;
        }
    }
}
