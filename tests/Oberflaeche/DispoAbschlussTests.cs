using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Jobs;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

/// <summary>Ein Fahrauftrag der Dispo, der fertig gefahren wird, gegen den Webdienst-Stand-in (Saat: stubs/dienst/saat.json).</summary>
[Collection(Dienstsammlung.Name)]
public class DispoAbschlussTests
{
	/// <summary>
	/// Anna holt 10 t „Möbel“ (Saat: Angebot #421, Berlin → Hamburg) und teilt sie Ben zu (ohne Anhänger, damit „Plane 1“ für die anderen
	/// Tests in Berlin bleibt); Bens Ablieferung der Fahrt, wie der Auftragswächter sie meldet, ist die Ankunft der Etappe: die Dispo-Seite
	/// zeigt den Auftrag erledigt, die Kasse hat seinen Preis.
	/// </summary>
	[AvaloniaFact]
	public async Task Ankunft_der_Etappe_zahlt_den_Auftrag()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var auftrag = (await api.AngebotUebernehmenAsync(421, 10m)).Auftraege.Where(a => a.Fracht == "Möbel").MaxBy(a => a.Id)!;
		await api.FahrauftragZuteilenAsync(auftrag.Id, 2, 0);

		using var ben = Programm.Baue();
		await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
		var buch = ben.GetRequiredService<IAuftragsbuch>();
		var fahrt = await buch.StarteAsync(new Auftragsstart("Möbel", "Berlin", "Hamburg", "Tradeaux", "Posped", 289, 10000, 6200, "Scania", "R", 0, 0));
		await buch.BeendeAsync(fahrt.Id, new Auftragsende(6200, 291, 0, 0, 0.5f, 0, 85, "Scania", "R", "Berlin", "Hamburg", "Tradeaux", "Posped", 10000));

		shell.Bereich = Bereich.Dispo;
		ToggleButton? Auftraege() => Programm.Bild(fenster).OfType<DispoAnsicht>().SelectMany(s => Programm.Bild(s)).OfType<ToggleButton>()
			.FirstOrDefault(k => k.IsEffectivelyVisible && Equals(k.Content, "Aufträge"));
		await Programm.WarteAsync(() => Auftraege() is not null);
		if (Auftraege()!.IsChecked != true) Auftraege()!.Command!.Execute(null);
		bool Erledigt() => Programm.Bild(fenster).OfType<TextBlock>()
			.Any(t => t.IsEffectivelyVisible && t.DataContext is Planungszeile z && z.Id == auftrag.Id && t.Text == "erledigt");
		await Programm.WarteAsync(Erledigt);
		Assert.True(Erledigt());
		var buchung = Assert.Single((await api.SpeditionskontoAsync()).Buchungen, b => b.Reference.StartsWith($"Dispo-Auftrag #{auftrag.Id}:"));
		Assert.Equal(auftrag.PreisCents, buchung.AmountCents);
	}
}
