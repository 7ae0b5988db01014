using Microsoft.Extensions.DependencyInjection;
using Avalonia.Headless.XUnit;
using MibeNix.Oberflaeche.Bereiche.Konto;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Oberflaeche.Views;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class StartTests
{
	/// <summary>Ohne Sitzung zeigt das Hauptfenster, das App öffnet, die Anmeldung (die App der Testläufe teilen sich alle Tests).</summary>
	[AvaloniaFact]
	public async Task Hauptfenster_oeffnet_auf_der_Anmeldung()
	{
		var fenster = Assert.IsType<HauptFenster>(Programm.Zeige());
		var shell = Assert.IsType<ShellViewModel>(fenster.DataContext);
		Programm.Dienste.GetRequiredService<MibeNix.Services.SessionState>().Set(null);
		await Programm.WarteAsync(() => Programm.Bild(fenster).OfType<AnmeldungAnsicht>().Any());
		Assert.Single(Programm.Bild(fenster).OfType<AnmeldungAnsicht>());
		Assert.IsType<AnmeldungViewModel>(shell.CurrentPage);
	}
}
