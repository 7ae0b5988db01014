using Avalonia.Headless.XUnit;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class SpracheTests
{
	/// <summary>Englisch gewählt: App baut das Fenster neu, und Hülle und Dashboard stehen in den Texten aus Sprachen/en.json.</summary>
	[AvaloniaFact]
	public async Task Englisch_zeigt_das_Fenster_englisch()
	{
		var fenster = Programm.Zeige();
		((ShellViewModel)fenster.DataContext!).Bereich = Bereich.Dashboard;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Fahrten heute"));
		try
		{
			Uebersetzung.Waehle("en");
			await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Trips today"));
			Assert.Contains("Trip", Programm.Texte(fenster));
			Assert.Contains("Trips today", Programm.Texte(fenster));
			Assert.Equal("MibeNix management system", fenster.Title);
		}
		finally
		{
			// Die anderen Tests lesen die deutschen Texte.
			Uebersetzung.Waehle("de");
			await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Fahrten heute"));
		}
	}
}
