using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Auftraege;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Oberflaeche.Bereiche.Auftraege;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Auftraege;

[Collection(Dienstsammlung.Name)]
public class AuftragsberichtTests(Dienststandin dienst)
{
	[Fact]
	public async Task Abgelieferter_Auftrag_steht_in_Liste_Statistik_und_Kasse()
	{
		var ct = TestContext.Current.CancellationToken;
		using var dienste = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var api = dienste.GetRequiredService<ApiClient>();
		// Das Auftragsbuch ist die Stelle, über die der Auftragswächter Start und Ende meldet.
		var buch = dienste.GetRequiredService<IAuftragsbuch>();
		var fahrtenVorher = (await api.StatistikSpeditionenAsync(0, "", ct)).SingleOrDefault(z => z.Id == 1)?.Fahrten ?? 0;
		var fracht = "Bericht " + Guid.NewGuid().ToString("N")[..6];

		var laufend = await buch.StarteAsync(new Auftragsstart(fracht, "Berlin", "Hamburg", "Bauer Schwerlast", "Hafenlager Nord",
			290, 18000, 12400, "Scania", "R", 0, 1), ct);
		Assert.Equal(laufend.Id, (await buch.LaufenderAsync(ct))?.Id);
		var ergebnis = await buch.BeendeAsync(laufend.Id, new Auftragsende(12400, 295, 0, 0, 1.5f, 0, 86, "Scania", "R",
			"Berlin", "Hamburg", "Bauer Schwerlast", "Hafenlager Nord", 18000), ct);
		Assert.Equal(12400m, ergebnis?.Erloes);
		Assert.Null(await buch.LaufenderAsync(ct));

		// Die Liste der offenen (nicht abgerechneten) Aufträge von heute, wie die Auftragsseite sie holt.
		var seite = await api.AuftraegeAsync(SpielArt.Ets2, DateTime.Today, DateTime.Today, nurOffene: true, ab: 0, ct);
		var zeile = Assert.Single(seite.Zeilen, j => j.CargoName == fracht);
		Assert.Equal((JobStatus.Abgeschlossen, 295f, "Anna Brandt"), (zeile.Status, zeile.ActualDistanceKm, zeile.DriverName));
		Assert.True(zeile.Abrechenbar);
		Assert.Equal(fahrtenVorher + 1, (await api.StatistikSpeditionenAsync(0, "", ct)).Single(z => z.Id == 1).Fahrten);
		var buchung = Assert.Single((await api.SpeditionskontoAsync(ct)).Buchungen, b => b.Reference.StartsWith($"Auftrag #{laufend.Id}:"));
		Assert.Equal((long)(zeile.Nettoerloes * 100), buchung.AmountCents);
	}

	/// <summary>Nach dem Abrechnen lässt die Karte keinen Beleg mehr anhängen (Fahrtbildregeln.DarfAnhaengen): der Knopf erfährt es.</summary>
	[Fact]
	public async Task Abgerechneter_Auftrag_bietet_keinen_Beleg_mehr_an()
	{
		var ct = TestContext.Current.CancellationToken;
		using var dienste = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var (seite, karte) = await GefahrenAsync(dienste, "Beleg", null, ct);
		Assert.True(karte.ZeigeBelege);
		var gemeldet = new List<string?>();
		karte.PropertyChanged += (_, e) => gemeldet.Add(e.PropertyName);

		await seite.AbrechnenAsync(karte);
		Assert.False(karte.DarfBelegen);
		Assert.Contains(nameof(Auftragskarte.ZeigeBelege), gemeldet);
	}

	/// <summary>Rechnet Anna eine Fahrt auf der Auftragsseite ab, nennt das Adminpanel bei der Fahrt, wann und von wem.</summary>
	[Fact]
	public async Task Abgerechnete_Fahrt_nennt_im_Adminpanel_wer_abrechnete()
	{
		var ct = TestContext.Current.CancellationToken;
		using var dienste = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var (seite, karte) = await GefahrenAsync(dienste, "Abrechnung", null, ct);
		await seite.AbrechnenAsync(karte);
		var fahrt = Assert.Single(await dienste.GetRequiredService<ApiClient>().AdminFahrtenAsync("", null, ct), f => f.Id == karte.Zeile.Id);
		Assert.Matches(@"^Abgerechnet am \d\d\.\d\d\.\d{4} \d\d:\d\d von Anna Brandt$", fahrt.Abrechnungszeile);
	}

