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
	/// zu Sellplan in Berlin. Bens Programm bekommt sie in seinem Plan; das Spiel fährt den Lkw hin, die Etappenwache meldet Beginn und Ankunft,
	/// und der Anhänger steht bei Sellplan. Danach hat Ben #430 wieder.
	/// </summary>
	[AvaloniaFact]
	public async Task Leerfahrt_kommt_in_Bens_Plan_und_stellt_den_Anhaenger_am_Ziel_ab()
	{
		using var anna = Programm.Baue();
		await Dienststandin.AnmeldenAsync(anna, Dienststandin.Anna);
		var api = anna.GetRequiredService<ApiClient>();
		await api.FahrauftragZuteilungEntfernenAsync(430, 2);
		try
		{
			await api.LeerfahrtAnlegenAsync(new Leerfahrtwunsch(211, 2, "Berlin", "Sellplan"));
			await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Ben);
			using (var spiel = Standin.Spiel("""
				{ "takt": 50, "start": { "x": 10250.5, "z": -8410.2 },
				  "schritte": [ { "was": "warten", "sekunden": 3 }, { "was": "fahren", "km": 1, "kmh": 30, "sekunden": 2, "nach": { "x": 10612.3, "z": -8120.9 } },
				    { "was": "warten", "sekunden": 5 } ] }
				"""))
				await spiel.Ende.WaitAsync(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken);
			var plane = Assert.Single((await api.DispoAsync()).Anhaenger, a => a.Id == 211);
			Assert.Equal(("Berlin", "Sellplan"), (plane.Stadt, plane.Firma));
		}
		finally { await api.FahrauftragZuteilenAsync(430, 2, 211); }
	}
}
