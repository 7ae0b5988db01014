using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Karte;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Karte;

[Collection(Dienstsammlung.Name)]
public class KartendienstTests(Dienststandin dienst)
{
	/// <summary>Das Blatt der Grundkarte, wie die Spielkarte es holt: Grenzen, Orte und Aufbau vom Kartenserver.</summary>
	[Fact]
	public async Task Blatt_der_Grundkarte_kommt_vom_Kartenserver()
	{
		_ = dienst; // startet den Stand-in und setzt MIBENIX_KARTEN_URL
		using var anbieter = Programm.Baue();
		var karte = anbieter.GetRequiredService<Kartendienst>();

		var blatt = await karte.HoleAnsichtAsync(karte.Wahl.Ordner(SpielArt.Ets2));

		Assert.NotNull(blatt);
		Assert.True(blatt.Grenzen.X1 < blatt.Grenzen.X2 && blatt.Grenzen.MinZoom < blatt.Grenzen.MaxZoom);
		Assert.Equal("Hamburg", blatt.Finde("hamburg")?.Name);
		Assert.True(blatt.Aufbau.AllesAn(karte.Wahl.AusIn(Kartenwahl.Ets2Standard)));
		Assert.Equal(Kartenaufbau.Grundordner, blatt.Aufbau.Voll);
	}
}
