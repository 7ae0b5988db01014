using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Dispo;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

/// <summary>Die Dispo-Seite, wie die Hülle sie öffnet, gegen den Webdienst-Stand-in (Saat: stubs/dienst/saat.json).</summary>
[Collection(Dienstsammlung.Name)]
public class DispoSeiteTests
{
	/// <summary>
	/// Annas Dispo gegen einen eigenen Dienst mit der Saat, für einen Test, der die Saat ändert, die die anderen Tests brauchen.
	/// </summary>
	private static Task MitEigenemDienstAsync(Func<ServiceProvider, DispoViewModel, Task> was) =>
		Dienststandin.MitEigenemDienstAsync(Dienststandin.Anna, async anna =>
		{
			var dispo = anna.GetRequiredService<DispoViewModel>();
			await dispo.InitializeAsync();
			await was(anna, dispo);
		});

	/// <summary>Klappt die Aufträge der Planung auf, wie der Knopf „Aufträge“ neben ihrem Titel; zu Beginn sind sie zugeklappt.</summary>
	private static async Task KlappeAuftraegeAufAsync(Window fenster)
	{
		ToggleButton? Knopf() => Programm.Bild(fenster).OfType<DispoAnsicht>().SelectMany(s => Programm.Bild(s)).OfType<ToggleButton>()
			.FirstOrDefault(k => k.IsEffectivelyVisible && Equals(k.Content, "Aufträge"));
		await Programm.WarteAsync(() => Knopf() is not null);
		if (Knopf()!.IsChecked != true) Knopf()!.Command!.Execute(null);
	}

