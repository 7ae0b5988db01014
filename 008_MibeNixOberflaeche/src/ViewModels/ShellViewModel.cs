using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Anmeldung;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Fahrt;
using MibeNix.Oberflaeche.Bereiche;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MibeNix.Oberflaeche.ViewModels;

/// <summary>
/// Das Hauptfenster: zeigt je nach Sitzung den Anmelde-Ablauf oder den gewählten Bereich.
/// </summary>
public sealed partial class ShellViewModel : Shellgrundlage
{
    private readonly IServiceProvider _dienste;
    private readonly Sitzungsablage _ablage;
    private readonly Fahrtdienst _fahrtdienst;
    private readonly IHinweisgeber _hinweis;
    private readonly Macupdate _macupdate;
    private readonly MacProfileinstellungen _profil;
    private readonly IReadOnlyList<Seite> _seiten;
    private readonly IReadOnlyList<Fenster> _fenster;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ZeigeMacupdate))]
    private Macupdate.Macfassung? _macupdateFassung;

    [ObservableProperty]
    private bool _macupdateLaeuft;

    private bool _zeigtAnkuendigungen;
    private Enum? _gezeigt;
    /// <summary>
    /// The context is captured when the object is created. If it is null, AufOberflaeche runs each
    /// step inline on the calling thread instead of posting it.
    /// </summary>
    private readonly SynchronizationContext? _oberflaeche = SynchronizationContext.Current;

    [ObservableProperty]
    private string _macupdateText = Uebersetzung.Text("Eine neue Mac-Fassung ist da.");

    private Ankuendigung[] _ankuendigungen = [];

    public ShellViewModel(IServiceProvider dienste, ApiClient api, Sitzungsablage ablage,
        SessionState sitzung, Fahrtdienst fahrtdienst, IHinweisgeber hinweis,
        Macupdate macupdate, MacProfileinstellungen profil, ZielViewModel ziel,
        PostfachViewModel postfach, IEnumerable<Seite> seiten, IEnumerable<Fenster> fenster)
        : base(api, sitzung)
    {
        _dienste = dienste;
        _ablage = ablage;
        _fahrtdienst = fahrtdienst;
        _hinweis = hinweis;
        _macupdate = macupdate;
        _profil = profil;
        // Änderungen im Profil ziehen die Deko und den Hintergrund nach.
        _profil.Geaendert += () =>
        {
            OnPropertyChanged(nameof(ZeigeHalloween));
            OnPropertyChanged(nameof(ZeigeWeihnachten));
            OnPropertyChanged(nameof(EigenerHintergrund));
            OnPropertyChanged(nameof(ZeigeEigenenHintergrund));
            OnPropertyChanged(nameof(Hintergrunddeckung));
        };
        // Both collections are copied once, so later lookups do not enumerate the container's
        // sequence again.
        _seiten = [.. seiten];
        _fenster = [.. fenster];

        Ziel = ziel;
        Postfach = postfach;
        // Die Pausenleiste ist nicht in jedem Aufbau eingerichtet.
        Pausen = dienste.GetService<PausenleisteViewModel>();
        // Wird die Fahrt abgetrennt, merkt sich das die Shell.
        if (dienste.GetService<FahrtViewModel>() is { } fahrt)
            fahrt.PropertyChanged += (_, e) =>
            {
                // Only changes to Abgetrennt are copied over.
                if (e.PropertyName == nameof(FahrtViewModel.Abgetrennt))
                    FahrtAbgetrennt = fahrt.Abgetrennt;
            };

        _sessionState.Changed += AufSitzung;
        _sessionState.ZweiteFirmaGewuenscht += art => AufOberflaeche(() => ZeigeZweiteFirma(art));

        // Die Ereignisse des Fahrtdienstes laufen auf dem Oberflächenfaden.
        fahrtdienst.Rausgeworfen += grund => AufOberflaeche(() => WirfHinaus(grund));
        fahrtdienst.Entlassen += grund => AufOberflaeche(() => AufEntlassung(grund));
        fahrtdienst.BewerbungEingegangen += (_, _) => AufOberflaeche(() => _ = HoleZaehlerAsync());
        fahrtdienst.ZaehlerGeaendert += () => AufOberflaeche(() => _ = HoleZaehlerAsync());
        // Funktionen wurden freigegeben oder entzogen.
        fahrtdienst.OverlaystandGeaendert += () => AufOberflaeche(() => _ = LadeFunktionenAsync());
        // Der Eingang wurde geschlossen oder wieder geöffnet.
        fahrtdienst.EingangGeaendert += () => AufOberflaeche(() => _ = HoleEingangAsync());
        fahrtdienst.RechteGeaendert += () => AufOberflaeche(() => _ = HoleRechteAsync());
        fahrtdienst.BewerbungsgespraechGeaendert += bewerbung =>
            AufOberflaeche(() =>
            {
                if (CurrentPage is ISpeditionsseite akte)
                    akte.BewerbungNachschub(bewerbung);
            });
        fahrtdienst.PartnergespraechGeaendert += partnerschaft =>
            AufOberflaeche(() =>
            {
                if (CurrentPage is ISpeditionsseite akte)
                    akte.PartnerNachschub(partnerschaft);
            });
        fahrtdienst.GeteiltGeaendert += () =>
            AufOberflaeche(() =>
            {
                if (CurrentPage is ISpeditionsseite akte)
                    akte.GeteiltNachschub();
            });
        // Ein Logo wurde freigegeben oder entfernt; die offene Speditionsseite malt den Ausweis neu.
        fahrtdienst.LogoGeaendert += (firma, logo, _) =>
            AufOberflaeche(() =>
            {
                if (CurrentPage is SpeditionViewModel spedition)
                    spedition.AufLogo(firma, logo);
            });
        // Auf ein Ticket wurde geantwortet; die offene Profilseite zieht nach.
        fahrtdienst.Ticketantwort += id =>
            AufOberflaeche(() =>
            {
                if (CurrentPage is IProfilseite profil)
                    _ = profil.ZiehNachAsync(id);
            });
        fahrtdienst.AnkuendigungGeaendert += () => AufOberflaeche(() => _ = LadeAnkuendigungenAsync());
        fahrtdienst.UpdateBereit += () => AufOberflaeche(() => _ = PruefeMacupdateAsync());

        // Aus dem Postfach geht es zum Ticket oder auf die Postseite.
        Postfach.TicketGewuenscht += id => _ = ZeigeTicketAsync(id);
        Postfach.PostfachGewuenscht += () => _ = ZeigePostfachAsync();

        // Die Livekarte wünscht den Shop.
        if (dienste.GetService(typeof(ILivekarte)) is ILivekarte karte)
            karte.ShopGewuenscht += () => _ = ZeigeShopAsync();
    }

    public ZielViewModel Ziel { get; }
    public PostfachViewModel Postfach { get; }

    /// <summary>
    /// Die Pausenleiste, falls sie eingerichtet ist.
    /// </summary>
    public PausenleisteViewModel? Pausen { get; }

    /// <summary>
    /// Die Fassung in der Leiste unten.
    /// </summary>
    public string Fassung => Fassungstext.Jetzt;

    /// <summary>
    /// Die Werkzeugknöpfe bleiben ausgeblendet.
    /// </summary>
    public bool ZeigeWerkzeuge => false;

    /// <summary>
    /// Das eigene Hintergrundbild aus dem Profil.
    /// </summary>
    public string? EigenerHintergrund => _profil.Hintergrundbild;
    public bool ZeigeEigenenHintergrund => _profil.Hintergrundbild is not null;
    public double Hintergrunddeckung => _profil.Hintergrunddeckung;

    public bool ZeigeHalloween => IstFreigegeben("HalloweenDeko") && _profil.Eventdeko;
    public bool ZeigeWeihnachten => IstFreigegeben("WeihnachtsDeko") && _profil.Eventdeko;
    /// <summary>
    /// This setting decides whether update checks include pre-release versions.
    /// </summary>
    protected override bool NimmtVorabversionen => _profil.Vorabversionen;

    protected override void NachFunktionen()
    {
        OnPropertyChanged(nameof(ZeigeHalloween));
        OnPropertyChanged(nameof(ZeigeWeihnachten));
    }

    /// <summary>
    /// Führt einen Schritt auf dem Oberflächenfaden aus; ohne Oberfläche sofort.
    /// </summary>
    private void AufOberflaeche(Action schritt)
    {
        if (_oberflaeche is null)
        {
            schritt();
            return;
        }
        // Post queues the step and returns at once. Events from the ride service therefore never
        // run page code on their own thread.
        _oberflaeche.Post(_ => schritt(), null);
    }

    [RelayCommand]
    private void OeffneAdminpanel()
    {
        MenueOffen = false;
        if (!ZeigeAdminpanel)
            return;
        _ = ZeigeFensterAsync(Fensterart.Adminpanel, null);
    }

    [RelayCommand]
    private void OeffneRechtevorschau()
    {
    }

    [RelayCommand]
    private void OeffneNeuigkeiten()
    {
        MenueOffen = false;
        _ = _hinweis.ZeigeNeuigkeitAsync(new NeuigkeitViewModel());
    }

    protected override async Task ZeigeSpeditionXpAsync(Firmenart? art)
    {
        SpeditionsxpfensterViewModel vm = new(_api, _sessionState, art);
        // Loading starts without being awaited, so the window opens at once and fills in when the
        // data arrives.
        _ = vm.LadeAsync();
        await ZeigeFensterAsync(Fensterart.Speditionsxp, vm);
    }

    [RelayCommand]
    private async Task OeffneAdventskalenderAsync()
    {
        MenueOffen = false;
        // If loading fails with an API error, the calendar is not opened at all.
        try
        {
            await Advent.LadeAsync();
        }
        catch (ApiException)
        {
            return;
        }
        await _hinweis.ZeigeAdventskalenderAsync(Advent);
    }

    /// <summary>
    /// Neuigkeiten: Das Video wird genau einmal automatisch gezeigt.
    /// </summary>
    private async Task ZeigeNeuigkeitEinmalAsync()
    {
        // This marker is set before the window appears, so the video is shown only once even if
        // showing it fails or the app closes. Changing the string shows it once more to everyone.
        if (_profil.NeuigkeitGesehen == "handy-app-video-2")
            return;
        _profil.NeuigkeitGesehen = "handy-app-video-2";
        // Erst warten, bis das Fenster vorn ist.
        await _hinweis.WarteBisVornAsync();
        await _hinweis.ZeigeNeuigkeitAsync(new NeuigkeitViewModel());
    }

    /// <summary>
    /// Zeigt ein Fenster aus der Sammlung; steht die Art dort nicht, erklärt ein
    /// Hinweis, dass es kommt.
    /// </summary>
    private async Task ZeigeFensterAsync(Fensterart art, object? inhalt)
    {
        // Only the first window of this kind is used. If there is none, a "coming soon" notice
        // appears instead.
        Fenster? fenster = _fenster.FirstOrDefault(fenster => fenster.Art == art);
        if (fenster is not null)
        {
            await fenster.Zeige(_dienste, inhalt);
            return;
        }
        await _hinweis.ZeigeAsync("MibeNix", Uebersetzung.Text("Kommt in Kürze."));
    }

    // --- Mac-Update ---

    public bool ZeigeMacupdate => MacupdateFassung is not null;

    private async Task PruefeMacupdateAsync()
    {
        // While an install is running, no new check replaces the version being installed.
        if (MacupdateLaeuft)
            return;
        Macupdate.Macfassung? neu = await _macupdate.NeuereFassungAsync(default);
        if (neu is not null)
            MacupdateFassung = neu;
    }

    [RelayCommand]
    private async Task LadeMacupdateAsync()
    {
        Macupdate.Macfassung? fassung = MacupdateFassung;
        if (fassung is null || MacupdateLaeuft)
            return;
        MacupdateLaeuft = true;
        // The progress fraction is formatted with P0, so 0.42 shows as 42 %.
        Progress<double> fortschritt = new(anteil => MacupdateText = Uebersetzung.Text("Das Update wird geladen, {0:P0}.", anteil));
        // After a successful install, the running app shuts down so the new version can take over.
        // The state below is left untouched, because the process ends.
        if (await _macupdate.SpieleEinAsync(fassung, fortschritt, default))
        {
            // Eingespielt: die laufende Fassung beenden.
            if (Avalonia.Application.Current?.ApplicationLifetime is
                    Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime klassisch)
                klassisch.Shutdown();
            return;
        }
        // The button and text are reset before the download link opens, so the user can try again.
        MacupdateLaeuft = false;
        MacupdateText = Uebersetzung.Text("Eine neue Mac-Fassung ist da.");
        // Einspielen ging nicht: den Download über den Link öffnen.
        try
        {
            // The URL goes through ArgumentList as a single argument, so characters in it are not
            // split or read by a shell.
            Process.Start(new ProcessStartInfo("open") { UseShellExecute = false, ArgumentList = { fassung.Url } });
        }
        catch (Exception ausnahme) when (ausnahme is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _ = _hinweis.ZeigeAsync("MibeNix", Uebersetzung.Text(
                "Der Download ließ sich nicht öffnen. Die neue Fassung liegt auf app.mibenix.example."));
        }
    }

    /// <summary>
    /// Stellt die Sitzung wieder her und zeigt gleich das passende Bild.
    /// </summary>
    public async Task StarteAsync()
    {
        // Während des Starts wird schon nach einer neuen Fassung geschaut.
        _ = PruefeMacupdateAsync();
        StoredSession? gespeichert = _ablage.Lade();
        if (gespeichert is null)
        {
            IsStarting = false;
            _sessionState.Set(null);
            return;
        }

        // The client and the remembered key must hold the stored session before the resume request
        // runs, because that request needs them.
        _api.UseSession(gespeichert);
        _sessionState.MerkeSchluessel(gespeichert);

        // Die Wiederherstellung geht über eine Netz-Anfrage. Wackelt das Netz beim Start
        // noch, wird es bis zu dreimal versucht; eine abgelehnte Sitzung wird gelöscht.
        const int versuche = 3;
        // The stored session is tried up to three times. A rejection (unauthorized or forbidden)
        // deletes it and stops at once. Network errors, timeouts and other API errors wait 3 s
        // after the first try and 6 s after the second, so there are at most 9 s of pauses. When
        // every try fails, the code falls through to the reset below.
        for (int versuch = 1; versuch <= versuche; versuch++)
        {
            try
            {
                _sessionState.Set(await _api.ResumeSessionAsync());
                IsStarting = false;
                // This is started only after a successful restore, so announcements and surveys
                // are never fetched without a session.
                _ = LadeHinweiseAsync();
                return;
            }
            catch (ApiException ausnahme) when (ausnahme.Code is "unauthorized" or "forbidden")
            {
                _ablage.Loesche();
                break;
            }
            catch (Exception ausnahme) when (ausnahme is ApiException
                or HttpRequestException or TaskCanceledException)
            {
                // No delay follows the last attempt, so a final failure goes straight to the login
                // screen.
                if (versuch < versuche)
                    await Task.Delay(TimeSpan.FromSeconds(versuch * 3));
            }
        }

        // This runs whenever no session was restored. The API client, the remembered key and the
        // session state are all cleared, so no half-restored session stays active.
        _api.UseSession(null);
        _sessionState.MerkeSchluessel(null);
        IsStarting = false;
        _sessionState.Set(null);
    }

    /// <summary>
    /// Zeigt die Ankündigungen und danach die erste offene Umfrage, nach der Wiederherstellung.
    /// </summary>
    private async Task LadeHinweiseAsync()
    {
        await LadeAnkuendigungenAsync();
        await LadeUmfrageAsync();
    }

    private async Task LadeUmfrageAsync()
    {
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
            return;
        await _hinweis.WarteBisVornAsync();
        // Only the first open survey is shown per restore.
        await ZeigeFensterAsync(Fensterart.Umfrage, offene[0]);
    }

    private async Task LadeAnkuendigungenAsync()
    {
        try
        {
            _ankuendigungen = await _api.AnkuendigungenAsync();
        }
        catch (ApiException)
        {
            return;
        }
        await ZeigeAnkuendigungenAsync();
    }

    /// <summary>
    /// Zeigt die Ankündigungen der Reihe nach einzeln; danach wird gemeldet, dass sie
    /// ausgeblendet wurden.
    /// </summary>
    private async Task ZeigeAnkuendigungenAsync()
    {
        // The flag blocks re-entry, so a second call while windows are still open returns at once.
        // Without it, an "announcements changed" event could open the same announcement twice.
        if (_zeigtAnkuendigungen || _ankuendigungen.Length == 0)
            return;
        // If no announcement window is registered, the list stays as it is. It also prevents the
        // loop below from showing only the "coming soon" notice over and over.
        if (!_fenster.Any(fenster => fenster.Art == Fensterart.Ankuendigung))
            return;
        _zeigtAnkuendigungen = true;
        bool gezeigt = false;
        try
        {
            await _hinweis.WarteBisVornAsync();
            while (_ankuendigungen.Length > 0)
            {
                // Einzeln hintereinander: die erste zeigen, dann aus der Liste nehmen.
                Ankuendigung erste = _ankuendigungen[0];
                gezeigt = true;
                await ZeigeFensterAsync(Fensterart.Ankuendigung, erste);
                // Removal goes by Id, so duplicates with the same Id leave together. If a reload
                // replaced the array while a window was open, the loop carries on with the new
                // array.
                _ankuendigungen = [.. _ankuendigungen.Where(a => a.Id != erste.Id)];
            }
            // The server is told the announcements were hidden only if at least one was actually
            // shown.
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
            // The flag is cleared even if showing or loading throws, so later events can show
            // announcements again.
            _zeigtAnkuendigungen = false;
        }
    }

    /// <summary>
    /// Der Admin hat die Verbindung gesperrt: sauber trennen, die Sitzung löschen und die Anmeldung zeigen.
    /// </summary>
    private async void WirfHinaus(string grund)
    {
        try
        {
            await _fahrtdienst.TrenneAsync();
        }
        catch (Exception ausnahme) when (ausnahme is HttpRequestException
            or InvalidOperationException or OperationCanceledException)
        {
        }
        // The session is cleared even if disconnecting failed, so a banned account never stays
        // signed in.
        _api.UseSession(null);
        _sessionState.MerkeSchluessel(null);
        _ablage.Loesche();
        _sessionState.Set(null);
        await _hinweis.WarteBisVornAsync();
        // A null or empty reason shows the short text without a "Grund" line.
        await _hinweis.ZeigeAsync(Uebersetzung.Text("Gesperrt"), grund is { Length: > 0 }
            ? Uebersetzung.Text("Dein Konto wurde gesperrt.\n\nGrund: {0}", grund)
            : Uebersetzung.Text("Dein Konto wurde gesperrt."));
    }

    protected override async Task ZeigeHinweisAsync(string titel, string text)
    {
        await _hinweis.WarteBisVornAsync();
        await _hinweis.ZeigeAsync(titel, text);
    }

    /// <summary>
    /// Aus der Spedition entlassen: die Sitzung neu laden und den Grund zeigen.
    /// </summary>
    private async void AufEntlassung(string grund)
    {
        try
        {
            // The session is reloaded so the user's company and area match the dismissal. If that
            // fails, the reason is still shown.
            _sessionState.Set(await _api.ResumeSessionAsync());
        }
        catch (Exception ausnahme) when (ausnahme is ApiException or HttpRequestException
            or TaskCanceledException)
        {
        }
        await _hinweis.WarteBisVornAsync();
        await _hinweis.ZeigeAsync(Uebersetzung.Text("Entlassen"), grund is { Length: > 0 }
            ? Uebersetzung.Text("Du bist nicht mehr in der Spedition.\n\nGrund: {0}", grund)
            : Uebersetzung.Text("Du bist nicht mehr in der Spedition."));
    }

    /// <summary>
    /// Eine zweite Firma ist gewünscht: Die Firmenwahl erscheint nur für diese Firmenart;
    /// mit Zurück geht es wieder zum Bereich.
    /// </summary>
    private async void ZeigeZweiteFirma(Firmenart art)
    {
        CompanyGateViewModel gate = _dienste.GetRequiredService<CompanyGateViewModel>();
        gate.Nur = art;
        // Going back clears the remembered target, so the area is rebuilt instead of the company
        // choice staying on screen.
        gate.Zurueck += () =>
        {
            _gezeigt = null;
            ZeigeBereich();
        };
        // Clearing the target here keeps ZeigeBereich from thinking the area is still shown while
        // the gate is up.
        _gezeigt = null;
        CurrentPage = gate;
        await gate.InitializeAsync();
    }

    /// <summary>
    /// Der Knopf fürs zweite Fenster; nur außerhalb des Zweitkontos und wenn es freigeschaltet ist.
    /// </summary>
    public bool ZeigeZweitfenster
    {
        get
        {
            if (Zweitkonto.An)
                return false;
            SessionUser? benutzer = _sessionState.User;
            return benutzer is not null && benutzer.Zweitfenster;
        }
    }

    [RelayCommand]
    private void OeffneZweitfenster()
    {
        MenueOffen = false;
        // Die eigene Anwendung nochmal gestartet, als Zweitkonto.
        try
        {
            string? anwendung = Environment.ProcessPath;
            // Without a known path to the app, nothing starts and no notice appears.
            if (anwendung is not { Length: > 0 })
                return;
            // The flag starts the copy of this app as the second account.
            Process.Start(new ProcessStartInfo(anwendung, "--zweitkonto")
            {
                UseShellExecute = false,
            });
        }
        catch (Exception ausnahme) when (ausnahme is System.ComponentModel.Win32Exception
            or InvalidOperationException)
        {
            _ = _hinweis.ZeigeAsync("MibeNix",
                Uebersetzung.Text("Das zweite Fenster ließ sich nicht öffnen."));
        }
    }

    /// <summary>
    /// Ist das zweite Fenster für das Konto nicht freigeschaltet, gibt es einen Hinweis und
    /// das Zweitkonto beendet sich.
    /// </summary>
    private async Task SchliesseUnerlaubtesZweitfensterAsync()
    {
        await _hinweis.ZeigeAsync(Uebersetzung.Text("Zweites Fenster"), Uebersetzung.Text(
            "Für dieses Konto ist das zweite Fenster nicht freigeschaltet. Frag im Discord danach, es wird einzeln vergeben."));
        if (Avalonia.Application.Current?.ApplicationLifetime is
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime klassisch)
            klassisch.Shutdown();
    }

    private async void AufSitzung()
    {
        SessionUser? benutzer = _sessionState.User;
        UebernimmSitzung(benutzer);
        OnPropertyChanged(nameof(ZeigeZweitfenster));
        // A second-account instance whose user lacks the feature shows the notice and then shuts
        // down. This check runs before any page is shown.
        if (Zweitkonto.An && benutzer is not null && !benutzer.Zweitfenster)
        {
            await SchliesseUnerlaubtesZweitfensterAsync();
            return;
        }
        // The order is: no user, then onboarding, then no company, then the area. Each step hides
        // the ones after it.
        if (benutzer is null)
        {
            await ZeigeAsync(Zugang.Anmeldung);
            return;
        }
        // Ohne abgeschlossene Einrichtung geht es zuerst dorthin.
        if (benutzer.NeedsOnboarding)
        {
            await ZeigeAsync(Zugang.Einrichtung);
            return;
        }
        // The ride service and the feature list start only for users who finished onboarding,
        // including those still choosing a company.
        _fahrtdienst.StarteAsync();
        _ = LadeFunktionenAsync();
        if (benutzer.CompanyId is null)
        {
            await ZeigeAsync(Zugang.Speditionswahl);
            return;
        }
        // After a company change, the old page must not be reused even if the area is the same, so
        // the remembered target is cleared.
        if (FirmaGewechselt(benutzer))
            _gezeigt = null;
        ZeigeBereich();
        // Erst wenn die Spedition steht, kommt die Neuigkeit.
        _ = ZeigeNeuigkeitEinmalAsync();
    }

    /// <summary>
    /// Zeigt den gewählten Bereich. Was gerade steht, bleibt stehen, wenn es noch derselbe
    /// Bereich ist.
    /// </summary>
    protected override async void ZeigeBereich()
    {
        _ = HoleZaehlerAsync();
        // The check compares the boxed enum values by value. The page is kept only if one exists
        // and shows this same area, so the counters refresh without a rebuild.
        if (CurrentPage is not null && Equals(_gezeigt, Bereich))
            return;
        await ZeigeAsync(Bereich);
    }

    /// <summary>Die aufgebaute Seite zieht die neue Sprache nach.</summary>
    public void SpracheGewechselt()
    {
        // An empty property name tells bindings that every property changed, so all translated
        // texts update.
        OnPropertyChanged(string.Empty);
        Advent.SpracheGewechselt();
        // The page is rebuilt in the new language. The profile page is skipped so its open ticket
        // or tab is not lost.
        if (_gezeigt is { } ziel && CurrentPage is not IProfilseite)
            _ = ZeigeAsync(ziel);
    }

    private async Task ZeigeAsync(Enum ziel)
    {
        // The target is remembered before any await, so ZeigeBereich and SpracheGewechselt see it
        // even while the page is still starting.
        _gezeigt = ziel;
        // Only the first page registered for a target is used.
        Seite? seite = _seiten.FirstOrDefault(seite => Equals(seite.Ziel, ziel));
        if (seite is null)
        {
            // Noch ohne eigene Ansicht: die Infozeile, statt auf ein leeres Fenster zu starren.
            CurrentPage = new PlatzhalterViewModel(Platzhalter.Titel(ziel));
            return;
        }
        ObservableObject gebaut = seite.Baue(_dienste);
        CurrentPage = gebaut;
        if (seite.Starte is { } start)
            await start(gebaut);
    }

    /// <summary>
    /// Schaltet auf die Profilseite und wartet kurz, bis sie steht.
    /// </summary>
    private async Task<IProfilseite?> HoleProfilAsync()
    {
        Bereich = Bereich.Profil;
        // This waits up to 20 yields for the profile page to appear. If it never does, the result
        // is null and the callers do nothing.
        for (int versuch = 0; versuch < 20; versuch++)
        {
            if (CurrentPage is IProfilseite profil)
                return profil;
            await Task.Yield();
        }
        return CurrentPage as IProfilseite;
    }

    /// <summary>
    /// Ein Klick auf ein Ticket geht direkt aufs Ticket.
    /// </summary>
    private async Task ZeigeTicketAsync(int id)
    {
        if (await HoleProfilAsync() is { } profil)
            await profil.ZeigeTicketAsync(id);
    }

    /// <summary>
    /// Geht auf die Postseite.
    /// </summary>
    private async Task ZeigePostfachAsync()
    {
        if (await HoleProfilAsync() is { } profil)
            profil.ZeigePostfach();
    }

    /// <summary>
    /// Öffnet den Shop auf der Profilseite.
    /// </summary>
    private async Task ZeigeShopAsync()
    {
        if (await HoleProfilAsync() is { } profil)
            profil.ZeigeShop();
    }
}
