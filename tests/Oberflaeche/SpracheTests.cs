using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Jobs;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class SpracheTests
{
	/// <summary>
	/// Englisch gewählt: App baut das Fenster neu, und Hülle, Dashboard, Finanzen, Statistik und Dispo stehen in den Texten
	/// aus Sprachen/en.json.
	/// </summary>
	[AvaloniaFact]
	public async Task Englisch_zeigt_das_Fenster_englisch()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Fahrten heute"));
		try
		{
			Uebersetzung.Waehle("en");
			await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Trips today"));
			Assert.Contains("Trip", Programm.Texte(fenster));
			Assert.Contains("Trips today", Programm.Texte(fenster));
			Assert.Equal("MibeNix management system", fenster.Title);
			foreach (var (bereich, text) in new[] { (Bereich.Finanzen, "Living costs"), (Bereich.Statistik, "No trips in this selection."), (Bereich.Dispo, "Planning") })
			{
				shell.Bereich = bereich;
				await Programm.WarteAsync(() => Programm.Texte(fenster).Contains(text));
				Assert.Contains(text, Programm.Texte(fenster));
			}
		}
		finally
		{
			// Die anderen Tests lesen die deutschen Texte.
			Uebersetzung.Waehle("de");
			await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Planung"));
		}
	}

	/// <summary>Der Stempel des Auftragszettels zeigt den Zustand in der gewählten Sprache.</summary>
	[AvaloniaFact]
	public void Stempel_des_Auftragszettels_steht_englisch()
	{
		var zeile = new JobRow(1, "Maschinenteile", "berlin", "hamburg", "Bauer", "Hafenlager", 290, 0, 12_400, JobStatus.Laeuft,
			DateTime.Now, null, 18_000, 0, 0, "Scania", "R", false, "Anna Brandt", 1, SpielArt.Ets2);
		try
		{
			Uebersetzung.Waehle("en");
			var fenster = new Window { Content = Frachtbrief.Erzeuge(zeile) };
			fenster.Show();
			Assert.Contains("DRIVING", Programm.Texte(fenster));
			fenster.Close();
		}
		finally
		{
			Uebersetzung.Waehle("de");
		}
	}
}
