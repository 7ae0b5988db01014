/*
 * Registers the Spedition area with dependency injection: it adds the branch and clipboard
 * services as singletons, a factory that builds a new SpeditionViewModel on each request, and the
 * page itself with a setup callback.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using MibeNix.Niederlassungen;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Spedition;

public static class Dienste
{
    public static void Melde(IServiceCollection dienste)
    {
        // TryAddSingleton skips any interface that already has a registration, so an earlier
        // registration wins.
        dienste.TryAddSingleton<INiederlassungsdienst, MibeNix.Services.Niederlassungsdienst>();
        dienste.TryAddSingleton<INiederlassungsrechte, MibeNix.Services.Niederlassungsrechte>();
        dienste.TryAddSingleton<INiederlassungsmeldung, MibeNix.Services.Niederlassungsmeldung>();
        dienste.TryAddSingleton<IZwischenablage, Zwischenablage>();

        // IStandortseite falls back to a new Standortplatzhalter when unregistered, and
        // Fahrtdienst is passed as null in that case.
        dienste.AddTransient(anbieter => new SpeditionViewModel(
            anbieter.GetRequiredService<ApiClient>(),
            anbieter.GetRequiredService<SessionState>(),
            anbieter.GetRequiredService<Meldungsdienst>(),
            anbieter.GetService<IStandortseite>() ?? new Standortplatzhalter(),
            anbieter.GetRequiredService<INiederlassungsdienst>(),
            anbieter.GetRequiredService<INiederlassungsrechte>(),
            anbieter.GetRequiredService<INiederlassungsmeldung>(),
            anbieter.GetRequiredService<IZwischenablage>(),
            anbieter.GetRequiredService<ITakt>(),
            anbieter.GetRequiredService<ITakt>(),
            anbieter.GetService<Fahrtdienst>()));

        Seitenmeldung.MeldeSeite<SpeditionViewModel>(dienste, Bereich.Spedition,
            seite =>
            {
                // Runs before InitializeAsync, and its task is what the callback returns.
                seite.ZeigeBeideFirmen(() => new MibeNix.Oberflaeche.Dienste.AvaloniaTakt());
                return seite.InitializeAsync();
            });
    }
}
