using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Fahrt;

[Collection(Dienstsammlung.Name)]
public class PannenhilfeTests
{
	/// <summary>
	/// Ben fährt den Firmen-LKW der Saat (Scania R) leer und bleibt liegen: die Fahrtseite zeigt die Panne unter dem Zustand,
	/// und ihr Knopf ruft den Pannendienst beim Dienst.
	/// </summary>
	[AvaloniaFact]
	public async Task Liegengeblieben_ruft_die_Fahrtseite_den_Pannendienst()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Fahrt;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Ben);
		using var spiel = Standin.Spiel("""
			{ "takt": 50, "lkw": { "marke": "Scania", "name": "R", "tankGroesse": 800, "tankLiter": 4, "verbrauch": 0.33 },
			  "schritte": [ { "was": "warten", "sekunden": 3 }, { "was": "fahren", "km": 20, "kmh": 80, "sekunden": 4 }, { "was": "warten", "sekunden": 40 } ] }
			""");
		await spiel.Bereit;
		Button? Rufen() => Programm.Bild(fenster).OfType<FahrtAnsicht>().SelectMany(Programm.Bild).OfType<Button>()
			.FirstOrDefault(b => b.IsEffectivelyVisible && b.Content is string s && s.StartsWith("Pannendienst rufen"));
		// Der leere Tank gilt erst nach 10 s als Panne.
		for (var i = 0; i < 3 && Rufen() is null; i++) await Programm.WarteAsync(() => Rufen() is not null);
		Rufen()!.Command!.Execute(null);

		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Pannendienst unterwegs"));
		Assert.Equal(Pannenstand.Bestellt, (await api.FahrzeuglageAsync(0, "Scania", "R", TestContext.Current.CancellationToken)).Panne);
		// Er kommt nach Eingriffsregeln.Pannendienstdauer, und die Spedition zahlt seinen Preis aus der Kasse.
		Assert.Contains("Er ist in 15 Minuten da.", Programm.Texte(fenster));
		Assert.Contains((await api.SpeditionskontoAsync(TestContext.Current.CancellationToken)).Buchungen,
			b => b.Reference == "Pannendienst" && b.AmountCents == -1_200_000);
	}

	/// <summary>
	/// Ist die Zeit des gerufenen Pannendienstes (Eingriffsregeln.Pannendienstdauer) um, hat er Bens leerem Tank geholfen:
	/// der Dienst meldet keine Panne mehr. Die Bestellung liegt dafür schon abgelaufen in der Saat eines eigenen Dienstes.
	/// </summary>
	[AvaloniaFact]
	public async Task Nach_dem_Pannendienst_bleibt_vom_leeren_Tank_keine_Panne()
	{
		var lage = JsonSerializer.SerializeToNode(Fahrzeuglage.Keine with { LkwId = 210, Panne = Pannenstand.Bestellt,
			Grund = Pannengrund.TankLeer, PannendienstBis = DateTime.UtcNow }, JsonSerializerOptions.Web)!;
		lage["_nutzer"] = 2;
		await Dienststandin.MitSaatAsync("fahrzeuglagen", lage, Dienststandin.Ben, async api =>
		{
			var jetzt = await api.FahrzeuglageAsync(0, "Scania", "R", TestContext.Current.CancellationToken);
			Assert.Equal((210, Pannenstand.Keine), (jetzt.LkwId, jetzt.Panne));
		});
	}
}
