/*
 * Registers the finance, statistics and dispatch view models as transient services and as pages
 * for their Bereich entries, each started through InitializeAsync, plus a named HTTP client and
 * the IKartenquelle singleton.
 */
#region

using Microsoft.Extensions.DependencyInjection;
using MibeNix.Dispo;
using MibeNix.Finanzen;
using MibeNix.Oberflaeche.Bereiche;
using MibeNix.Statistik;
using MibeNix.ViewModels;

#endregion

namespace MibeNix.Oberflaeche.Bereiche.Verwaltung;

public static class Dienste
{
    public static void Melde(IServiceCollection dienste)
    {
        dienste.AddTransient<FinanzenViewModel>();
        // Because the view model is transient, every call of the Seite factory yields a fresh
        // instance.
        dienste.MeldeSeite<FinanzenViewModel>(Bereich.Finanzen, seite => seite.InitializeAsync());
        dienste.AddTransient<StatistikViewModel>();
        dienste.MeldeSeite<StatistikViewModel>(Bereich.Statistik, seite => seite.InitializeAsync());
        dienste.AddHttpClient("Kartenquelle");
        dienste.AddSingleton<IKartenquelle, MibeNix.Dispo.Kartenquelle>();
        dienste.AddTransient<DispoViewModel>();
        dienste.MeldeSeite<DispoViewModel>(Bereich.Dispo, seite => seite.InitializeAsync());
    }
}
