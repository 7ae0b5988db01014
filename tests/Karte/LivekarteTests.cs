using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Karte;

[Collection(Dienstsammlung.Name)]
public class LivekarteTests
{
	/// <summary>
	/// Solange Annas Livekartenfenster offen ist, kommt Bens Lage aus dem Spiel (sein Lageleser, sein Fahrtdienst) über den Kartenraum
	/// des Hubs in Annas Fahrerzeile an; ein Abruf der Fahrerliste brächte sie nicht, die hat nur die Meldung ohne Ort.
	/// </summary>
	[AvaloniaFact]
	public async Task Lage_eines_Fahrers_kommt_bei_offener_Karte_an()
	{
		using var anna = Programm.Baue();
		using var ben = Programm.Baue();
		await Dienststandin.AnmeldenAsync(anna, Dienststandin.Anna);
		await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
		var fahrer = ben.GetRequiredService<Fahrtdienst>();
		await fahrer.MeldeAsync(new TelemetrieStand(TelemetrieZustand.Fahrt, "Euro Truck Simulator 2", 80));
		var dienst = anna.GetRequiredService<Fahrtdienst>();
		await dienst.StarteAsync();
		var benId = ben.GetRequiredService<SessionState>().User!.Id;
		Fahrerzeile? Zeile() => dienst.Bekannt.FirstOrDefault(z => z.UserId == benId);
		await Programm.WarteAsync(() => Zeile() is { WeltX: null });
		var karte = new LivekartenfensterViewModel(dienst, new Anhaengerkarte(anna.GetRequiredService<ApiClient>()));
		using var spiel = Standin.Spiel("""{ "start": { "x": -31234.5, "z": 10000 }, "schritte": [ { "was": "warten", "sekunden": 30 } ] }""");
		await spiel.Bereit;
		await fahrer.StarteAsync();
		ben.GetRequiredService<Lageleser>().Starte();
		await Programm.WarteAsync(() => Zeile()?.WeltX is not null);
		var x = Zeile()?.WeltX;
		karte.Verlasse();
		await fahrer.TrenneAsync();
		await dienst.TrenneAsync();
		Assert.Equal(-31234.5, x);
	}
}
