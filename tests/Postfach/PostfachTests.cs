using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Companies;
using MibeNix.Profil;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Postfach;

[Collection(Dienstsammlung.Name)]
public class PostfachTests(Dienststandin dienst)
{
	[Fact]
	public async Task Antwort_des_Teams_auf_ein_Ticket_landet_im_Postfach()
	{
		var ct = TestContext.Current.CancellationToken;
		using var fahrer = await dienst.AngemeldetAsync(Dienststandin.Ben);
		using var team = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var ben = fahrer.GetRequiredService<ApiClient>();
		var anna = team.GetRequiredService<ApiClient>();
		var betreff = "Tacho " + Guid.NewGuid().ToString("N")[..6];

		await ben.TicketAnlegenAsync(new Ticketwunsch(betreff, "Der Tacho zeigt nichts."), ct);
		var ticket = Assert.Single(await ben.TicketsAsync(ct), t => t.Betreff == betreff);
		Assert.Contains(await anna.AdminTicketsAsync(offen: true, ct), t => t.Id == ticket.Id);
		var ungelesen = (await ben.PostfachstandAsync(ct)).Ungelesen;
		await anna.AdminTicketAntwortAsync(ticket.Id, new Ticketantwort("Bitte die Erweiterung neu prüfen.", false), ct);

		var post = Assert.Single(await ben.PostfachAsync(ct), z => z.BezugId == ticket.Id);
		Assert.Equal(("Ticket", "Bitte die Erweiterung neu prüfen.", false), (post.Art, post.Text, post.Gelesen));
		Assert.Equal(ungelesen + 1, (await ben.PostfachstandAsync(ct)).Ungelesen);
		Assert.Contains((await ben.TicketAsync(ticket.Id, ct)).Verlauf, n => n.VomTeam);
		// Wer keine Stufe im Team hat, darf nicht antworten.
		var verboten = await Assert.ThrowsAsync<ApiException>(() => ben.AdminTicketAntwortAsync(ticket.Id, new Ticketantwort("?", false), ct));
		Assert.Equal("forbidden", verboten.Code);
		await ben.TicketSchliessenAsync(ticket.Id, ct);
	}

	/// <summary>Mit Ticketregeln.HoechsteOffene offenen Tickets nimmt der Dienst kein weiteres an (zu_viele_offene); das Profil sagt, warum.</summary>
	[AvaloniaFact]
	public async Task Mit_drei_offenen_Tickets_geht_kein_viertes()
	{
		using var dienste = await dienst.AngemeldetAsync("76561198000000236");
		for (var i = 0; i < Ticketregeln.HoechsteOffene; i++)
			await dienste.GetRequiredService<ApiClient>().TicketAnlegenAsync(new Ticketwunsch("", $"Frage Nummer {i}"));
		var profil = dienste.GetRequiredService<ProfilViewModel>();
		profil.Tickettext = "Noch eine Frage.";
		await profil.SchickeTicketCommand.ExecuteAsync(null);
		Assert.Equal("Du hast schon drei offene Tickets. Warte bitte, bis eines beantwortet ist.", profil.Fehler);
	}

	/// <summary>Eine Ankündigung nur für die Open Beta bekommt ein Fahrer erst zu sehen, wenn er auf der Open Beta ist; sie zählt nur diese als Empfänger.</summary>
	[Fact]
	public async Task Ankuendigung_nur_fuer_die_Open_Beta_sieht_nur_wer_auf_ihr_ist()
	{
		var ct = TestContext.Current.CancellationToken;
		using var fahrer = await dienst.AngemeldetAsync(Dienststandin.Ben);
		using var team = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var ben = fahrer.GetRequiredService<ApiClient>();
		var anna = team.GetRequiredService<ApiClient>();
		var titel = "Beta " + Guid.NewGuid().ToString("N")[..6];
		await ben.OverlayKanalMeldenAsync(false, ct);
		await anna.AnkuendigungErstellenAsync(new Ankuendigungswunsch(titel, "Neu in der Beta.", Ankuendigungsstufe.Hinweis, null) { NurOpenBeta = true }, ct);
		var neu = (await anna.AnkuendigungsverwaltungAsync(ct)).Single(a => a.Titel == titel);
		var id = neu.Id;
		// Die Reichweite zählt, wer auf der Open Beta ist, wie die Maske beim Schreiben.
		Assert.Equal((await anna.AnkuendigungsempfaengerAsync(ct)).OpenBeta, neu.Empfaengerzahl);

		Assert.DoesNotContain(await ben.AnkuendigungenAsync(ct), a => a.Id == id);
		await ben.OverlayKanalMeldenAsync(true, ct);
		Assert.Contains(await ben.AnkuendigungenAsync(ct), a => a.Id == id);
		await ben.OverlayKanalMeldenAsync(false, ct);
		await anna.AnkuendigungAbschaltenAsync(id, ct);
	}

