using System.Collections.Concurrent;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Niederlassungen;
using MibeNix.Profil;
using MibeNix.Spedition;
using MibeNix.ViewModels;

namespace MibeNix.Oberflaeche.Bereiche.Niederlassungen;

/// <summary>Die Dienstmeldungen des Bereichs Niederlassungen: Profil, Niederlassungenseite, Standortseite.</summary>
public static class Dienste
{
	/// <summary>Reiht den Profilanschluss, die Profilseite, die Niederlassungenseite und ihre Standortseite ein.</summary>
	/// <param name="dienste">Die Dienstliste auf halbem Weg, vor dem Aufbau des Anbieters.</param>
	/// <remarks>Profil und Niederlassungen teilen sich einen einzigen Bereichsordner; das Vorladen der Fahrzeugbilder
	/// gehört zur Niederlassungenseite.</remarks>
	public static void Melde(IServiceCollection dienste)
	{
		// One concrete instance serves both the settings interface and any direct request, because
		// the interface goes through the class.
		_ = dienste.AddSingleton<MacProfileinstellungen>();
		_ = dienste.AddSingleton<IProfileinstellungen>(anbieter => anbieter.GetRequiredService<MacProfileinstellungen>());
		// The connection and the surface resolve to the same profile object, so both see one
		// shared state.
		_ = dienste.AddSingleton<MacProfil>();
		_ = dienste.AddSingleton<IProfilanschluss>(anbieter => anbieter.GetRequiredService<MacProfil>());
		_ = dienste.AddSingleton<IProfiloberflaeche>(anbieter => anbieter.GetRequiredService<MacProfil>());
		_ = dienste.AddTransient<ProfilViewModel>();
		Seitenmeldung.MeldeSeite<ProfilViewModel>(dienste, Bereich.Profil);

		// Sets a static hook before any provider exists; it points the vehicle image search at
		// this preloader for the whole process.
		Fahrzeugbildsuche.LadeVorAsync = Fahrzeugbildwahl.LadeVorAsync;
		// Each request for the site page builds a new view model, because the interface is
		// resolved as transient.
		_ = dienste
			.AddTransient<NiederlassungenViewModel>()
			.AddTransient<IStandortseite>(anbieter => anbieter.GetRequiredService<NiederlassungenViewModel>());
	}
}