	/// <summary>Der Löschknopf einer Planungszeile (Saat: Auftrag #430) stellt auf der Seite die Rückfrage vor dem Löschen.</summary>
	[AvaloniaFact]
	public async Task Planungszeile_fragt_vor_dem_Loeschen()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dispo;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await KlappeAuftraegeAufAsync(fenster);
		Button? Loeschen() => Programm.Bild(fenster).OfType<DispoAnsicht>().SelectMany(s => Programm.Bild(s)).OfType<Button>()
			.FirstOrDefault(k => k.DataContext is Planungszeile { Id: 430 } && k.IsEffectivelyVisible && Equals(k.Content, "Löschen"));
		await Programm.WarteAsync(() => Loeschen() is not null);
		var knopf = Assert.IsType<Button>(Loeschen());
		knopf.Command!.Execute(knopf.CommandParameter);
		bool Frage() => Programm.Bild(fenster).OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text?.StartsWith("Wirklich löschen?") == true);
		await Programm.WarteAsync(Frage);
		Assert.True(Frage());
	}

	/// <summary>
	/// Der Rückfrachtknopf des Anhängers (Saat: Auftrag #430 Berlin → Dresden auf „Plane 1“) öffnet die Wahl in der Seitenleiste; eine
	/// andere Ladung gewählt, legt „Rückfracht anlegen“ sie an, und die Planung zeigt sie als Rückfracht zu #430.
	/// </summary>
	[AvaloniaFact]
	public async Task Rueckfracht_wird_gewaehlt_und_angelegt()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dispo;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		Button? Knopf(string text) => Programm.Bild(fenster).OfType<DispoAnsicht>().SelectMany(s => Programm.Bild(s)).OfType<Button>()
			.FirstOrDefault(k => k.IsEffectivelyVisible && Equals(k.Content, text));
		void Druecke(Button knopf) => knopf.Command!.Execute(knopf.CommandParameter);
		await KlappeAuftraegeAufAsync(fenster);
		await Programm.WarteAsync(() => Knopf("Rückfracht nach Berlin") is not null);
		Druecke(Knopf("Rückfracht nach Berlin")!);
		ComboBox? Ladung() => Programm.Bild(fenster).OfType<ComboBox>().FirstOrDefault(c => c.Name == "Rueckladungswahl" && c.IsEffectivelyVisible);
		await Programm.WarteAsync(() => Ladung() is { ItemCount: > 1 });
		var ladung = Assert.IsType<ComboBox>(Ladung());
		ladung.SelectedItem = ladung.Items.OfType<Rueckfrachtladung>().Single(l => l.Fracht == "Papier");
		await Programm.WarteAsync(() => Knopf("Rückfracht anlegen") is { IsEffectivelyEnabled: true });
		Druecke(Knopf("Rückfracht anlegen")!);
		bool Rueckfracht() => Programm.Texte(fenster).Contains("Rückfracht zu #430")
			&& Programm.Texte(fenster).Any(t => t.StartsWith("Rückfracht Papier nach Berlin angelegt."));
		await Programm.WarteAsync(Rueckfracht);
		Assert.True(Rueckfracht());
	}

	/// <summary>
	/// Zu #430 legt Anna an anderer Stelle eine Rückfracht an, während die Seite noch den Knopf dafür zeigt: gedrückt, sagt die Seite, dass
	/// es sie schon gibt. Ein eigener Dienst mit der Saat, damit #430 den anderen Tests ohne Rückfracht bleibt.
	/// </summary>
	[AvaloniaFact]
	public async Task Schon_angelegte_Rueckfracht_sagt_die_Seite_an()
	{
		await MitEigenemDienstAsync(async (anna, dispo) =>
		{
			var zeile = dispo.Trailer.Single(z => z.Rueckfrachthin?.Id == 430);
			var api = anna.GetRequiredService<ApiClient>();
			var start = (await api.RueckfrachtauswahlAsync(430, zeile.AnhaengerId)).Starts[0];
			await api.RueckfrachtAnlegenAsync(430, new Rueckfrachtwunsch(zeile.AnhaengerId, start.Firma, start.Ladungen[0].Fracht, start.Ladungen[0].Ziele[0]));
			await dispo.RueckfrachtWaehlenCommand.ExecuteAsync(zeile);
			Assert.Equal(("Zu dieser Fracht gibt es schon eine Rückfracht.", true), (dispo.Meldung, dispo.MeldungIstFehler));
		});
	}

	/// <summary>
	/// Die Fracht „Bauholz“ (Saat: Angebot #422, Berlin → Dresden) in zwei Teilen geholt und der erste „Plane 1“ zugeteilt, bietet die Seite
	/// den zweiten zum Dazuladen an; gedrückt, fahren beide als Sammelladung. Danach sind beide gestrichen, damit Bens Plan der der Saat bleibt.
	/// </summary>
	[AvaloniaFact]
	public async Task Fracht_wird_zur_Fahrt_dazugeladen()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		await api.AngebotUebernehmenAsync(422, 10m);
		var teile = (await api.AngebotUebernehmenAsync(422)).Auftraege.Where(a => a.Fracht == "Bauholz").ToArray();
		await api.FahrauftragZuteilenAsync(teile[0].Id, 2, 211);
		shell.Bereich = Bereich.Dispo;
		Button? Zuladen() => Programm.Bild(fenster).OfType<DispoAnsicht>().SelectMany(s => Programm.Bild(s)).OfType<Button>()
			.FirstOrDefault(k => k.IsEffectivelyVisible && k.DataContext is Zuladeknopf);
		await Programm.WarteAsync(() => Zuladen() is not null);
		Zuladen()!.Command!.Execute(Zuladen()!.CommandParameter);
		bool Sammelladung() => Programm.Bild(fenster).OfType<TextBlock>().Count(t => t.IsEffectivelyVisible && t.Text == "Sammelladung, eine Fahrt") == 2;
		await Programm.WarteAsync(Sammelladung);
		Assert.True(Sammelladung());
		foreach (var teil in teile) await api.FahrauftragAbbrechenAsync(teil.Id);
	}

	/// <summary>Plane 1 der Saat fährt fest für Ben: an den Fahrten ihrer Kette (Auftrag #430) lässt die Seite keinen anderen Fahrer wählen.</summary>
	[AvaloniaFact]
	public async Task Fester_Fahrer_des_Anhaengers_bleibt_an_seinen_Fahrten()
	{
		using var anna = Programm.Baue();
		await Dienststandin.AnmeldenAsync(anna, Dienststandin.Anna);
		var dispo = anna.GetRequiredService<DispoViewModel>();
		await dispo.InitializeAsync();
		var fahrten = dispo.Trailer.Single(z => z.AnhaengerId == 211).Kette.Where(g => g.Auftrag?.Id == 430).ToArray();
		Assert.NotEmpty(fahrten);
		Assert.All(fahrten.Select(g => g.KannFahrerWaehlen), Assert.False);
	}

	/// <summary>
	/// Anna wählt im Frachtmarkt „Papier“ (Saat: Angebot #420), das sie inzwischen an anderer Stelle ganz holt; „Nehmen“ auf der alten Karte
	/// sagt, dass die Fracht vergriffen ist. Ein eigener Dienst mit der Saat, damit #420 den anderen Tests bleibt.
	/// </summary>
	[AvaloniaFact]
	public async Task Vergriffene_Fracht_sagt_die_Seite_an()
	{
		await MitEigenemDienstAsync(async (anna, dispo) =>
		{
			dispo.Bereich = Dispobereich.Angebote;
			await Programm.WarteAsync(() => dispo.Markt.Any(a => a.Id == 420));
			dispo.GewaehltesAngebot = dispo.Markt.Single(a => a.Id == 420);
			await anna.GetRequiredService<ApiClient>().AngebotUebernehmenAsync(420);
			await dispo.AngebotNehmenCommand.ExecuteAsync(null);
			Assert.Equal(("Diese Fracht ist gerade vergriffen oder abgelaufen.", true), (dispo.Meldung, dispo.MeldungIstFehler));
		});
	}

	/// <summary>
	/// Anna wählt für „Plane 1“ die Leerfahrt zur Niederlassung, die inzwischen an anderer Stelle schon geplant ist: die alte Wahl sagt, dass
	/// der Anhänger dann schon dort steht (Leerfahrtregeln.Leerziele), statt eine Leerfahrt von dort nach dort anzuhängen.
	/// </summary>
	[AvaloniaFact]
	public async Task Leerfahrt_dorthin_wo_die_Kette_schon_endet_sagt_die_Seite_an()
	{
		await MitEigenemDienstAsync(async (anna, dispo) =>
		{
			var knopf = dispo.Trailer.Single(z => z.AnhaengerId == 211).Leerziele.First(k => k.Ziel.IstNiederlassung && k.Waehlbar);
			await anna.GetRequiredService<ApiClient>().LeerfahrtAnlegenAsync(new Leerfahrtwunsch(211, 2, knopf.Stadt, knopf.Firma));
			await dispo.LeerfahrtWaehlenCommand.ExecuteAsync(knopf);
			Assert.Equal(("Der Anhänger steht dann schon dort.", true), (dispo.Meldung, dispo.MeldungIstFehler));
		});
	}

	/// <summary>Im Busunternehmen legt der Knopf der Seite eine Linie an, und ihre Strecke steht in der Liste der Seite.</summary>
	[AvaloniaFact]
	public async Task Buslinie_wird_angelegt_und_steht_in_der_Liste()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		var api = await Dienststandin.GruendeAsync("76561198000000231", "Bus Probe", new CreateCompanyRequest("Probe Reisen", "PRR", "", Firmenart.Busunternehmen));
		shell.Bereich = Bereich.Dispo;
		await Programm.WarteAsync(() => shell.CurrentPage is DispoViewModel { Buslinien.Staedte.Count: > 0 });
		var linien = ((DispoViewModel)shell.CurrentPage!).Buslinien;
		(linien.GewaehlterFahrer, linien.VonStadt, linien.NachStadt) = (linien.Fahrer[0], "Berlin", "Hamburg");
		Button? Anlegen() => Programm.Bild(fenster).OfType<Button>().FirstOrDefault(k => k.IsEffectivelyVisible && Equals(k.Content, linien.Anlegentext));
		await Programm.WarteAsync(() => Anlegen() is { IsEffectivelyEnabled: true });
		Anlegen()!.Command!.Execute(null);
		bool Strecke() => Programm.Bild(fenster).OfType<TextBlock>().SelectMany(t => t.Inlines ?? []).OfType<Run>().Any(r => r.Text == "Berlin → Hamburg");
		await Programm.WarteAsync(Strecke);
		Assert.True(Strecke());
		// Ein Halt gleich dem Start ist zweimal dieselbe Stadt hintereinander: der Dienst lehnt nach Buslinienregeln ab.
		(linien.GewaehlterFahrer, linien.NeuerHalt) = (linien.Fahrer[0], "Berlin");
		linien.HaltDazuCommand.Execute(null);
		Anlegen()!.Command!.Execute(null);
		await Programm.WarteAsync(() => linien.HatFehler);
		Assert.Equal("Zwei Halte hintereinander sind dieselbe Stadt.", linien.Fehler);
		Assert.Single(linien.Linien);
	}

	/// <summary>
	/// Anna teilt Ben 5 t „Möbel“ zu (Saat: Angebot #421, Berlin → Hamburg), Ben beginnt die Etappe und sein Fahrtdienst meldet die Fahrt;
	/// auf der Karte der Dispo ihm gefolgt, zeigt das Blatt neben der Karte seine Namenszeile, die Fracht und die Strecke.
	/// </summary>
	[AvaloniaFact]
	public async Task Karte_zeigt_im_Blatt_Bens_Fracht_und_Strecke()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var auftrag = (await api.AngebotUebernehmenAsync(421, 5m)).Auftraege.Where(a => a.Fracht == "Möbel").MaxBy(a => a.Id)!;
		await api.FahrauftragZuteilenAsync(auftrag.Id, 2, 0);
		using var ben = Programm.Baue();
		await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
		try
		{
			var etappe = (await api.DispoAsync()).Auftraege.Single(a => a.Id == auftrag.Id).AlleEtappen.First(e => e.Beladen);
			await ben.GetRequiredService<ApiClient>().EtappeBeginnenAsync(etappe.Id, new Etappenbeginn(0, 10250.5, -8410.2));
			shell.Bereich = Bereich.Dispo;
			await Programm.WarteAsync(() => shell.CurrentPage is DispoViewModel);
			((DispoViewModel)shell.CurrentPage!).IstKarte = true;
			await Programm.WarteAsync(() => Programm.Bild(fenster).OfType<Kartenflaeche>().Any(f => f.IsEffectivelyVisible));
			Programm.Bild(fenster).OfType<Kartenflaeche>().Single(f => f.IsEffectivelyVisible).Verfolge(2);
			await ben.GetRequiredService<Fahrtdienst>().MeldeAsync(new TelemetrieStand(TelemetrieZustand.Fahrt, "Euro Truck Simulator 2", 80)
			{
				Fracht = "Möbel", AnhaengerDran = true, FrachtKg = 5000, VonStadt = "Berlin", VonFirma = "Tradeaux",
				NachStadt = "Hamburg", NachFirma = "Posped", GeplantKm = 290, RestKm = 235, WeltX = 10250.5, WeltZ = -8410.2,
			});
			IEnumerable<string> Blatt() => Programm.Bild(fenster).OfType<Border>().Where(b => b.Name == "Blatt" && b.IsEffectivelyVisible)
				.SelectMany(Programm.Bild).OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text ?? "");
			string[] erwartet = ["[NLL] Ben Kowalski", "Möbel", "Berlin · Tradeaux", "Hamburg · Posped"];
			await Programm.WarteAsync(() => erwartet.All(Blatt().Contains));
			Assert.Subset(Blatt().ToHashSet(), erwartet.ToHashSet());
		}
		finally
		{
			await ben.GetRequiredService<ApiClient>().MeldeAbAsync();
			await api.FahrauftragAbbrechenAsync(auftrag.Id);
		}
	}
}