	/// <summary>
	/// Ben hat dieselbe Umfrage in zwei Fenstern offen und schickt beide ab: beide gelten als gesendet (der Dienst sagt beim
	/// zweiten schon_beantwortet), die Auswertung zählt seine Sterne einmal.
	/// </summary>
	[Fact]
	public async Task Umfrage_aus_zwei_Fenstern_zaehlt_einmal()
	{
		var ct = TestContext.Current.CancellationToken;
		using var fahrer = await dienst.AngemeldetAsync(Dienststandin.Ben);
		using var team = await dienst.AngemeldetAsync(Dienststandin.Anna);
		var ben = fahrer.GetRequiredService<ApiClient>();
		var anna = team.GetRequiredService<ApiClient>();
		var titel = "Zufrieden " + Guid.NewGuid().ToString("N")[..6];
		await anna.UmfrageErstellenAsync(new Umfragewunsch(titel, null, [new Umfragefragewunsch("Wie gefällt dir die App?", Umfragefrageart.Sterne)]), ct);
		var umfrage = (await ben.OffeneUmfragenAsync(ct)).Single(u => u.Titel == titel);
		var gesendet = 0;
		foreach (var fenster in new[] { new UmfragefensterViewModel(ben, umfrage), new UmfragefensterViewModel(ben, umfrage) })
		{
			fenster.Gesendet += () => gesendet++;
			fenster.Fragen[0].Sterne = 5;
			await fenster.SendenCommand.ExecuteAsync(null);
		}

		Assert.Equal(2, gesendet);
		var id = (await anna.UmfrageverwaltungAsync(ct)).Single(u => u.Titel == titel).Id;
		Assert.Equal(1, Assert.Single((await anna.UmfrageauswertungAsync(id, ct)).Fragen).Antworten);
		await anna.UmfrageSchliessenAsync(id, ct);
	}

	private static readonly Postfachzeile[] Zeilen =
	[
		new() { Art = "Ticket", Titel = "Antwort auf Ticket", Text = "Der Tacho geht wieder." },
		new() { Art = "ticket", Titel = "Tacho", Text = "Erledigt.", Gelesen = true },
		new() { Art = "System", Titel = "Lohn", Text = "Dein Lohn ist da." },
		new() { Titel = "Ohne Art", Text = "", Gelesen = true },
	];

	/// <summary>Welche Nachrichten ein Ordner mit einer Suche zeigt.</summary>
	[Theory]
	[InlineData("Alle", "", 4)]
	[InlineData("", "", 4)]
	[InlineData("Ungelesen", "", 2)]
	[InlineData("TICKET", "", 2)]
	[InlineData("Alle", "  tacho ", 2)]
	[InlineData("Ungelesen", "lohn", 1)]
	[InlineData("System", "Tacho", 0)]
	public void Ordner_und_Suche_teilen_das_Postfach(string ordner, string suche, int treffer)
		=> Assert.Equal(treffer, Zeilen.Count(z => Postfachregeln.Passt(z, ordner, suche)));

	/// <summary>Die Ordnerleiste: Alle, Ungelesen, dann je Art ein Ordner ohne Rücksicht auf Groß und klein; ohne Art keiner.</summary>
	[Fact]
	public void Ordnerleiste_hat_je_Art_einen_Ordner()
		=> Assert.Equal(["Alle:4:False", "Ungelesen:2:False", "Ticket:2:True", "System:1:False"],
			Postfachregeln.Ordner(Zeilen, "Ticket").Select(o => $"{o.Name}:{o.Anzahl}:{o.Gewaehlt}"));
}
