using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Fahrt;

[Collection(Dienstsammlung.Name)]
public class FahrtzustandTests
{
	/// <summary>Hält das Spiel an (Schritt pausieren), steht als Zustand der Fahrtseite "Pause", nicht "Keine Verbindung".</summary>
	[AvaloniaFact]
	public async Task Pause_im_Spiel_steht_als_Zustand_der_Fahrtseite()
	{
		var fenster = Programm.Zeige();
		((ShellViewModel)fenster.DataContext!).Bereich = Bereich.Fahrt;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Ben);
		using var spiel = Standin.Spiel("""
			{ "takt": 50, "schritte": [ { "was": "warten", "sekunden": 2 }, { "was": "pausieren", "sekunden": 15 } ] }
			""");
		await spiel.Bereit;
		bool Pause() => Programm.Bild(fenster).OfType<FahrtAnsicht>().SelectMany(Programm.Bild).OfType<TextBlock>()
			.Any(t => t.IsEffectivelyVisible && t.Text == "Pause");
		for (var i = 0; i < 2 && !Pause(); i++) await Programm.WarteAsync(Pause);
		Assert.True(Pause());
	}
}
