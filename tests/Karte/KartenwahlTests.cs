using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Karte;

[Collection(Dienstsammlung.Name)]
public class KartenwahlTests
{
	/// <summary>
	/// Unter Dispo, Karte wählt der Knopf ProMods: die Wahl kommt beim Kartendienst an, der die Karte zeichnet, und ihr Ordner
	/// ist der von ProMods.
	/// </summary>
	[AvaloniaFact]
	public async Task ProMods_auf_der_Dispokarte_erreicht_den_Kartendienst()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dispo;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.CurrentPage is DispoViewModel);
		var dispo = (DispoViewModel)shell.CurrentPage!;
		dispo.IstKarte = true;
		var karte = Programm.Dienste.GetRequiredService<Kartendienst>();
		var gemeldet = false;
		karte.WahlGeaendert += () => gemeldet = true;
		RadioButton? ProMods() => Programm.Bild(fenster).OfType<DispoAnsicht>().SelectMany(Programm.Bild).OfType<RadioButton>()
			.FirstOrDefault(k => k.IsEffectivelyVisible && Equals(k.Content, "ProMods"));
		await Programm.WarteAsync(() => ProMods() is not null);
		try
		{
			ProMods()!.IsChecked = true;
			await Programm.WarteAsync(() => gemeldet);
			Assert.True(gemeldet);
			Assert.Equal(Kartenwahl.Ets2ProMods, karte.Wahl.Ordner(SpielArt.Ets2));
		}
		finally
		{
			// Die anderen Tests zeichnen die Standardkarte.
			dispo.Kartenschalter.IstStandard = true;
		}
	}
}
