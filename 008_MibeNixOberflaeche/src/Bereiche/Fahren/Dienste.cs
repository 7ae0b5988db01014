/*
 * Registers the services of the Fahren area as singletons in the given container. These cover
 * telemetry, the trip session, orders, branches, the trip and dashboard view models, and several
 * background workers passed to Seitenmeldung. Several concrete types are added once and then
 * exposed under an interface through a factory that resolves the concrete registration, so both
 * lookups return the same instance. Factories run only when a service is first requested, so the
 * order of registrations here does not fix the order of construction.
 */
using MibeNix.Auftragswache;
using MibeNix.Dispo;
using MibeNix.Fahrt;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Niederlassungen;
using MibeNix.Services;

namespace MibeNix.Oberflaeche.Bereiche.Fahren;

/// <summary>
/// Trägt alles ein, was der Bereich Fahren braucht — Telemetrie, Fahrt,
/// Aufträge, Niederlassungen, Fahrtfenster, Dashboard und Livekarte sowie die
/// Plattform‑Brücken dieses Bereichs.
/// </summary>
public static class Dienste
{
    /// <summary>Meldet den Bereich Fahren samt Plattform-Brücken.</summary>
    public static void Melde(IServiceCollection dienste)
    {
        // Eine Telemetriequelle dient zugleich als gefahrener Lkw.
        dienste.AddSingleton<Telemetriequelle>();
        // Forwarding through GetRequiredService keeps one shared Telemetriequelle for both
        // interfaces; mapping an interface straight to the type would create a separate second
        // instance.
        dienste.AddSingleton<ITelemetriequelle>(anbieter =>
            anbieter.GetRequiredService<Telemetriequelle>());
        dienste.AddSingleton<IGefahrenerLkw>(anbieter =>
            anbieter.GetRequiredService<Telemetriequelle>());
        dienste.AddSingleton<ISpielstart, MacSpielstart>();
        dienste.AddSingleton<IFahrtfensterlage, MacFahrtfensterlage>();
        dienste.AddSingleton<IFahrtsitzung, Fahrtsitzung>();

        // Fahren
        dienste.AddSingleton<IFahrerquelle, NeueFahrerquelle>();
        dienste.AddSingleton<Fehlermelder>();
        dienste.AddSingleton<Etappenwache>();
        dienste.AddSingleton<IDispoplanquelle, Dispoplanquelle>();
        dienste.AddSingleton<Spielstandleger>();
        // ISpielstandleger maps to Spielstandanschluss, not to the Spielstandleger registered on
        // the line above; these are two distinct singletons.
        dienste.AddSingleton<ISpielstandleger, Spielstandanschluss>();
        dienste.AddSingleton<MacLinienanschluss>();
        // Same forwarding pattern, so ILinienleger and the MacLinienanschluss passed into
        // FahrtViewModel are one object.
        dienste.AddSingleton<ILinienleger>(anbieter => anbieter.GetRequiredService<MacLinienanschluss>());
        dienste.AddSingleton<IFahrzeugeinblendung, MacFahrzeugeinblendung>();
        dienste.AddSingleton<Fahrzeugwaechter>();
        dienste.AddSingleton<IPannenhilfe>(anbieter =>
            anbieter.GetRequiredService<Fahrzeugwaechter>());
        Seitenmeldung.MeldeHintergrund<Fahrzeugwaechter>(dienste);

        dienste.AddSingleton<IAuftragsbuch, Auftragsbuch>();
        dienste.AddSingleton<IAuftragssitzung, Auftragssitzung>();
        dienste.AddSingleton<Auftragswaechter>();
        dienste.AddSingleton<IAuftragssteuerung, Auftragssteuerung>();

        dienste.AddSingleton<INiederlassungsdienst, Niederlassungsdienst>();
        dienste.AddSingleton<INiederlassungsrechte, Niederlassungsrechte>();
        dienste.AddSingleton<INiederlassungsmeldung, Niederlassungsmeldung>();

        // FahrtViewModel (Bereich Fahren)
        dienste.AddSingleton(anbieter => new FahrtViewModel(
            anbieter.GetRequiredService<ITelemetriequelle>(),
            anbieter.GetRequiredService<ISpielstart>(),
            anbieter.GetRequiredService<IFahrtsitzung>(),
            anbieter.GetRequiredService<IAuftragssteuerung>(),
            anbieter.GetServices<IFahrerquelle>(),
            anbieter.GetRequiredService<INiederlassungsdienst>(),
            anbieter.GetRequiredService<INiederlassungsrechte>(),
            anbieter.GetRequiredService<INiederlassungsmeldung>(),
            null,
            anbieter.GetRequiredService<IFahrtfensterlage>(),
            anbieter.GetRequiredService<IDispoplanquelle>(),
            anbieter.GetRequiredService<ISpielstandleger>(),
            anbieter.GetRequiredService<IPannenhilfe>(),
            anbieter.GetRequiredService<ITakt>(),
            anbieter.GetRequiredService<MacLinienanschluss>(),
            null));
        // The factory above passes null for two constructor parameters. GetServices hands over
        // every IFahrerquelle registration as a sequence, so any additional source registered in
        // the container also reaches the view model.
        Seitenmeldung.MeldeSeite<FahrtViewModel>(dienste, Bereich.Fahrt);

        // DashboardViewModel
        dienste.AddSingleton<IDashboardquelle, Dashboardquelle>();
        dienste.AddSingleton<ILivekartenfenster, MacLivekartenfenster>();
        dienste.AddSingleton<ILivekarte, Livekartenanschluss>();
        // The dashboard receives the FahrtViewModel singleton itself, so both pages work on one
        // shared trip state rather than separate copies.
        dienste.AddSingleton(anbieter => new DashboardViewModel(
            anbieter.GetRequiredService<FahrtViewModel>(),
            anbieter.GetRequiredService<IDashboardquelle>(),
            anbieter.GetRequiredService<ILivekarte>()));
        // Unlike the trip page, the dashboard page is registered with a callback that calls
        // InitializeAsync on the view model.
        Seitenmeldung.MeldeSeite<DashboardViewModel>(dienste, Bereich.Dashboard,
            seite => seite.InitializeAsync());

        dienste.AddSingleton<MacAuftragsbuehne>();
        // Forwarding again ties IAuftragsbuehne to the single MacAuftragsbuehne instance.
        dienste.AddSingleton<IAuftragsbuehne>(anbieter => anbieter.GetRequiredService<MacAuftragsbuehne>());

        dienste.AddSingleton<Auftragsablauf>();
        Seitenmeldung.MeldeHintergrund<Auftragsablauf>(dienste);

        dienste.AddSingleton<Botmelder>();
        Seitenmeldung.MeldeHintergrund<Botmelder>(dienste);

        dienste.AddSingleton<Ereignismelder>();
        Seitenmeldung.MeldeHintergrund<Ereignismelder>(dienste);

        dienste.AddSingleton<Fahrtwaechter>();
        Seitenmeldung.MeldeHintergrund<Fahrtwaechter>(dienste);
    }
}
