using Avalonia;
using Avalonia.Headless.XUnit;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Spedition;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class BereicheTests
{
	/// <summary>Angemeldet öffnet die Hülle jeden Bereich, wie ihr Menü ihn wählt, mit Daten aus dem Dienst (Saat: stubs/dienst/saat.json).</summary>
	[AvaloniaTheory]
	[InlineData(Bereich.Dashboard, typeof(DashboardAnsicht), "€ brutto", null)]
	[InlineData(Bereich.Fahrt, typeof(FahrtAnsicht), "Keine Verbindung", null)]
	[InlineData(Bereich.Auftraege, typeof(AuftraegeAnsicht), " offen", null)]
	[InlineData(Bereich.Spedition, typeof(SpeditionAnsicht), "06.01.2025", null)]
	[InlineData(Bereich.Finanzen, typeof(FinanzenAnsicht), "[NLL] Anna Brandt", null)]
	[InlineData(Bereich.Statistik, typeof(StatistikAnsicht), "Letzte 15 Fahrten", null)]
	[InlineData(Bereich.Dispo, typeof(DispoAnsicht), "Tradeaux, Berlin → Sellplan, Dresden", null)]
	[InlineData(Bereich.Profil, typeof(ProfilAnsicht), "Anna Brandt", null)]
	[InlineData(Bereich.Spedition, typeof(NiederlassungenAnsicht), "Hamburg, Deutschland", Speditionsbereich.Niederlassungen)]
	public async Task Seite_des_Bereichs_oeffnet_mit_Daten_des_Dienstes(Bereich bereich, Type ansicht, string wert, Speditionsbereich? reiter)
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = bereich;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		if (reiter is { } r)
		{
			await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
			((SpeditionViewModel)shell.CurrentPage!).Bereich = r;
		}
		Visual? Seite() => Programm.Bild(fenster).FirstOrDefault(ansicht.IsInstanceOfType);
		await Programm.WarteAsync(() => Seite() is { } seite && Programm.Texte(seite).Any(t => t.Contains(wert)));
		Assert.Contains(Programm.Texte(Assert.IsAssignableFrom<Visual>(Seite())), t => t.Contains(wert));
	}
}
