using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Jobs;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class SprachseitenTests
{
	/// <summary>Englisch gewählt: Finanzen, Statistik und Dispo zeigen ihre festen Texte aus Sprachen/en.json.</summary>
	[AvaloniaFact]
	public async Task Englisch_zeigt_Finanzen_Statistik_und_Dispo_englisch()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Finanzen;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Lebenskosten"));
		try
		{
			Uebersetzung.Waehle("en");
			await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Living costs"));
			Assert.Contains("Living costs", Programm.Texte(fenster));
			shell.Bereich = Bereich.Statistik;
			await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("No trips in this selection."));
			Assert.Contains("No trips in this selection.", Programm.Texte(fenster));
			shell.Bereich = Bereich.Dispo;
			await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Planning"));
			Assert.Contains("Planning", Programm.Texte(fenster));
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
