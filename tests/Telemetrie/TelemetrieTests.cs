using System.Collections.Concurrent;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Telemetrie;

[Collection(Dienstsammlung.Name)]
public class TelemetrieTests
{
	/// <summary>App startet den Leser selbst (OnFrameworkInitializationCompleted); das Spiel kommt danach dazu.</summary>
	[AvaloniaFact]
	public async Task Lkw_Auftrag_und_Ereignisse_aus_dem_Spiel_kommen_beim_Leser_an()
	{
		// Eine eigene Fracht je Lauf: ein liegengebliebener Speicher eines früheren Laufs zählt nicht.
		var fracht = "Testfracht " + Guid.NewGuid().ToString("N")[..6];
		using var spiel = Standin.Spiel($$"""
			{ "takt": 50, "lkw": { "marke": "Volvo", "name": "FH16", "kennzeichen": "HH T 1" },
			  "schritte": [
			    { "was": "warten", "sekunden": 1.5 },
			    { "was": "annehmen", "sekunden": 1, "auftrag": { "fracht": "{{fracht}}", "vonStadt": "Berlin", "nachStadt": "Hamburg",
			        "km": 290, "kg": 18000, "erloes": 12400 } },
			    { "was": "fahren", "km": 5, "kmh": 80, "sekunden": 0.5 },
			    { "was": "ereignis", "art": "Maut", "betrag": 35, "sekunden": 1 },
			    { "was": "abliefern", "sekunden": 1 } ] }
			""");
		await spiel.Bereit;
		// Spielwache prüft höchstens alle 3 s, und der Leser von App fragt schon seit dem Start.
		await Programm.WarteAsync(() => Spielwache.SpielLaeuft);
		Assert.True(Spielwache.SpielLaeuft);

		var dienste = Programm.Dienste;
		var telemetrie = dienste.GetRequiredService<TelemetrieDienst>();
		var staende = new ConcurrentQueue<TelemetrieStand>();
		var ereignisse = new ConcurrentQueue<Spielereignis>();
		telemetrie.Geaendert += staende.Enqueue;
		telemetrie.Ereignis += ereignisse.Enqueue;
		await spiel.Ende.WaitAsync(TimeSpan.FromSeconds(20), TestContext.Current.CancellationToken);
		await Task.Delay(500, TestContext.Current.CancellationToken);

		var mitAuftrag = staende.FirstOrDefault(s => s.Fracht == fracht);
		Assert.NotNull(mitAuftrag);
		Assert.Equal((TelemetrieZustand.Fahrt, "Euro Truck Simulator 2", "Volvo", "FH16", "Berlin", "Hamburg", 12400L, 18000f),
			(mitAuftrag.Zustand, mitAuftrag.Spiel, mitAuftrag.LkwMarke, mitAuftrag.LkwName, mitAuftrag.VonStadt, mitAuftrag.NachStadt,
				mitAuftrag.Erloes, mitAuftrag.FrachtKg));
		Assert.Contains(staende, s => s.Fracht == fracht && s.Abgeliefert);
		// Jede Folgenummer kommt einmal an, obwohl der Ring in jedem Bild wieder gelesen wird.
		Assert.Equal(35f, Assert.Single(ereignisse, e => e.Art == Spielereignisart.Maut).Betrag);
		Assert.Single(ereignisse, e => e.Art == Spielereignisart.Abgeliefert);
		// Nach dem Ende meldet sich die Erweiterung ab: der Leser steht getrennt.
		Assert.Equal(TelemetrieZustand.Aus, telemetrie.Stand.Zustand);
	}
}
