using Microsoft.Extensions.DependencyInjection;

using MibeNix.ViewModels;
using MibeNix.Services;
using MibeNix.Auftraege;

namespace MibeNix.Oberflaeche.Bereiche.Auftraege;

// DIENSTE DER AUFTRÄGE: meldet Kartenwahl, Kartendienst, Auftragsoberflaeche und AuftraegeViewModel.

/// <summary>Meldung der Auftragsdienste — die Seite als Transient, die übrigen Dienste als Singletons.</summary>
public static class Dienste
{
  public static void Melde(IServiceCollection dienste)
  {
    // Der Kartendienst holt seine Daten über einen benannten HttpClient mit Entpacken.
    dienste.AddSingleton<IKartenwahlablage, Kartenwahlablage>();
    // The "Kartendienst" name must match the name used when the client is requested.
    dienste.AddHttpClient("Kartendienst").MitEntpacken();
    dienste.AddSingleton<Kartendienst>();
    dienste.AddSingleton<IAuftragsoberflaeche, MacAuftragsoberflaeche>();
    // Transient, so each resolution gets a fresh orders page rather than one shared across visits.
    dienste.AddTransient<AuftraegeViewModel>();
    // Ties the page to the orders area and passes InitializeAsync as the call to run for it.
    dienste.MeldeSeite<AuftraegeViewModel>(Bereich.Auftraege, seite => seite.InitializeAsync());
  }
}
