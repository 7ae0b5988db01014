/*
 * Starts the Avalonia application: it sets German number and date formats, loads the XAML, merges
 * each area's data templates and then builds the dependency-injection container once the framework
 * is ready. On a single-view lifetime it shows the phone view and returns early. Otherwise it
 * wires the shell to a desktop window, starts the background readers unless Zweitkonto.An is set,
 * and starts the shell. Language changes rebuild the visible view on the UI thread.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Bereiche;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using System.Runtime.InteropServices;
using MibeNix.Services;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.Oberflaeche.Handy;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Oberflaeche.Views;
using MibeNix.ViewModels;
using Avalonia.Themes.Fluent;

namespace MibeNix.Oberflaeche;

public partial class App : Application
{
    /// <summary>
    /// Null until OnFrameworkInitializationCompleted builds it; the desktop branch disposes it on
    /// shutdown.
    /// </summary>
    private ServiceProvider? _dienste;

    public override void Initialize()
    {
        Uebersetzung.Starte();
        // After the device language is read, as the Windows start does: numbers and dates are
        // formatted and parsed as German whatever the system's locale, so "0,05" stays 0.05.
        SetzeDeutscheFormate();
        // The area templates are appended after anything the XAML itself declares.
        AvaloniaXamlLoader.Load(this);
        Nimm(new Bereiche.Fahren.Vorlagen());
        Nimm(new Bereiche.Auftraege.Vorlagen());
        Nimm(new Bereiche.Spedition.Vorlagen());
        Nimm(new Bereiche.Verwaltung.Vorlagen());
        Nimm(new Bereiche.Niederlassungen.Vorlagen());
        Nimm(new Bereiche.Konto.Vorlagen());
    }

    private static void SetzeDeutscheFormate()
    {
        // The thread defaults cover threads created later, and the explicit CurrentCulture
        // assignments cover the thread already running this code.
        var kultur = new System.Globalization.CultureInfo("de-DE");
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = kultur;
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = kultur;
        System.Threading.Thread.CurrentThread.CurrentCulture = kultur;
        System.Threading.Thread.CurrentThread.CurrentUICulture = kultur;
    }

    /// <summary>
    /// Copies each template into the application's own collection; the passed collection is not
    /// kept.
    /// </summary>
    private void Nimm(DataTemplates vorlagen)
    {
        foreach (IDataTemplate vorlage in vorlagen)
            DataTemplates.Add(vorlage);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        _dienste = BaueDienste();

        MibeNix.Services.Kartendienst karte =
            _dienste.GetRequiredService<MibeNix.Services.Kartendienst>();
        // Spielkarte's static hooks are set before any view exists; the lambdas resolve the
        // singleton ApiClient on every call rather than capturing it now.
        Spielkarte.Dienst = karte;
        Spielkarte.LetzteOrte = () =>
            _dienste.GetRequiredService<ApiClient>().LetzteOrteAsync();
        Spielkarte.Niederlassungen = () =>
            _dienste.GetRequiredService<ApiClient>().KartenniederlassungenAsync();
        karte.MeldeDichAn();
        karte.LadeImVoraus();

        // On a single-view lifetime the early return skips the desktop window, the background
        // readers and shell.StarteAsync.
        if (ApplicationLifetime is ISingleViewApplicationLifetime single)
        {
            HandyViewModel handymodell =
                _dienste.GetRequiredService<HandyViewModel>();
            single.MainView = new HandyAnsicht { DataContext = handymodell };

            // A fresh HandyAnsicht is built over the same view model, so controls re-read
            // translated texts while state survives; Post keeps this on the UI thread whatever
            // thread raises Gewechselt.
            Uebersetzung.Gewechselt += () => Dispatcher.UIThread.Post(() =>
            {
                handymodell.SpracheGewechselt();
                single.MainView = new HandyAnsicht { DataContext = handymodell };
            });

            // Not awaited; it runs synchronously up to its first await.
            handymodell.StarteAsync();
            base.OnFrameworkInitializationCompleted();
            return;
        }

        ShellViewModel shell = _dienste.GetRequiredService<ShellViewModel>();

        // Resolved outside the desktop branch, so the same singleton serves both the initial view
        // and views rebuilt later.
        Meldungsdienst meldungen = _dienste.GetRequiredService<Meldungsdienst>();

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            HauptFenster fenster = new HauptFenster { DataContext = shell };
            fenster.Shell.Meldungen.Haenge(meldungen);

            MacProfileinstellungen profil =
                _dienste.GetRequiredService<MacProfileinstellungen>();
            fenster.SetzeDarstellung(profil.Schriftgroesse);

            // Each profile change reapplies the font size via the UI thread, like the initial call
            // above.
            profil.Geaendert += () => Dispatcher.UIThread.Post(
                () => fenster.SetzeDarstellung(profil.Schriftgroesse));

            desktop.MainWindow = fenster;

            Uebersetzung.Gewechselt += () =>
                Dispatcher.UIThread.Post(() =>
                {
                    // The view model is updated before the view is rebuilt, so the new controls
                    // bind to already translated values.
                    shell.SpracheGewechselt();
                    BaueNeu(fenster, meldungen);
                });

            // Disposing the provider also disposes the disposable singletons it created.
            desktop.ShutdownRequested += (_, _) => _dienste.Dispose();
        }

        if (!Zweitkonto.An)
        {
            _dienste.GetRequiredService<TelemetrieLeser>().Starte();
            _dienste.GetRequiredService<Lageleser>().Starte();

            // Every registered Hintergrund gets the whole container, so it can resolve what it
            // needs.
            foreach (var hintergrund in _dienste.GetServices<Bereiche.Hintergrund>())
            {
                hintergrund.Starte(_dienste);
            }
        }

        shell.StarteAsync();

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// The new ShellAnsicht has its own Meldungen, which must be hooked to the shared
    /// Meldungsdienst again before it replaces the old view.
    /// </summary>
    private static void BaueNeu(HauptFenster fenster, Meldungsdienst meldungen)
    {
        ShellAnsicht ansicht = new();
        ansicht.Meldungen.Haenge(meldungen);
        fenster.SetzeAnsicht(ansicht);
        fenster.Title = Uebersetzung.Text("MibeNix Verwaltungssystem");
    }

    private static ServiceProvider BaueDienste()
    {
        var dienste = new ServiceCollection();

        // Only the "ApiClient" named client gets Webzugang.MitEntpacken; the two update clients
        // use default settings.
        Webzugang.MitEntpacken(dienste.AddHttpClient("ApiClient"));
        dienste.AddHttpClient("macupdate");
        dienste.AddHttpClient("handyupdate");

        dienste.AddSingleton<MibeNix.Oberflaeche.Dienste.Macupdate>();
        dienste.AddSingleton<ApiClient>();
        dienste.AddSingleton<SessionState>();
        dienste.AddSingleton<SteamLoginFlow>();
        dienste.AddSingleton<Sitzungsablage>();

        dienste.AddSingleton<HandyViewModel>();

        dienste.AddSingleton<Fahrtdienst>();
        dienste.AddSingleton<Meldungsdienst>();
        dienste.AddSingleton<ISignalton, MacSignalton>();
        dienste.AddSingleton<MibeNix.Oberflaeche.Dienste.IHinweisgeber, MibeNix.Oberflaeche.Dienste.Hinweisgeber>();
        // Transient, so each consumer gets its own ITakt instance, unlike the singletons around
        // it.
        dienste.AddTransient<ITakt, AvaloniaTakt>();

        dienste.AddSingleton<TelemetrieDienst>();

        dienste.AddSingleton<TelemetrieLeser>();

        dienste.AddSingleton<Lageleser>();

        dienste.AddSingleton<ZielViewModel>();

        dienste.AddSingleton<PostfachViewModel>();

        dienste.AddSingleton<ShellViewModel>();

        // All area registrations must be made before BuildServiceProvider, because the provider
        // does not see services added afterwards.
        MibeNix.Oberflaeche.Bereiche.Fahren.Dienste.Melde(dienste);
        MibeNix.Oberflaeche.Bereiche.Auftraege.Dienste.Melde(dienste);
        Bereiche.Spedition.Dienste.Melde(dienste);
        Bereiche.Verwaltung.Dienste.Melde(dienste);
        Bereiche.Niederlassungen.Dienste.Melde(dienste);
        Bereiche.Konto.Dienste.Melde(dienste);

        return dienste.BuildServiceProvider();
    }
}
