using Avalonia.Controls;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Services;
using MibeNix.Spedition;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class UebertragungTests
{
	/// <summary>Eine eingehende Übertragung zeigt auf der Seite, was mitkommt; Zustimmen fragt nach und sagt dann mit dem gewählten Platz zu.</summary>
	[AvaloniaFact]
	public async Task Eingehende_Uebertragung_wird_nach_Rueckfrage_mit_Platz_zugesagt()
	{
		var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Anna);
		var quelle = new Quelle();
		var modell = new UebertragungViewModel(quelle, dienste.GetRequiredService<SessionState>(), dienste.GetRequiredService<Meldungsdienst>(), () => Task.CompletedTask, true);
		await modell.LadeAsync();
		var fenster = new Window { Width = 1000, Height = 900, Content = new UebertragungsblattAnsicht { DataContext = modell } };
		fenster.Show();

		var eingang = Assert.Single(Programm.Bild(fenster).OfType<UebertragungseingangAnsicht>());
		Assert.Contains("2 Lkw", Programm.Texte(eingang));
		Programm.Bild(eingang).OfType<ComboBox>().Single().SelectedIndex = 0;
		void Klicke(string text)
		{
			var knopf = Programm.Bild(eingang).OfType<Button>().Single(b => Equals(b.Content, text));
			Assert.True(knopf.IsEffectivelyVisible && knopf.IsEffectivelyEnabled, text);
			knopf.Command!.Execute(null);
		}
		Klicke("Zustimmen");
		Assert.Null(quelle.Zusage);
		Klicke("Ja, zustimmen");
		await Programm.WarteAsync(() => quelle.Zusage != null);

		Assert.Equal(new Uebertragungsplatz(77, false, 200), Assert.Single(quelle.Zusage!.Plaetze));
		Assert.Equal("abc", quelle.Zusage.Pruefwert);
	}

	/// <summary>Die ausgehende Übertragung: Ziel suchen, Bereiche wählen, prüfen, Namen tippen, senden; die Anfrage steht am Dienst, mit der Auswahl.</summary>
	[AvaloniaFact]
	public async Task Ausgehende_Uebertragung_geht_mit_der_Auswahl_an_den_Dienst()
	{
		var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Anna);
		var quelle = new Mitschrift(new Apiuebertragung(dienste.GetRequiredService<ApiClient>()));
		var modell = new UebertragungViewModel(quelle, dienste.GetRequiredService<SessionState>(), dienste.GetRequiredService<Meldungsdienst>(), () => Task.CompletedTask, true);
		var fenster = new Window { Width = 1200, Height = 900, Content = new UebertragungsblattAnsicht { DataContext = modell } };
		fenster.Show();
		Button Knopf(string text, object? kontext = null) => Programm.Bild(fenster).OfType<Button>()
			.Single(b => Equals(b.Content, text) && b.IsEffectivelyVisible && (kontext == null || b.DataContext == kontext));
		async Task Klicke(string text, object? kontext = null)
		{
			var knopf = Knopf(text, kontext);
			Assert.True(knopf.IsEffectivelyEnabled, text);
			knopf.Command!.Execute(null);
			await Programm.WarteAsync(() => !modell.Laedt);
			fenster.UpdateLayout();
		}
		TextBox Eingabe() => Programm.Bild(fenster).OfType<TextBox>().Single(t => t.IsEffectivelyVisible);

		await Klicke("In andere Spedition übertragen");
		Eingabe().Text = "Süd";
		await Klicke("Suchen");
		Programm.Bild(fenster).OfType<ListBox>().Single(l => l.IsEffectivelyVisible).SelectedIndex = 0;
		await Klicke("Weiter");
		await Klicke("Keine", modell.Bereiche.Single(b => b.Art == Uebertragungsart.Niederlassungen));
		await Klicke("Weiter");
		Assert.Contains("2 Niederlassungen", Programm.Texte(fenster));
		Assert.False(Knopf("Anfrage senden").IsEffectivelyEnabled);
		Eingabe().Text = "Nordlicht Logistik";
		await Klicke("Anfrage senden");

		var anfrage = Assert.Single(await quelle.AnfragenAsync(), a => a.VonId == 1);
		Assert.Equal((3, Uebertragungszustand.Wartet), (anfrage.NachId, anfrage.Zustand));
		Assert.Equal(3, quelle.Wunsch!.ZielId);
		Assert.Empty(quelle.Wunsch.Auswahl.Niederlassungen);
		Assert.Contains(210, quelle.Wunsch.Auswahl.Lkw);
		Assert.True(quelle.Wunsch.Auswahl.Ets2Ganz);
		await Programm.WarteAsync(() => modell.ZeigeAusgehend);
		await Klicke("Zurückziehen");
		Assert.DoesNotContain(await quelle.AnfragenAsync(), a => a.VonId == 1);
	}

	/// <summary>Sendet eine neue Spedition ihre Übertragung an eine andere, zeigt die Seite der anderen aus der Anfrage des Dienstes, was mitgeht.</summary>
	[Fact]
	public async Task Eingehende_Uebertragung_vom_Dienst_zeigt_was_mitgeht()
	{
		using var von = await SpeditionSeiteTests.GruendeAsync("76561198000000275", "Quelle Logistik", "QLL");
		using var nach = await SpeditionSeiteTests.GruendeAsync("76561198000000276", "Ziel Logistik", "ZLL");
		var quelle = new Apiuebertragung(von.GetRequiredService<ApiClient>());
		var rollen = (await quelle.AngebotAsync()).Rollen.Select(r => r.Id).ToArray();
		await quelle.AnfrageSendenAsync(new Uebertragungswunsch(nach.GetRequiredService<SessionState>().User!.CompanyId!.Value, "Quelle Logistik",
			new Uebertragungsauswahl { Rollen = rollen }));

		var modell = new UebertragungViewModel(new Apiuebertragung(nach.GetRequiredService<ApiClient>()), nach.GetRequiredService<SessionState>(),
			nach.GetRequiredService<Meldungsdienst>(), () => Task.CompletedTask, true);
		await modell.LadeAsync();
		Assert.Contains("1 Rolle", modell.Eingehend!.GehtMit);
	}

	/// <summary>Eine neue Spedition sendet ihre Übertragung an eine andere: deren Inhaber findet die Anfrage in seinem Postfach.</summary>
	[Fact]
	public async Task Uebertragungsanfrage_kommt_ins_Postfach_des_Ziels()
	{
		using var von = await SpeditionSeiteTests.GruendeAsync("76561198000000277", "Absender Logistik", "ABL");
		using var nach = await SpeditionSeiteTests.GruendeAsync("76561198000000278", "Empfang Logistik", "EML");
		await new Apiuebertragung(von.GetRequiredService<ApiClient>()).AnfrageSendenAsync(new Uebertragungswunsch(
			nach.GetRequiredService<SessionState>().User!.CompanyId!.Value, "Absender Logistik", new Uebertragungsauswahl()));
		Assert.Contains(await nach.GetRequiredService<ApiClient>().PostfachAsync(), z => z.Titel == "Übertragung von Absender Logistik");
	}

	/// <summary>Sagt das Ziel zu, ist die Quelle aufgelöst (ihr Inhaber ohne Firma, mit der Nachricht der Uebertragungsregeln) und ihre gewählte Rolle beim Ziel.</summary>
	[Fact]
	public async Task Zusage_loest_die_Quelle_auf_und_uebernimmt_die_Auswahl()
	{
		using var von = await SpeditionSeiteTests.GruendeAsync("76561198000000280", "Abgabe Logistik", "AGL");
		using var nach = await SpeditionSeiteTests.GruendeAsync("76561198000000281", "Aufnahme Logistik", "AFL");
		var quelle = new Apiuebertragung(von.GetRequiredService<ApiClient>());
		var rolle = (await quelle.AngebotAsync()).Rollen.First();
		await quelle.AnfrageSendenAsync(new Uebertragungswunsch(nach.GetRequiredService<SessionState>().User!.CompanyId!.Value, "Abgabe Logistik",
			new Uebertragungsauswahl { Rollen = [rolle.Id] }));
		var ziel = new Apiuebertragung(nach.GetRequiredService<ApiClient>());
		var rollen = (await ziel.AngebotAsync()).Rollen.Length;
		var anfrage = Assert.Single(await ziel.AnfragenAsync());
		await ziel.ZusagenAsync(anfrage.Id, new Uebertragungszusage(anfrage.Pruefwert, []));

		var api = von.GetRequiredService<ApiClient>();
		Assert.Null((await api.ResumeSessionAsync())!.CompanyId);
		Assert.Contains(await api.PostfachAsync(), z => z.Titel == "Abgabe Logistik ist jetzt bei Aufnahme Logistik");
		Assert.Equal(rollen + 1, (await ziel.AngebotAsync()).Rollen.Length);
	}

	/// <summary>Ein gewählter Lkw, dessen Niederlassung nicht mitgeht: das Ziel wählt einen freien Platz, und nach der Zusage steht er dort.</summary>
	[AvaloniaFact]
	public async Task Lkw_ohne_seine_Niederlassung_kommt_an_den_gewaehlten_Platz() => await Dienststandin.MitEigenemDienstAsync(Dienststandin.Anna, async anna =>
	{
		using var nach = await SpeditionSeiteTests.GruendeAsync("76561198000000282", "Platz Logistik", "PZL");
		var api = nach.GetRequiredService<ApiClient>();
		await api.NiederlassungKaufenAsync(400, null!);
		await new Apiuebertragung(anna.GetRequiredService<ApiClient>()).AnfrageSendenAsync(new Uebertragungswunsch(
			nach.GetRequiredService<SessionState>().User!.CompanyId!.Value, "Nordlicht Logistik", new Uebertragungsauswahl { Lkw = [210] }));

		var modell = new UebertragungViewModel(new Apiuebertragung(api), nach.GetRequiredService<SessionState>(),
			nach.GetRequiredService<Meldungsdienst>(), () => Task.CompletedTask, true);
		await modell.LadeAsync();
		var wahl = Assert.Single(modell.Platzwahlen);
		wahl.Gewaehlt = Assert.Single(wahl.Optionen);
		modell.FrageZustimmungCommand.Execute(null);
		await modell.StimmeZuCommand.ExecuteAsync(null);

		Assert.Contains((await api.NiederlassungenAsync(0)).Meine.Single().Lkws!, f => f.Id == 210);
	});

	/// <summary>Clara fährt noch für Nordlicht, als die Übertragung zugesagt wird: sie erfährt den Abbruch, die Inhaberin liest ihn in der Nachricht vom Abschluss.</summary>
	[Fact]
	public async Task Zusage_bricht_laufende_Fahrten_mit_Nachricht_ab() => await Dienststandin.MitEigenemDienstAsync(Dienststandin.Clara, async clara =>
	{
		using var anna = Programm.Baue();
		await Dienststandin.AnmeldenAsync(anna, Dienststandin.Anna);
		using var nach = await SpeditionSeiteTests.GruendeAsync("76561198000000283", "Abbruch Logistik", "ABR");
		await new Apiuebertragung(anna.GetRequiredService<ApiClient>()).AnfrageSendenAsync(new Uebertragungswunsch(
			nach.GetRequiredService<SessionState>().User!.CompanyId!.Value, "Nordlicht Logistik", new Uebertragungsauswahl()));
		var ziel = new Apiuebertragung(nach.GetRequiredService<ApiClient>());
		var anfrage = Assert.Single(await ziel.AnfragenAsync());
		await ziel.ZusagenAsync(anfrage.Id, new Uebertragungszusage(anfrage.Pruefwert, []));

		Assert.Contains(await clara.GetRequiredService<ApiClient>().PostfachAsync(), z => z.Titel == Uebertragungsregeln.Fahrtabbruchtitel);
		Assert.Contains(await anna.GetRequiredService<ApiClient>().PostfachAsync(), z => z.Text.Contains("Eine laufende Fahrt wurde abgebrochen."));
	});

	/// <summary>Geht der API-Zugang mit, hat das Ziel ihn nach der Zusage, wie die Vorschau sagt.</summary>
	[Fact]
	public async Task Gewaehlter_Api_Zugang_geht_mit()
	{
		using var von = await SpeditionSeiteTests.GruendeAsync("76561198000000284", "Schluessel Logistik", "SLL");
		using var nach = await SpeditionSeiteTests.GruendeAsync("76561198000000285", "Tuer Logistik", "TRL");
		var api = nach.GetRequiredService<ApiClient>();
		await von.GetRequiredService<ApiClient>().ZugangErzeugenAsync(new MibeNix.Contracts.Zugang.Zugangswunsch(1));
		await new Apiuebertragung(von.GetRequiredService<ApiClient>()).AnfrageSendenAsync(new Uebertragungswunsch(
			nach.GetRequiredService<SessionState>().User!.CompanyId!.Value, "Schluessel Logistik", new Uebertragungsauswahl { ApiZugang = true }));
		var ziel = new Apiuebertragung(api);
		var anfrage = Assert.Single(await ziel.AnfragenAsync());
		Assert.Contains(anfrage.GehtMit, z => z.StartsWith("API-Zugang"));
		await ziel.ZusagenAsync(anfrage.Id, new Uebertragungszusage(anfrage.Pruefwert, []));
		Assert.True((await api.ZugangsstandAsync()).Vorhanden);
	}

	/// <summary>Eine Anfrage ohne Antwort verfällt nach Uebertragungsregeln.Gueltigkeitstage: die Seite bekommt sie nicht mehr.</summary>
	[Fact]
	public async Task Verfallene_Uebertragung_steht_nicht_mehr_an()
	{
		var anfrage = JsonSerializer.SerializeToNode(new Uebertragungsanfrage { Id = 900, VonId = 3, VonName = "Südwind Spedition", NachId = 1,
			NachName = "Nordlicht Logistik", Erstellt = DateTime.UtcNow.AddDays(-8), Verfaellt = DateTime.UtcNow.AddDays(-1) }, JsonSerializerOptions.Web)!;
		await Dienststandin.MitSaatAsync("uebertragungen", anfrage, Dienststandin.Anna, async api =>
			Assert.Empty(await new Apiuebertragung(api).AnfragenAsync()));
	}

	/// <summary>Mit einem offenen Namensantrag der Firma nennt das Übertragungsblatt die Sperre der Uebertragungsregeln, und senden geht nicht.</summary>
	[Fact]
	public async Task Offener_Namensantrag_sperrt_die_Uebertragung()
	{
		using var dienste = await SpeditionSeiteTests.GruendeAsync("76561198000000279", "Antrag Logistik", "ANL");
		var api = dienste.GetRequiredService<ApiClient>();
		await api.BeantrageSpeditionsnameAsync(new Antragswunsch("Antrag Cargo"));
		var modell = new UebertragungViewModel(new Apiuebertragung(api), dienste.GetRequiredService<SessionState>(),
			dienste.GetRequiredService<Meldungsdienst>(), () => Task.CompletedTask, true);
		await modell.OeffneCommand.ExecuteAsync(null);
		Assert.Contains("Ein Namensantrag ist noch offen.", modell.Sperren);
	}

	/// <summary>Die Quelle des Programms, die sich merkt, was gesendet wurde.</summary>
	private sealed class Mitschrift(IUebertragungsquelle echt) : IUebertragungsquelle
	{
		public Uebertragungswunsch? Wunsch;

		public Task<Uebertragungsanfrage> AnfrageSendenAsync(Uebertragungswunsch wunsch)
		{
			Wunsch = wunsch;
			return echt.AnfrageSendenAsync(wunsch);
		}

		public Task<Uebertragungsangebot> AngebotAsync() => echt.AngebotAsync();
		public Task<Uebertragungsziel[]> ZieleAsync(string suche) => echt.ZieleAsync(suche);
		public Task<Uebertragungsanfrage[]> AnfragenAsync() => echt.AnfragenAsync();
		public Task<Uebertragungsanfrage> ZusagenAsync(int id, Uebertragungszusage zusage) => echt.ZusagenAsync(id, zusage);
		public Task AblehnenAsync(int id) => echt.AblehnenAsync(id);
		public Task ZurueckziehenAsync(int id) => echt.ZurueckziehenAsync(id);
	}

	private sealed class Quelle : IUebertragungsquelle
	{
		public Uebertragungszusage? Zusage;

		public Task<Uebertragungsanfrage[]> AnfragenAsync() => Task.FromResult<Uebertragungsanfrage[]>(Zusage != null ? [] :
		[
			new()
			{
				Id = 900, VonId = 3, VonName = "Südwind Spedition", NachId = 1, NachName = "Nordlicht Logistik", Starter = "Carla Süd",
				Verfaellt = DateTime.UtcNow.AddDays(7), Pruefwert = "abc", GehtMit = ["2 Lkw"], WirdGeloescht = ["3 offene Aufträge"],
				BrauchenPlatz = [new Uebertragungsposten(77, "Volvo FH")], Zielstandorte = [new Uebertragungsstandort(200, "Hamburg", "ETS2", 3, 4)],
			}
		]);

		public Task<Uebertragungsanfrage> ZusagenAsync(int id, Uebertragungszusage zusage)
		{
			Zusage = zusage;
			return Task.FromResult(new Uebertragungsanfrage { Id = id });
		}

		public Task<Uebertragungsangebot> AngebotAsync() => throw new NotSupportedException();
		public Task<Uebertragungsziel[]> ZieleAsync(string suche) => throw new NotSupportedException();
		public Task<Uebertragungsanfrage> AnfrageSendenAsync(Uebertragungswunsch wunsch) => throw new NotSupportedException();
		public Task AblehnenAsync(int id) => throw new NotSupportedException();
		public Task ZurueckziehenAsync(int id) => throw new NotSupportedException();
	}
}
