using Avalonia.Headless.XUnit;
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
}