	/// <summary>Ein Bild über Fahrtbildregeln.HoechstensBytes weist der Dienst ab; die Karte zeigt dazu Belegtexts Grund, nicht den allgemeinen Fehler.</summary>
	[Fact]
	public async Task Zu_grosser_Beleg_nennt_den_Grund()
	{
		var ct = TestContext.Current.CancellationToken;
		using var dienste = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var (_, karte) = await GefahrenAsync(dienste, "Groß", null, ct);
		var datei = Path.ChangeExtension(Path.GetTempFileName(), ".png");
		await File.WriteAllBytesAsync(datei, new byte[Fahrtbildregeln.HoechstensBytes + 1], ct);
		var fehler = await Assert.ThrowsAsync<ApiException>(() => dienste.GetRequiredService<ApiClient>().FahrtbildAnhaengenAsync(karte.Zeile.Id, datei, "", ct));
		Assert.Equal(Belegtext.Fehler("bild_zu_gross"), Belegtext.Fehler(fehler.Message));
	}

	/// <summary>Eine Fähre auf dem Weg zieht 60 € vom Nettoerlös ab: der Auftragszettel der Auftragsseite führt sie als Zeile.</summary>
	[AvaloniaFact]
	public async Task Auftragszettel_zeigt_die_Faehre()
	{
		var ct = TestContext.Current.CancellationToken;
		using var dienste = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var (_, karte) = await GefahrenAsync(dienste, "Fähre", 60, ct);
		var zettel = new Window { Content = Frachtbrief.Erzeuge(karte.Zeile) };
		zettel.Show();
		Assert.Contains("./. Fähre", Programm.Texte(zettel));
		Assert.Contains("− 60,00 €", Programm.Texte(zettel));
		zettel.Close();
	}

	/// <summary>Wechselt der Fahrer das Spiel, während die Liste noch lädt, zeigt die Seite danach die Aufträge des neuen Spiels.</summary>
	[Fact]
	public async Task Spielwechsel_waehrend_des_Ladens_zeigt_das_neue_Spiel()
	{
		var ct = TestContext.Current.CancellationToken;
		using var dienste = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var (seite, _) = await GefahrenAsync(dienste, "Spielwechsel", null, ct);
		var laden = seite.LadeCommand.ExecuteAsync(null);
		seite.Spiel = SpielArt.Ats;
		await laden;
		await Programm.WarteAsync(() => !seite.Laeuft);
		Assert.DoesNotContain(seite.Alle, k => k.Zeile.Game == SpielArt.Ets2);
	}

	/// <summary>Fährt über das Auftragsbuch einen Auftrag Berlin → Hamburg und gibt die Auftragsseite mit seiner Karte.</summary>
	private static async Task<(AuftraegeViewModel Seite, Auftragskarte Karte)> GefahrenAsync(ServiceProvider dienste, string fracht, decimal? faehre, CancellationToken ct)
	{
		var buch = dienste.GetRequiredService<IAuftragsbuch>();
		var laufend = await buch.StarteAsync(new Auftragsstart(fracht, "Berlin", "Hamburg", "", "", 290, 18000, 12400, "Scania", "R", 0, 1), ct);
		await buch.BeendeAsync(laufend.Id, new Auftragsende(12400, 290, 0, 0, 0, 0, 80, "Scania", "R", "Berlin", "Hamburg", "", "", 18000) { FaehreKosten = faehre }, ct);
		var seite = dienste.GetRequiredService<AuftraegeViewModel>();
		await seite.InitializeAsync();
		return (seite, seite.Alle.Single(k => k.Nummer == laufend.Id));
	}

