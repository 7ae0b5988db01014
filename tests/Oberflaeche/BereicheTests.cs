using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using MibeNix.Auftraege;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Finanzen;
using MibeNix.Niederlassungen;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Oberflaeche.Bereiche.Fahren;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Oberflaeche.Handy;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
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
	[InlineData(Bereich.Dispo, typeof(DispoAnsicht), "Plane 1, 24 t", null)]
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

	/// <summary>Die Fahrzeugkachel einer Niederlassung warnt rot vor fälligen Prüfungen (Saat: Berliner Lkw ohne Prüfstand, also seit dem Kauf fällig).</summary>
	[AvaloniaFact]
	public async Task Fahrzeugkachel_warnt_vor_faelligen_Pruefungen()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Spedition;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		((SpeditionViewModel)shell.CurrentPage!).Bereich = Speditionsbereich.Niederlassungen;
		NiederlassungenAnsicht? Seite() => Programm.Bild(fenster).OfType<NiederlassungenAnsicht>().FirstOrDefault();
		await Programm.WarteAsync(() => Seite()?.DataContext is NiederlassungenViewModel vm && vm.Meine.Any(k => k.Stadt == "Berlin"));
		var modell = (NiederlassungenViewModel)Seite()!.DataContext!;
		modell.Gewaehlte = modell.Meine.First(k => k.Stadt == "Berlin");
		await Programm.WarteAsync(() => Programm.Texte(Seite()!).Any(t => t.Contains("SP und HU sind fällig")));
		Assert.Contains(Programm.Texte(Seite()!), t => t.Contains("SP und HU sind fällig"));
	}

	/// <summary>Ein laufender Auftrag, gemeldet wie der Auftragswächter die Annahme meldet, steht als Kachel oben auf der Auftragsseite.</summary>
	[AvaloniaFact]
	public async Task Laufender_Auftrag_steht_als_Kachel_auf_der_Auftragsseite()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var buch = Programm.Dienste.GetRequiredService<IAuftragsbuch>();
		var fracht = "Kachel " + Guid.NewGuid().ToString("N")[..6];
		var laufend = await buch.StarteAsync(new Auftragsstart(fracht, "Berlin", "Hamburg", "Bauer Schwerlast", "Hafenlager Nord",
			290, 18000, 12400, "Scania", "R", 0, 1));
		try
		{
			shell.Bereich = Bereich.Auftraege;
			bool Kachel() => Programm.Bild(fenster).OfType<Border>().Any(b => b.Classes.Contains("unterwegs")
				&& b.DataContext is Auftragskarte { Zeile.CargoName: var name } && name == fracht);
			await Programm.WarteAsync(Kachel);
			Assert.True(Kachel());
		}
		finally { await buch.BrichAbAsync(laufend.Id); }
	}

	/// <summary>Eine Buchung auf dem Speditionskonto steht auf der Finanzseite unter ihrem Tag, mit Datum und Anzahl im Kopf.</summary>
	[AvaloniaFact]
	public async Task Buchungstag_steht_mit_Datum_auf_der_Finanzseite()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.Dienste.GetRequiredService<ApiClient>().SpeditionBuchenAsync(1, new Speditionsbuchungswunsch(12345, "Tagesprobe"));
		shell.Bereich = Bereich.Finanzen;
		// Erst wenn die Seite fertig geladen hat (zuletzt die Stände der übrigen Karten): eine Wahl während des Ladens verwirft sie.
		bool Geladen(Kontokarte k) => k.Wahl.Art == Kontoart.Speditionskonto && k.Standtext.Length > 0;
		await Programm.WarteAsync(() => shell.CurrentPage is FinanzenViewModel f && f.Karten.Any(Geladen));
		var finanzen = (FinanzenViewModel)shell.CurrentPage!;
		finanzen.WaehleKarteCommand.Execute(finanzen.Karten.First(Geladen));
		IEnumerable<string> Zeilen() => Programm.Bild(fenster).OfType<TextBlock>().SelectMany(t => t.Inlines ?? []).OfType<Run>().Select(r => r.Text ?? "");
		bool Kopf() => finanzen.SichtbareTage.FirstOrDefault() is { } tag && Zeilen().Contains(tag.Ueberschrift) && Zeilen().Contains(tag.Anzahltext);
		await Programm.WarteAsync(Kopf);
		Assert.True(Kopf());
	}

	/// <summary>Der Lagerteil der Handy-Werkstatt zeigt unter den Regalen der gewählten Niederlassung die Kasse ihrer Firma.</summary>
	[AvaloniaFact]
	public async Task Handylager_zeigt_die_Kasse()
	{
		var shell = (ShellViewModel)Programm.Zeige().DataContext!;
		shell.Bereich = Bereich.Spedition;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		var wartung = ((SpeditionViewModel)shell.CurrentPage!).Wartung;
		var ansicht = new HandyWerkstattAnsicht { DataContext = wartung };
		new Window { Content = ansicht }.Show();
		wartung.IstLager = true;
		await wartung.InitializeAsync();
		await Programm.WarteAsync(() => Programm.Texte(ansicht).Any(t => t.EndsWith("in der Kasse")));
		Assert.Contains(Programm.Texte(ansicht), t => t.EndsWith("in der Kasse"));
	}
}
