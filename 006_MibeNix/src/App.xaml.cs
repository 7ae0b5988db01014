/*
 * Starts the WPF application and shuts it down. `OnStartup` first sets German formatting. It then
 * handles the special launch modes (uninstall, package takeover, a second instance, redirecting to
 * another build) and builds a generic host whose container holds nearly every service. Before the
 * shell window is shown, it runs an update check that can end startup. Services are resolved only
 * after the window is shown, and resolving them creates their singletons. `OnExit` starts a
 * two-second kill watchdog, gives four farewell tasks up to 700 ms in parallel, disposes the host
 * and forces the process to end. The two exception handlers log crashes and switch to software
 * rendering when the render thread fails.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using MibeNix.Aktualisierung;
using MibeNix.Ansage;
using MibeNix.Auftraege;
using MibeNix.Auftragswache;
using MibeNix.Anmeldung;
using MibeNix.Dispo;
using MibeNix.Finanzen;
using MibeNix.Fahrt;
using MibeNix.Niederlassungen;
using MibeNix.Overlay;
using MibeNix.Profil;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.Statistik;
using MibeNix.ViewModels;
using MibeNix.Views;
using MibeNix.Uebergang;

namespace MibeNix;

public partial class App : Application
{
    /// <summary>
    /// Der Abschied läuft im Hintergrund, fertig oder nicht, nach dieser Frist geht es so oder so weiter.
    /// </summary>
    private static readonly TimeSpan Abschiedsfrist = TimeSpan.FromMilliseconds(700);

    /// <summary>
    /// Null until the host is built. `OnExit` swaps it to null atomically, so the farewell runs
    /// only once, and the window's Closing handler checks it before use.
    /// </summary>
    private Microsoft.Extensions.Hosting.IHost? _host;
    /// <summary>
    /// Created only after the single-instance check. The same object is registered in the
    /// container, so the app and all services share it. The crash handlers may run before it
    /// exists, which is why they null-check it.
    /// </summary>
    private Einstellungen? _einstellungen;

    /// <summary>
    /// Because this is `async void`, each await hands control back to the dispatcher. An exception
    /// after the first await reaches `OnUnhandledException` rather than the caller. The steps below
    /// depend on their order.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        Uebersetzung.StarteStaedte();

        // Runs before any window or service exists, so every thread and every binding created
        // later picks up the German culture.
        SetzeDeutscheFormate();

        // Der Selbstaufräumer kommt vor dem Einmalstart und vor jedem Zeichnen.
        if (e.Args.Contains("--uninstall", StringComparer.OrdinalIgnoreCase))
        {
            // Passes whether `--elevated` was also given. The app then ends without building the
            // host or showing a window.
            Uninstaller.Run(e.Args.Contains("--elevated", StringComparer.OrdinalIgnoreCase));
            Shutdown();
            return;
        }

        // Übernahmelauf vor dem Einmalstart: den Vorgänger soll der Lauf selbst beenden, sonst kommt er nie an die Reihe.
        var uebernahmeauftrag = Paketuebernahme.Lies(e.Args);
        // A null result means the arguments carry no takeover order, and normal startup continues.
        if (uebernahmeauftrag is not null)
        {
            // With explicit shutdown, closing a window during the takeover does not end the
            // process. The exit code returned by the takeover becomes the process exit code.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            if (uebernahmeauftrag.Fenster)
                Shutdown(await Uebernahmelauf.FuehreAsync(uebernahmeauftrag));
            else
                Shutdown(Paketuebernahme.Fuehre(uebernahmeauftrag));
            return;
        }

        // The second-window flag is read before the single-instance check. `Zweitfenster.An` later
        // decides which background services are started.
        Zweitfenster.LiesAus(e.Args);
        if (!Einmalstart.SindWirDieErsten())
        {
            // Klick aufs Symbol statt auf den Auftragszettel: statt einer zweiten App öffnet sich die laufende nach vorn.
            Einmalstart.HoleAndereNachVorn();
            Shutdown();
            return;
        }

        // Reste aus abgestellten Überholungen kommen erst nach dem Einmalstart weg.
        Zwischenlager.RaeumeAuf();

        // From here on, closing the main window ends the application.
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        _einstellungen = new Einstellungen();
        // Passes this build's version together with the installed state stored in the settings.
        Zwischenlager.RaeumeVorratAuf(UpdateService.EigeneVersion, _einstellungen.InstallierterStand);
        // Set before any window is created, so every window this process draws uses software
        // rendering.
        if (_einstellungen.Softwarerendering)
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;

        // A non-null result is a path to open instead of continuing here. The single-instance
        // claim is released first so that the started process can take it.
        var haltepunkte = UpdateService.Umleitung(_einstellungen.Vorabversionen);
        if (haltepunkte is not null)
        {
            Einmalstart.GibFrei();
            try
            {
                // With `UseShellExecute` set, the OS opens the path with its associated handler
                // instead of treating it as a raw executable.
                Process.Start(new ProcessStartInfo(haltepunkte) { UseShellExecute = true });
                Shutdown();
                return;
            }
            catch (Exception fehler) when (fehler is System.ComponentModel.Win32Exception or IOException)
            {
                // The start failed, so the claim is retaken. If another instance grabbed it in the
                // meantime, this one quits; otherwise startup continues here.
                if (!Einmalstart.SindWirDieErsten())
                {
                    Shutdown();
                    return;
                }
                // Ein vor der Einmalliste abgestelltes Verknüpfungsziel läuft nicht mehr und sperrt keine zweite App: dann tut die hier das Öffnungsgeschäft.
            }
        }

        // Das Symbol auf den Arbeitsplätzen zeigt an die Exe, die laufende Fassung, nicht auf den Vorrat.
        if (UpdateService.StehtInEinerInstallation()
            && UpdateService.LaeuftInDerBeta() == _einstellungen.Vorabversionen
            && Environment.ProcessPath is { Length: > 0 } ausfuehrbareDatei)
            Verknuepfungen.ZeigeHierher(ausfuehrbareDatei);

        // Unlike the retargeting above, the icons are refreshed for any installation, whether or
        // not the beta channel matches the setting.
        if (UpdateService.StehtInEinerInstallation())
            Verknuepfungen.SymboleAuffrischen();

        // These handlers are registered before the host is built, so failures while constructing
        // services are logged as well.
        DispatcherUnhandledException += OnUnhandledException;
        AppDomain.CurrentDomain.UnhandledException += OnDomainException;
        // Records where each exception was first thrown, including exceptions that are caught
        // later.
        AppDomain.CurrentDomain.FirstChanceException += (_, fehler) => Absturzprotokoll.MerkeErsteStelle(fehler.Exception);

        _host = Microsoft.Extensions.Hosting.Host
            .CreateDefaultBuilder()
            .ConfigureLogging(protokoll =>
            {
                // Anfrage und Antwort je Stück brächten das Protokoll zum Überlaufen: davon bleiben nur Warnungen.
                protokoll.AddFilter("System.Net.Http.HttpClient", LogLevel.Warning);
                // The host's own lifetime messages are cut down to warnings as well.
                protokoll.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Warning);
            })
            .ConfigureServices(services =>
            {
                // A named client. The name is what `ApiClient` resolves it by, and the client is
                // configured through `Webzugang.MitEntpacken`.
                Webzugang.MitEntpacken(services.AddHttpClient("ApiClient"));
                services.AddSingleton<ApiClient>();
                services.AddSingleton<SessionStore>();
                services.AddSingleton<SessionState>();
                services.AddSingleton<SteamLoginFlow>();
                services.AddSingleton<TelemetrieDienst>();
                services.AddTransient<Services.ITakt, WpfTakt>();
                services.AddSingleton<TelemetrieLeser>();
                services.AddSingleton<Lageleser>();
                // Registers the existing instance, so the container never creates a second
                // settings object.
                services.AddSingleton(_einstellungen);
                // The same settings instance also serves as the map-choice store.
                services.AddSingleton<IKartenwahlablage>(_einstellungen);
                services.AddSingleton<Meldungsdienst>();
                services.AddSingleton<Fehlermelder>();
                services.AddSingleton<SpielStarter>();
                services.AddSingleton<TelemetriePlugin>();
                services.AddSingleton<TelemetriePflege>();
                services.AddSingleton<Discordpraesenz>();
                Webzugang.MitEntpacken(services.AddHttpClient("Kartendienst"));
                services.AddSingleton<Kartendienst>();
                services.AddSingleton<IKartenquelle, Kartenquelle>();
                services.AddSingleton<UpdateService>();
                services.AddSingleton<UpdateViewModel>();
                services.AddSingleton<Kanalwechsel>();
                services.AddSingleton<ZielViewModel>();
                services.AddSingleton<PausenleisteViewModel>();
                services.AddSingleton<ISignalton, Signaltongeber>();
                services.AddSingleton<PostfachViewModel>();
                services.AddSingleton<ShellViewModel>();
                services.AddTransient<LoginViewModel>();
                services.AddTransient<OnboardingViewModel>();
                services.AddTransient<CompanyGateViewModel>();
                services.AddSingleton<FahrtViewModel>();
                services.AddSingleton<ILivekartenfenster, WpfLivekartenfenster>();
                services.AddSingleton<ILivekarte, Livekartenanschluss>();
                services.AddSingleton<DashboardViewModel>();
                // Dieselbe Telemetriequelle dient der Fahrt und den Niederlassungen.
                services.AddSingleton<Telemetriequelle>();
                // These forwarding factories hand out the one `Telemetriequelle` singleton.
                // Registering each interface with the class type would create separate instances.
                services.AddSingleton<ITelemetriequelle>(dienste => dienste.GetRequiredService<Telemetriequelle>());
                services.AddSingleton<IGefahrenerLkw>(dienste => dienste.GetRequiredService<Telemetriequelle>());
                services.AddSingleton<ISpielstart, Spielstart>();
                services.AddSingleton<IFahrtsitzung, Fahrtsitzung>();
                // Both registrations are kept. A single `IFahrerquelle` resolves to the last one,
                // `AlteFahrerquelle`, while `IEnumerable<IFahrerquelle>` yields both in this
                // order.
                services.AddSingleton<IFahrerquelle, NeueFahrerquelle>();
                services.AddSingleton<IFahrerquelle, AlteFahrerquelle>();
                services.AddSingleton<IDashboardquelle, Dashboardquelle>();
                services.AddSingleton<IFahrtfensterlage, Fahrtfensterlage>();
                services.AddSingleton<IAuftragssteuerung, Auftragssteuerung>();
                services.AddSingleton<IAntiAfkstand, AntiAfkstand>();
                services.AddSingleton<Etappenwache>();
                services.AddSingleton<IDispoplanquelle, Dispoplanquelle>();
                services.AddSingleton<IAuftragsoberflaeche, Auftragsoberflaeche>();
                services.AddTransient<AuftraegeViewModel>();
                services.AddTransient<FinanzenViewModel>();
                // Profile settings resolve to the same shared `Einstellungen` instance.
                services.AddSingleton<IProfileinstellungen>(anbieter => anbieter.GetRequiredService<Einstellungen>());
                services.AddSingleton<WpfProfil>();
                // One `WpfProfil` instance serves both profile interfaces.
                services.AddSingleton<IProfilanschluss>(anbieter => anbieter.GetRequiredService<WpfProfil>());
                services.AddSingleton<IProfiloberflaeche>(anbieter => anbieter.GetRequiredService<WpfProfil>());
                services.AddTransient<ProfilViewModel>();
                services.AddTransient<StatistikViewModel>();
                services.AddTransient<DispoViewModel>();
                services.AddTransient<SavegamemanagerViewModel>();
                services.AddTransient<SpeditionViewModel>();
                services.AddSingleton<IAdminoberflaeche, WpfAdminoberflaeche>();
                services.AddTransient<AdminpanelViewModel>();
                services.AddSingleton<INiederlassungsdienst, Niederlassungsdienst>();
                services.AddSingleton<INiederlassungsrechte, Niederlassungsrechte>();
                services.AddSingleton<INiederlassungsmeldung, Niederlassungsmeldung>();
                // A static hook assigned while services are being configured. It is not a
                // container registration.
                Fahrzeugbildsuche.LadeVorAsync = Fahrzeugbildwahl.LadeVorAsync;
                services.AddTransient<NiederlassungenViewModel>();
                // The forward is transient, so each resolve of `IStandortseite` builds a new
                // `NiederlassungenViewModel`.
                services.AddTransient<IStandortseite>(dienste => dienste.GetRequiredService<NiederlassungenViewModel>());
                services.AddSingleton<IZwischenablage, Zwischenablage>();
                services.AddSingleton<AltBruecke>();
                services.AddSingleton<Fahrtdienst>();
                services.AddSingleton<AntiAfk>();
                services.AddSingleton<IAuftragsbuch, Auftragsbuch>();
                services.AddSingleton<IAuftragssitzung, Auftragssitzung>();
                services.AddSingleton<Spielspeicherung>();
                services.AddSingleton<Spielstandleger>();
                services.AddSingleton<ISpielstandleger, Spielstandanschluss>();
                services.AddSingleton<ILinienleger, Linienanschluss>();
                services.AddSingleton<INavi, Navianschluss>();
                services.AddSingleton<Ereignismelder>();
                services.AddSingleton<Fahrtwaechter>();
                services.AddSingleton<IFahrzeugeinblendung, OverlayFahrzeugeinblendung>();
                services.AddSingleton<Fahrzeugwaechter>();
                // Breakdown help is answered by the same `Fahrzeugwaechter` singleton.
                services.AddSingleton<IPannenhilfe>(sp => sp.GetRequiredService<Fahrzeugwaechter>());
                services.AddSingleton<Auftragswaechter>();
                services.AddSingleton<Botmelder>();
                services.AddSingleton<Tastenmesser>();
                services.AddSingleton<IAnsageregeln, Ansageregeln>();
                services.AddSingleton<Ansager>();
                services.AddSingleton<IOverlayregeln, Overlayregeln>();
                services.AddSingleton<Overlaydienst>();
                services.AddSingleton<Fahrtoverlaydienst>();
                services.AddSingleton<Streckensammler>();
                services.AddSingleton<Auftragsaufnahme>();
            })
            .Build();

        await _host.StartAsync();
        // While the update check runs, closing any window it shows does not end the app.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // When this returns true, startup stops here without a main window. The process then lives
        // until something calls `Shutdown` explicitly.
        if (await _host.Services.GetRequiredService<UpdateViewModel>().AktualisiereBeimStartAsync())
            return;

        // Normal mode again: closing the shell window ends the app.
        ShutdownMode = ShutdownMode.OnMainWindowClose;

        var shellViewModel = _host.Services.GetRequiredService<ShellViewModel>();
        // `_einstellungen` was set earlier in this method, so the null-forgiving operator holds
        // here.
        var window = new ShellWindow(_einstellungen!) { DataContext = shellViewModel };
        window.Meldungen.Haenge(_host.Services.GetRequiredService<Meldungsdienst>());
        // Window placement memory is attached before `Show`, so it can take effect before the
        // window appears.
        Fenstergedaechtnis.Haenge(window, _einstellungen!);
        MainWindow = window;
        // The disconnect tasks are started but not awaited, and the window is hidden at once.
        // `OnExit` later waits a bounded time for the same disconnects.
        window.Closing += (_, _) =>
        {
            // `OnExit` may already have cleared the host.
            if (_host is null) return;
            _host.Services.GetRequiredService<Fahrtdienst>().TrenneAsync();
            _host.Services.GetRequiredService<AltBruecke>().TrenneAsync();
            window.Visibility = Visibility.Collapsed;
        };
        window.Show();

        // Nach dem Zeigen: der Präsenzkanal drängt sich nie vor das Fenster.
        _host.Services.GetRequiredService<Discordpraesenz>().Starte();
        // Does nothing unless the app was started in second-window mode.
        BewacheZweitfenster();

        // Only the primary window reads telemetry. Resolving a singleton constructs it, so the
        // calls whose results are discarded exist to create the watchers now.
        if (!Zweitfenster.An)
        {
            // The static value is copied before the reader starts.
            TelemetrieLeser.FremdePluginsImLaufendenSpiel = TelemetriePlugin.FremdePluginsImLaufendenSpiel;
            _host.Services.GetRequiredService<TelemetrieLeser>().Starte();
            _host.Services.GetRequiredService<Lageleser>().Starte();
            _host.Services.GetRequiredService<AntiAfk>();
            _host.Services.GetRequiredService<Auftragsaufnahme>();
            _host.Services.GetRequiredService<Ereignismelder>();
            _host.Services.GetRequiredService<Fahrtwaechter>();
            _host.Services.GetRequiredService<Fahrzeugwaechter>();
            _host.Services.GetRequiredService<Tastenmesser>();
            _host.Services.GetRequiredService<Botmelder>();
            _host.Services.GetRequiredService<Overlaydienst>();
            _host.Services.GetRequiredService<Fahrtoverlaydienst>();
            _host.Services.GetRequiredService<Ansager>();
            // The save repair runs on the thread pool and is not awaited.
            Task.Run(_host.Services.GetRequiredService<Spielstandleger>().Repariere);
        }

        var kartendienst = _host.Services.GetRequiredService<Kartendienst>();
        MibeNix.Auftraege.Spielkarte.Dienst = kartendienst;
        // The lambdas resolve `ApiClient` on each call instead of capturing an instance.
        MibeNix.Auftraege.Spielkarte.LetzteOrte = () => _host!.Services.GetRequiredService<ApiClient>().LetzteOrteAsync();
        MibeNix.Auftraege.Spielkarte.Niederlassungen = () => _host!.Services.GetRequiredService<ApiClient>().KartenniederlassungenAsync();
        MibeNix.Auftraege.Spielkarte.Fahrten = _host.Services.GetRequiredService<Fahrtdienst>();
        MibeNix.Auftraege.Spielkarte.Eigene = _host.Services.GetRequiredService<Lageleser>();
        MibeNix.Auftraege.Spielkarte.Melder = _host.Services.GetRequiredService<Fehlermelder>().Melde;
        // The map service is registered and preloading begins before the shell's own start is
        // awaited.
        kartendienst.MeldeDichAn();
        kartendienst.LadeImVoraus();

        await shellViewModel.StartAsync();
        // Legacy cleanup runs on the thread pool and is never awaited.
        Task.Run(LegacyCleanup.Run);
    }
    /// <summary>
    /// Only in second-window mode: on every session change, a loaded user whose `Zweitfenster` is
    /// false gets a notice and the app shuts down. While `User` is null the pattern does not match,
    /// and nothing happens.
    /// </summary>
    private void BewacheZweitfenster()
    {
        if (!Zweitfenster.An || _host is null)
            return;
        var sitzung = _host.Services.GetRequiredService<SessionState>();
        sitzung.Changed += () =>
        {
            if (sitzung.User is { Zweitfenster: false })
            {
                MessageBox.Show(
                    "Für dieses Konto ist das zweite Fenster nicht freigeschaltet. Frag im Discord danach, es wird einzeln vergeben.",
                    "Zweites Fenster", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
            }
        };
    }
    /// <summary>
    /// The watchdog starts first, so the process dies at most two seconds later even if a farewell
    /// hangs. The host is taken only once. The disconnects, the job pause and the host stop run in
    /// parallel, and the whole wait is capped at 700 ms. `Environment.Exit` then ends the process
    /// with the exit code, even if foreground threads remain.
    /// </summary>
    protected override void OnExit(ExitEventArgs e)
    {
        StelleSicherDassEsEndet();
        if (Interlocked.Exchange(ref _host, null) is { } host)
        {
            try
            {
                // `Task.Run` starts the calls on the thread pool, so their continuations do not
                // queue to the UI thread that `Wait` is blocking. `Wait` returns false on timeout,
                // and shutdown continues either way.
                Task.Run(() => Task.WhenAll(
                    Verabschiede(host.Services.GetRequiredService<MibeNix.Auftragswache.Auftragswaechter>().PausiereBeimBeendenAsync),
                    Verabschiede(host.Services.GetRequiredService<AltBruecke>().TrenneAsync),
                    Verabschiede(host.Services.GetRequiredService<Fahrtdienst>().TrenneAsync),
                    Verabschiede(() => host.StopAsync()))).Wait(Abschiedsfrist);
            }
            catch { }
            // Disposal errors are swallowed so that the claim release and exit still happen.
            try { host.Dispose(); } catch { }
        }
        Einmalstart.GibFrei();
        base.OnExit(e);

        Environment.Exit(e.ApplicationExitCode);
    }

    /// <summary>
    /// `WaitAsync` stops waiting after 700 ms, but the underlying task keeps running. Every
    /// exception, including the timeout, is swallowed, so one failing step never faults the
    /// `WhenAll`.
    /// </summary>
    private static async Task Verabschiede(Func<Task> tue)
    {
        try { await tue().WaitAsync(Abschiedsfrist); }
        catch { }
    }

    /// <summary>
    /// The background thread sleeps for `Notbremse` (2 s) and then kills its own process.
    /// `IsBackground` keeps the watchdog itself from holding the process open.
    /// </summary>
    private static void StelleSicherDassEsEndet()
    {
        new Thread(() =>
        {
            Thread.Sleep(Notbremse);
            try { Process.GetCurrentProcess().Kill(); } catch { }
        })
        { IsBackground = true, Name = "Abschiedswache" }.Start();
    }
    private static readonly TimeSpan Notbremse = TimeSpan.FromSeconds(2);
    /// <summary>
    /// `unchecked` is needed because 0x88980406 exceeds `int.MaxValue`. The value is compared with
    /// `Exception.HResult`, which is a signed int.
    /// </summary>
    private const int UceRenderThreadFailure = unchecked((int)0x88980406);

    /// <summary>
    /// Sets the culture as the default for new threads and for the current thread. The metadata
    /// override makes WPF bindings format with German rules instead of WPF's default language.
    /// `OverrideMetadata` may be called only once per type, so this method must run once.
    /// </summary>
    private static void SetzeDeutscheFormate()
    {
        var kultur = new CultureInfo("de-DE");
        CultureInfo.DefaultThreadCurrentCulture = kultur;
        CultureInfo.DefaultThreadCurrentUICulture = kultur;
        Thread.CurrentThread.CurrentCulture = kultur;
        Thread.CurrentThread.CurrentUICulture = kultur;
        FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(kultur.IetfLanguageTag)));
    }

    /// <summary>
    /// Logs first, then separates render-thread failures from other errors. Setting `e.Handled`
    /// keeps the app running in both branches.
    /// </summary>
    private void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        Absturzprotokoll.Schreibe("Oberflaechenfaden", e.Exception);

        // Reißt der Render-Faden, zeichnet die App nach einem Neustart über den sicheren Weg.
        if (IstRenderThreadTod(e.Exception))
        {
            // Read before `SichereSoftwarerendering` changes the setting. This lets the message
            // tell whether software rendering was already on when the crash happened.
            var mitSicherung = _einstellungen?.Softwarerendering ?? false;
            SichereSoftwarerendering();
            var neu = MessageBox.Show(
                (mitSicherung
                    ? "Die Grafikdarstellung ist abgestürzt, obwohl die App schon über den sicheren Weg zeichnet. Das liegt am Grafiktreiber. Bitte installiere den neuesten Treiber deiner Grafikkarte.\n\n" +
                      "Die App startet sich jetzt neu, auch die Karte zeichnet dann ohne Grafikkarte. "
                    : "Die Grafikdarstellung ist abgestürzt. Das kommt von der Grafikkarte, einem Overlay oder der Karte.\n\n" +
                      "Die App startet sich jetzt neu und zeichnet dann über den sicheren Weg. ") +
                "Deine laufende Fahrt bleibt erhalten.\n\n" +
                "Jetzt neu starten?",
                "Grafik abgestürzt", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            e.Handled = true;
            // Only an explicit yes restarts. Otherwise the app carries on with software rendering
            // set for the current process.
            if (neu == MessageBoxResult.Yes)
                StarteNeu();
            return;
        }

        // Any other UI-thread error shows only its message, and the app continues.
        MessageBox.Show(e.Exception.Message, "Es ist ein Fehler aufgetreten", MessageBoxButton.OK, MessageBoxImage.Warning);
        e.Handled = true;
    }

    /// <summary>
    /// Exceptions from other threads cannot be handled here, and the process ends anyway. This
    /// handler only logs and, for a render failure, stores software rendering for the next start.
    /// </summary>
    private void OnDomainException(object sender, UnhandledExceptionEventArgs e)
    {
        if (e.ExceptionObject is Exception ausnahme)
        {
            Absturzprotokoll.Schreibe("Anderer Faden, Prozess beendet sich", ausnahme);
            if (IstRenderThreadTod(ausnahme))
                SichereSoftwarerendering();
        }
    }

    /// <summary>
    /// The claim is released before the new process is opened with the executable's folder as its
    /// working directory. IO and invalid-operation failures are ignored, and the current instance
    /// shuts down in every case.
    /// </summary>
    private void StarteNeu()
    {
        try
        {
            if (Environment.ProcessPath is { Length: > 0 } deployed)
            {
                // The single-instance claim is released first so the new instance can take it.
                Einmalstart.GibFrei();
                Normalstart.Oeffne(deployed, Path.GetDirectoryName(deployed));
            }
        }
        catch (Exception fehler) when (fehler is IOException or InvalidOperationException)
        {
        }

        Shutdown();
    }

    /// <summary>
    /// If the settings were not loaded yet, a fresh `Einstellungen` object stores the flag. Any
    /// failure is swallowed.
    /// </summary>
    private void SichereSoftwarerendering()
    {
        try
        {
            (_einstellungen ?? new Einstellungen()).SoftwarerenderingMerken();
            RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }
        catch
        {
            // Schlägt das eigene Hinterlegen fehl, geht die App trotzdem weiter.
        }
    }

    /// <summary>
    /// Walks the `InnerException` chain and matches on the `HResult` or on the text in the message,
    /// ignoring case. Example: a wrapper whose inner exception has `HResult` 0x88980406 returns
    /// true on the second pass. The loop ends with false once `InnerException` is null.
    /// </summary>
    private static bool IstRenderThreadTod(System.Exception ex)
    {
        for (var aktuell = ex; aktuell != null; aktuell = aktuell.InnerException)
        {
            if (aktuell.HResult == UceRenderThreadFailure)
                return true;
            if (aktuell.Message.Contains("UCEERR_RENDERTHREADFAILURE", StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }
}
