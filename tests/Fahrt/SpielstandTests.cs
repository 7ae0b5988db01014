using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Dispo;
using MibeNix.Fahrt;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Fahrt;

[Collection(Dienstsammlung.Name)]
public class SpielstandTests
{
	/// <summary>
	/// Der Spiel-Stand-in speichert Bens Profil unter einem eigenen HOME; die Fahrtseite liest den Stand selbst, sobald Bens Dispo-Plan
	/// (Saat: Auftrag #430, Tradeaux Berlin → Sellplan Dresden) da ist, und legt die Fahrt als Angebot und als eigenen Auftrag hinein.
	/// </summary>
	[AvaloniaFact]
	public async Task Legt_die_Dispofahrt_in_den_Spielstand()
	{
		var home = Environment.GetEnvironmentVariable("HOME");
		Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("mibenix-home-").FullName);
		try
		{
			using (var spiel = Standin.Spiel("""
				{ "takt": 50, "profil": { "name": "Ben", "anhaenger": "curtainside", "firmen": { "berlin": [ "tradeaux" ], "dresden": [ "sellplan" ] } },
				  "schritte": [ { "was": "speichern" } ] }
				""", "Gespeichert"))
				await spiel.Ende.WaitAsync(TimeSpan.FromSeconds(20), TestContext.Current.CancellationToken);
			var dienste = Programm.Baue();
			var fahrt = dienste.GetRequiredService<FahrtViewModel>();
			await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Ben);
			await Programm.WarteAsync(() => fahrt.GewaehlterSpielstand is not null);

			await fahrt.InsSpielLegenCommand.ExecuteAsync(null);
			Assert.StartsWith("1 Fahrt liegt im Spiel.", fahrt.Spielstandmeldung);
			await fahrt.MitEigenemAnhaengerCommand.ExecuteAsync(null);
			Assert.Contains("Baustoffe nach Dresden ist jetzt dein Auftrag im Spiel.", fahrt.Spielstandmeldung);
			var stand = File.ReadAllText(Path.Combine(fahrt.GewaehlterSpielstand!.Pfad, "game.sii"));
			Assert.Contains("\njob_offer_data : _nameless.7073.", stand);
			Assert.Contains("\n current_job: _nameless.7073.", stand);
		}
		finally { Environment.SetEnvironmentVariable("HOME", home); }
	}

	/// <summary>
	/// Zwei Fahrten ab Tradeaux in Berlin in einem Durchlauf, die Firma hat ein Angebot mit Anhängerplatz (wie im Stand des Spiel-Stand-ins):
	/// die erste übernimmt den Platz, die zweite darf die erste dabei nicht verdrängen; beide stehen im Stand.
	/// </summary>
	[Fact]
	public void Zwei_Fahrten_ab_einer_Firma_bleiben_beide_im_Stand()
	{
		const string stand = "SiiNunit\n{\neconomy : _nameless.2 {\n game_time: 1000\n}\n"
			+ "company : company.volatile.tradeaux.berlin {\n job_offer: 1\n job_offer[0]: _nameless.a.1\n discovered: false\n}\n"
			+ "job_offer_data : _nameless.a.1 {\n target: \"sellplan.dresden\"\n cargo: cargo.goods\n company_truck: null\n"
			+ " trailer_variant: trailer.scs.box.single_3.curtain\n trailer_definition: trailer_def.scs.box.single_3.curtain\n units_count: 20\n"
			+ " fill_ratio: 1\n trailer_place: 1\n trailer_place[0]: (0, 0, 0) (1; 0, 0, 0)\n}\n"
			+ "company : company.volatile.sellplan.dresden {\n job_offer: 0\n discovered: false\n}\n}\n";
		Spielstandauftrag Fahrt(int etappe) => new(etappe, 0, Ladungsart.Plane, "Baustoffe", "goods", "Tradeaux", "Berlin", "tradeaux", "berlin",
			"Sellplan", "Dresden", "sellplan", "dresden", 190);

		var ergebnis = Spielstandschreiber.LegeAlle(stand, [Fahrt(1), Fahrt(2)]);

		Assert.StartsWith("2 Fahrten liegen im Spiel.", ergebnis.Text);
		Assert.Contains("\njob_offer_data : _nameless.7073.1.1 {\n", ergebnis.Klartext);
		Assert.Contains("\njob_offer_data : _nameless.7073.2.1 {\n", ergebnis.Klartext);
	}
}
