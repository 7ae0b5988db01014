using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Admin;

[Collection(Dienstsammlung.Name)]
public class AdminlageTests
{
	/// <summary>Die Übersicht zeigt unter den Gruppen je Bereich eine Kachel mit seiner Erklärung; die Kachel "Tickets" zählt Bens neues Ticket mit.</summary>
	[AvaloniaFact]
	public async Task Uebersicht_zeigt_Kacheln_der_Bereiche()
	{
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		var betreff = "Spiegel " + Guid.NewGuid().ToString("N")[..6];
		await fahrer.GetRequiredService<ApiClient>().TicketAnlegenAsync(new Ticketwunsch(betreff, "Der Spiegel wackelt."));

		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Dashboard);
		await Programm.WarteAsync(() => Steht(panel, "Zahlen auffrischen"));
		await ((IAsyncRelayCommand)Knopf(panel, "Zahlen auffrischen").Command!).ExecuteAsync(null);
		Button? Kachel(Adminbereich bereich) => Programm.Bild(panel).OfType<Button>()
			.FirstOrDefault(b => b.IsEffectivelyVisible && b.DataContext is Uebersichtskachel k && k.Bereich == bereich);
		await Programm.WarteAsync(() => Kachel(Adminbereich.Tickets) is not null);

		Assert.True(vm.Uebersicht!.OffeneTickets > 0);
		Assert.Equal(vm.Uebersicht.OffeneTickets.ToString("N0"), ((Uebersichtskachel)Kachel(Adminbereich.Tickets)!.DataContext!).Zahl);
		Assert.NotNull(Kachel(Adminbereich.Lage));
		Assert.Contains(Adminbereiche.Info(Adminbereich.Lage).Erklaerung, Sichtbar(Kachel(Adminbereich.Lage)!));
		panel.Close();
		await Dienststandin.SchliesseAsync(fahrer, betreff);
	}

	/// <summary>
	/// Bens gemeldeter Stand mit Auftrag steht unter "Gerade unterwegs", Claras seit März offene Fahrt der Saat als liegengeblieben
	/// ohne Lebenszeichen; der Abbrechen-Knopf ihrer Zeile bricht genau diese Fahrt ab, danach liegt sie nicht mehr.
	/// </summary>
	[AvaloniaFact]
	public async Task Lage_zeigt_laufende_und_liegengebliebene_Fahrten()
	{
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		var api = fahrer.GetRequiredService<ApiClient>();
		var fracht = "Lage " + Guid.NewGuid().ToString("N")[..6];
		await api.MeldeFahrtAsync(new { Game = "ETS2", SpeedKmh = 83f, HasJob = true, CargoName = fracht, SourceCity = "Berlin", DestCity = "Hamburg", RestKm = 120f, IsPaused = false });
		try
		{
			var (panel, vm) = await OeffnePanelAsync(Adminbereich.Lage);
			await Programm.WarteAsync(() => Sichtbar(panel).Any(t => t?.Contains(fracht) == true));
			Assert.Contains(Sichtbar(panel), t => t?.Contains(fracht) == true);
			Assert.Contains(vm.Lage!.Unterwegs, z => z.Name == "Ben Kowalski" && z.Tempo == 83);

			Button? Abbrechen() => Programm.Bild(panel).OfType<Button>().FirstOrDefault(b => b.IsEffectivelyVisible
				&& b.DataContext is Liegengeblieben { Name: "Clara Vogt" } && Equals(ToolTip.GetTip(b), "Fahrt abbrechen, der Fahrer bekommt eine Nachricht"));
			await Programm.WarteAsync(() => Abbrechen() is not null);
			var liegt = (Liegengeblieben)Abbrechen()!.DataContext!;
			Assert.True(liegt.OhneLebenszeichen);
			await ((IAsyncRelayCommand)Abbrechen()!.Command!).ExecuteAsync(Abbrechen()!.CommandParameter);

			Assert.DoesNotContain(vm.Lage!.Liegt, f => f.AuftragId == liegt.AuftragId);
			Assert.Contains(await Programm.Dienste.GetRequiredService<ApiClient>().AdminFahrtenAsync("", Fahrtenfilter.Abgebrochen), f => f.Id == liegt.AuftragId);
			panel.Close();
		}
		finally { await api.MeldeAbAsync(); }
	}

	/// <summary>
	/// Steht Bens Spiel mitten im Auftrag im Menü (der Pausenschalter des Spiels), meldet sein Fahrtdienst die Pause, und die Lage zählt
	/// ihn unter "Pausiert" statt unter "Fahren gerade".
	/// </summary>
	[AvaloniaFact]
	public async Task Pause_im_Spiel_steht_in_der_Lage()
	{
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		var fracht = "Pause " + Guid.NewGuid().ToString("N")[..6];
		await fahrer.GetRequiredService<Fahrtdienst>().MeldeAsync(new TelemetrieStand(TelemetrieZustand.Menue, "Euro Truck Simulator 2")
			{ Fracht = fracht, AnhaengerDran = true, FrachtKg = 18000, VonStadt = "Berlin", NachStadt = "Hamburg" });
		try
		{
			var (panel, vm) = await OeffnePanelAsync(Adminbereich.Lage);
			await Programm.WarteAsync(() => vm.Lage?.Unterwegs.Any(z => z.Fracht == fracht) == true);
			Assert.True(vm.Lage!.Unterwegs.Single(z => z.Fracht == fracht).Pausiert);
			Assert.True(vm.Lage.Pausiert >= 1);
			panel.Close();
		}
		finally { await fahrer.GetRequiredService<ApiClient>().MeldeAbAsync(); }
	}

	/// <summary>
	/// Ben verlässt das Spiel, dessen Prozess noch läuft: sein Fahrtdienst hält den Stand ohne Spiel im Nachlauf zurück und meldet ihn danach,
	/// und die Lage zählt Ben nicht mehr unterwegs.
	/// </summary>
	[AvaloniaFact]
	public async Task Spielende_steht_nach_dem_Nachlauf_in_der_Lage()
	{
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		using var spiel = Standin.Spiel("""{ "schritte": [ { "was": "warten", "sekunden": 60 } ] }""");
		await spiel.Bereit;
		// Das Programm liest das Spiel mit; als Anna angemeldet meldet es nicht für Ben.
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var fracht = "Ende " + Guid.NewGuid().ToString("N")[..6];
		var dienst = fahrer.GetRequiredService<Fahrtdienst>();
		await dienst.MeldeAsync(new TelemetrieStand(TelemetrieZustand.Fahrt, "Euro Truck Simulator 2") { Fracht = fracht, AnhaengerDran = true, FrachtKg = 18000, NachStadt = "Hamburg" });
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		Assert.Contains((await api.LageAsync()).Unterwegs, z => z.Fracht == fracht);
		await dienst.MeldeAsync(new TelemetrieStand(TelemetrieZustand.KeinSpiel, null, 0));
		await Task.Delay(Fahrtdienst.Spielnachlauf + TimeSpan.FromSeconds(2), TestContext.Current.CancellationToken);
		Assert.DoesNotContain((await api.LageAsync()).Unterwegs, z => z.Fracht == fracht);
	}

	/// <summary>
	/// Die Chips der Fahrten: "Auffällig" listet Bens eben in unter einer Minute abgelieferte Fahrt, "Über 1 Tag offen" nicht (abgeliefert,
	/// nicht abgerechnet), sondern genau die Fahrten, die länger als Fahrtenregeln.OffenTage laufen; die Zahl am Chip zählt dieselben.
	/// </summary>
	[AvaloniaFact]
	public async Task Fahrtenchips_listen_offene_und_auffaellige_Fahrten()
	{
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		var api = fahrer.GetRequiredService<ApiClient>();
		var schnell = await api.AuftragStartenAsync(new Auftragsstart("Chips", "Berlin", "Hamburg", "Tradeaux", "Posped", 290, 12000, 15000, "Scania", "R", 0, 0));
		await api.AuftragBeendenAsync(schnell.Id, new Auftragsende(15000, 240, 0, 0, 0, 0, 95, "Scania", "R", "Berlin", "Hamburg", "Tradeaux", "Posped", 12000));

		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Fahrten);
		await Programm.WarteAsync(() => vm.FahrtenListe.Any(f => f.Id == schnell.Id));
		var offen = vm.FahrtenListe.Where(f => f.Laeuft && DateTime.UtcNow - f.Gestartet > TimeSpan.FromDays(Fahrtenregeln.OffenTage)).Select(f => f.Id).ToList();
		async Task<List<int>> Chip(Fahrtenfilter filter)
		{
			Button? Knopf() => Programm.Bild(panel).OfType<Button>().FirstOrDefault(b => b.IsEffectivelyVisible && b.DataContext is Fahrtenfilterchip c && c.Filter == filter);
			await Programm.WarteAsync(() => Knopf() is not null);
			Knopf()!.Command!.Execute(Knopf()!.CommandParameter);
			await Programm.WarteAsync(() => vm.Fahrtenfilterliste.Any(c => c.Filter == filter && c.Gewaehlt));
			Assert.Equal("", vm.Fehler);
			Assert.Equal($"{Fahrtenregeln.Filtername(filter)} {vm.FahrtenListe.Count}", vm.Fahrtenfilterliste.Single(c => c.Filter == filter).Text);
			return [.. vm.FahrtenListe.Select(f => f.Id)];
		}

		Assert.Contains(schnell.Id, await Chip(Fahrtenfilter.Auffaellig));
		Assert.Equal(offen, await Chip(Fahrtenfilter.Liegt));
		panel.Close();
	}

	static IEnumerable<string?> Sichtbar(Visual wurzel) =>
		Programm.Bild(wurzel).OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text);

	static Button Knopf(Visual wurzel, string text) =>
		Programm.Bild(wurzel).OfType<Button>().First(b => b.IsEffectivelyVisible && Equals(b.Content, text));

	static bool Steht(Visual wurzel, string knopf) =>
		Programm.Bild(wurzel).OfType<Button>().Any(b => b.IsEffectivelyVisible && Equals(b.Content, knopf));

	internal static async Task<(AdminpanelFenster, AdminpanelViewModel)> OeffnePanelAsync(Adminbereich bereich)
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.HasCompany);
		shell.OeffneAdminpanelCommand.Execute(null);
		await Programm.WarteAsync(() => fenster.OwnedWindows.OfType<AdminpanelFenster>().Any());
		var panel = fenster.OwnedWindows.OfType<AdminpanelFenster>().First();
		var vm = (AdminpanelViewModel)panel.DataContext!;
		vm.Bereich = bereich;
		return (panel, vm);
	}
}