	/// <summary>Ohne passende Firma sperrt der Dienst den Start; der Wächter zeigt dann den festen Grund.</summary>
	[Theory]
	[InlineData("76561198000000099", false)]
	[InlineData(Dienststandin.Anna, true)]
	public async Task Start_ohne_passende_Firma_ist_gesperrt(string steamId, bool busfahrt)
	{
		using var dienste = await dienst.AngemeldetAsync(steamId);
		var gesperrt = await Assert.ThrowsAsync<AuftragsstartGesperrtException>(() => dienste.GetRequiredService<IAuftragsbuch>()
			.StarteAsync(new Auftragsstart("Linie 7", "Berlin", "Hamburg", "", "", 290, 0, 0, "MAN", "Lion's City", 0, 2) { Busfahrt = busfahrt },
				TestContext.Current.CancellationToken));
		Assert.Equal(busfahrt ? Firmenarten.OhneBusunternehmen : Firmenarten.OhneSpedition, gesperrt.Message);
	}

	/// <summary>Mit abgelaufenem Führerschein (Claras ETS2-Schein der Saat, im eigenen Dienst) sperrt der Dienst den Start mit dem Sperrtext.</summary>
	[Fact]
	public async Task Start_mit_abgelaufenem_Fuehrerschein_ist_gesperrt()
	{
		await Dienststandin.MitEigenemDienstAsync(Dienststandin.Clara, async dienste =>
		{
			var gesperrt = await Assert.ThrowsAsync<AuftragsstartGesperrtException>(() => dienste.GetRequiredService<IAuftragsbuch>()
				.StarteAsync(new Auftragsstart("Stahl", "Berlin", "Hamburg", "Tradeaux", "Posped", 290, 12000, 15000, "Scania", "R", 0, 0),
					TestContext.Current.CancellationToken));
			Assert.Equal(Fuehrerscheinregeln.Sperrtext(false), gesperrt.Message);
		});
	}

	/// <summary>
	/// Zeigt das Spiel mitten in Bens Auftrag mit eigenem Anhänger (cargo_market) einen anderen, bricht der Wächter den geschriebenen
	/// ab und schreibt den neuen, wieder mit eigenem Anhänger: ihm wird kein Anhängerschaden berechnet.
	/// </summary>
	[AvaloniaFact]
	public async Task Ersetzter_Auftrag_behaelt_den_eigenen_Anhaenger()
	{
		var ct = TestContext.Current.CancellationToken;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Ben);
		var waechter = Programm.Dienste.GetRequiredService<Auftragswaechter>();
		void Bestaetige(MibeNix.Contracts.Telemetrie.TelemetrieStand stand) => _ = waechter.BestaetigeStartAsync();
		waechter.BereitZumStarten += Bestaetige;
		var fracht = "Ersatz " + Guid.NewGuid().ToString("N")[..6];
		using var spiel = Standin.Spiel($$"""
			{ "takt": 50, "schritte": [
			    { "was": "warten", "sekunden": 1 },
			    { "was": "annehmen", "sekunden": 5, "auftrag": { "fracht": "Stahl", "vonStadt": "Berlin", "nachStadt": "Hamburg",
			        "km": 290, "kg": 18000, "erloes": 12400, "markt": "cargo_market" } },
			    { "was": "annehmen", "sekunden": 10, "auftrag": { "fracht": "{{fracht}}", "vonStadt": "Berlin", "nachStadt": "Dresden",
			        "km": 190, "kg": 12000, "erloes": 8000, "markt": "cargo_market" } } ] }
			""");
		await spiel.Bereit;
		try
		{
			var api = Programm.Dienste.GetRequiredService<ApiClient>();
			JobRow? ersatz = null;
			for (var i = 0; i < 60 && ersatz is null; i++, await Task.Delay(250, ct))
				ersatz = (await api.AuftraegeAsync(SpielArt.Ets2, DateTime.Today, DateTime.Today, nurOffene: false, ab: 0, ct)).Zeilen
					.FirstOrDefault(j => j.CargoName == fracht);
			Assert.True(ersatz?.EigenerAnhaenger);
		}
		finally
		{
			waechter.BereitZumStarten -= Bestaetige;
			await waechter.BrichAbVonHandAsync();
		}
	}
}
