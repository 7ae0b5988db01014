using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Dispo;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

/// <summary>Eine eigenständige Leerfahrt der Dispo, gefahren mit dem Spiel-Stand-in, gegen den Webdienst-Stand-in (Saat: stubs/dienst/saat.json).</summary>
[Collection(Dienstsammlung.Name)]
public class DispoLeerfahrtTests
{
	/// <summary>
	/// Anna nimmt Ben den Auftrag #430 der Saat ab, damit die Leerfahrt vorn in der Kette von „Plane 1“ liegt, und plant sie für ihn von Tradeaux
	/// zu Sellplan in Berlin. Bens Programm bekommt sie in seinem Plan; das Spiel rollt den Lkw an (Beginn, auch wenn der Plan erst nach dem Start
	/// kommt) und fährt ihn mit 2,5 km auf dem Tacho hin (Ankunft), wie die Etappenwache sie meldet: der Anhänger steht bei Sellplan, und die
	/// Kasse hat die 2,5 km bezahlt (Leerfahrtregeln.BezahlungCents). Danach hat Ben #430 wieder.
	/// </summary>
	[AvaloniaFact]
	public async Task Leerfahrt_kommt_in_Bens_Plan_stellt_den_Anhaenger_am_Ziel_ab_und_wird_bezahlt()
	{
		using var anna = Programm.Baue();
		await Dienststandin.AnmeldenAsync(anna, Dienststandin.Anna);
		var api = anna.GetRequiredService<ApiClient>();
		await api.FahrauftragZuteilungEntfernenAsync(430, 2);
		try
		{
			var leer = (await api.LeerfahrtAnlegenAsync(new Leerfahrtwunsch(211, 2, "Berlin", "Sellplan"))).Leerfahrten!.MaxBy(l => l.Id)!;
			await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Ben);
			using (var spiel = Standin.Spiel("""
				{ "takt": 50, "start": { "x": 10250.5, "z": -8410.2 },
				  "schritte": [ { "was": "warten", "sekunden": 3 }, { "was": "fahren", "km": 0, "kmh": 5, "sekunden": 0, "nach": { "x": 10260.5, "z": -8410.2 } },
				    { "was": "warten", "sekunden": 2 },
				    { "was": "fahren", "km": 2.5, "kmh": 30, "sekunden": 0, "nach": { "x": 10612.3, "z": -8120.9 } }, { "was": "warten", "sekunden": 5 } ] }
				"""))
				await spiel.Ende.WaitAsync(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken);
			var plane = Assert.Single((await api.DispoAsync()).Anhaenger, a => a.Id == 211);
			Assert.Equal(("Berlin", "Sellplan"), (plane.Stadt, plane.Firma));
			var buchung = Assert.Single((await api.SpeditionskontoAsync()).Buchungen, b => b.Reference.StartsWith($"Leerfahrt #{leer.Id}:"));
			Assert.Equal(Leerfahrtregeln.BezahlungCents(2.5), buchung.AmountCents);
		}
		finally { await api.FahrauftragZuteilenAsync(430, 2, 211); }
	}

	/// <summary>
	/// Anna plant Ben zu #430 erst die Anfahrt von Sellplan zu Tradeaux in Berlin, dann die beladene Fahrt nach Dresden. Ist die Anfahrt da,
	/// meldet Bens Programm, sobald das Spiel rollt, den Beginn der beladenen Fahrt: die Dispo sieht sie gefahren. Danach hat Ben #430 wieder.
	/// </summary>
	[AvaloniaFact]
	public async Task Nach_der_Anfahrt_meldet_Bens_Programm_den_Beginn_der_beladenen_Fahrt()
	{
		using var anna = Programm.Baue();
		await Dienststandin.AnmeldenAsync(anna, Dienststandin.Anna);
		var api = anna.GetRequiredService<ApiClient>();
		try
		{
			await api.FahrauftragEtappenAsync(430, 2, new Etappenplanwunsch([new(Etappenart.LeerHin, "Berlin", "Berlin", 0, "Sellplan", "Tradeaux"),
				new(Etappenart.Beladen, "Berlin", "Dresden", 20, "Tradeaux", "Sellplan")]));
			await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Ben);
			var ben = Programm.Dienste.GetRequiredService<ApiClient>();
			await ben.AnkunftMeldenAsync((await ben.DispoplanAsync()).Jetzt!.Id, new Ankunftsmeldung(0, 10250.5, -8410.2, false, 0));
			await Programm.Dienste.GetRequiredService<Etappenwache>().LadeAsync();
			using (var spiel = Standin.Spiel("""
				{ "takt": 50, "start": { "x": 10250.5, "z": -8410.2 },
				  "schritte": [ { "was": "warten", "sekunden": 3 }, { "was": "fahren", "km": 0.5, "kmh": 30, "sekunden": 0, "nach": { "x": 10300.5, "z": -8410.2 } },
				    { "was": "warten", "sekunden": 2 } ] }
				"""))
				await spiel.Ende.WaitAsync(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken);
			var fahrt = (await api.DispoAsync()).Auftraege.Single(a => a.Id == 430).AlleEtappen.Single(e => e.Beladen);
			Assert.True(fahrt.Faehrt);
		}
		finally
		{
			await api.FahrauftragZuteilungEntfernenAsync(430, 2);
			await api.FahrauftragZuteilenAsync(430, 2, 211);
		}
	}
}
