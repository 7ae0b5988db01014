using Avalonia.Headless.XUnit;
using MibeNix.Fahrt;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Telemetrie;

[Collection(Dienstsammlung.Name)]
public class MitschriftTests
{
	/// <summary>Ein Auftrag im Spiel, den die App nicht mitschreibt: nach 12 s meldet die Fahrtseite ihre Warnung, ohne Spiel nimmt sie sie zurück.</summary>
	[AvaloniaFact]
	public async Task Fahrt_ohne_Mitschrift_warnt_nach_zwoelf_Sekunden()
	{
		var fahrt = Programm.Dienste.GetRequiredService<FahrtViewModel>();
		var gemeldet = new List<bool>();
		fahrt.PropertyChanged += (_, e) =>
		{
			if (e.PropertyName == nameof(FahrtViewModel.ZeigeOhneMitschrift)) gemeldet.Add(fahrt.ZeigeOhneMitschrift);
		};
		using var spiel = Standin.Spiel("""
			{ "takt": 100, "lkw": { "marke": "Scania", "name": "R" },
			  "schritte": [
			    { "was": "warten", "sekunden": 1 },
			    { "was": "annehmen", "sekunden": 16, "auftrag": { "fracht": "Stahl", "frachtKennung": "steel", "vonStadt": "Berlin",
			        "nachStadt": "Hamburg", "km": 290, "kg": 18000, "erloes": 12400 } } ] }
			""");
		await spiel.Bereit;
		await Programm.WarteAsync(() => fahrt.Stand.IstSpielauftrag);
		Assert.False(fahrt.ZeigeOhneMitschrift);

		await spiel.Ende.WaitAsync(TimeSpan.FromSeconds(30), TestContext.Current.CancellationToken);
		await Programm.WarteAsync(() => gemeldet.Count >= 2);
		Assert.Equal([true, false], gemeldet);
	}
}
