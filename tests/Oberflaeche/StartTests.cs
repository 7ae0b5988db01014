using Avalonia.Headless.XUnit;
using MibeNix.Oberflaeche.Bereiche.Konto;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Oberflaeche.Views;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class StartTests
{
	/// <summary>Ohne gespeicherte Sitzung öffnet App das Hauptfenster auf der Anmeldung.</summary>
	[AvaloniaFact]
	public async Task Hauptfenster_oeffnet_auf_der_Anmeldung()
	{
		var fenster = Assert.IsType<HauptFenster>(Programm.Zeige());
		var shell = Assert.IsType<ShellViewModel>(fenster.DataContext);
		await Programm.WarteAsync(() => Programm.Bild(fenster).OfType<AnmeldungAnsicht>().Any());
		Assert.Single(Programm.Bild(fenster).OfType<AnmeldungAnsicht>());
		Assert.IsType<AnmeldungViewModel>(shell.CurrentPage);
	}
}
