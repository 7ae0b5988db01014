using MibeNix.Services;
using MibeNix.Spedition;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Konto;

[Collection(Dienstsammlung.Name)]
public class ApiZugangTests
{
	/// <summary>Ein Paket, das Apipaketregeln nicht kennt, gibt Anna keinen Schlüssel, sondern den Text der Seite.</summary>
	[Fact]
	public async Task Unbekanntes_Paket_gibt_keinen_Schluessel()
	{
		using var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Anna);
		var seite = new ApiZugangViewModel(dienste.GetRequiredService<ApiClient>(), dienste.GetRequiredService<SessionState>(),
			dienste.GetRequiredService<IZwischenablage>());
		await Programm.WarteAsync(() => !seite.Laedt);
		seite.GewaehltesPaket = 3;
		await seite.ErzeugeCommand.ExecuteAsync(null);
		Assert.Equal(("Dieses Paket gibt es nicht.", ""), (seite.Fehler, seite.NeuerSchluessel));
	}
}
