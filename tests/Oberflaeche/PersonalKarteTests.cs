using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class PersonalKarteTests
{
	/// <summary>Ein Fahrer, den sonst kein Test kennt: der Stand-in legt ihn bei der Anmeldung als „Fahrer 0601“ an.</summary>
	private const string Neuer = "76561198000000601";

	/// <summary>
	/// Ein neuer Fahrer bewirbt sich bei Nordlicht, Anna nimmt ihn an, er tritt ein; auf seiner Karte unter Personal entlässt
	/// Anna ihn mit Nachfrage und Grund, und der Dienst führt ihn nicht mehr unter den Mitgliedern.
	/// </summary>
	[AvaloniaFact]
	public async Task Mitglied_wird_auf_seiner_Karte_entlassen()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		using (var neu = Programm.Baue())
		{
			await Dienststandin.AnmeldenAsync(neu, Neuer);
			var bewerbung = Assert.Single(await neu.GetRequiredService<ApiClient>().ApplyAsync(new ApplyRequest(1, "Ich fahre gern für euch.")));
			await api.BewerbungAnnehmenAsync(bewerbung.Id);
			await neu.GetRequiredService<ApiClient>().ConfirmJoinAsync(bewerbung.Id);
		}

		// Eine neue Speditionsseite lädt das Personal mit dem Neuen.
		shell.Bereich = Bereich.Spedition;
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel s && s.Personal.Alle.Any(k => k.Name == "Fahrer 0601"));
		var seite = (SpeditionViewModel)shell.CurrentPage!;
		seite.Bereich = Speditionsbereich.Personal;
		seite.Personal.GewaehltesMitglied = seite.Personal.Alle.Single(k => k.Name == "Fahrer 0601");
		Button? Knopf(string text) => Programm.Bild(fenster).OfType<PersonalAnsicht>().SelectMany(Programm.Bild).OfType<Button>()
			.FirstOrDefault(b => b.IsEffectivelyVisible && Equals(b.Content, text));

		await Programm.WarteAsync(() => Knopf("Fahrer 0601 entlassen") is not null);
		Knopf("Fahrer 0601 entlassen")!.Command!.Execute(null);
		await Programm.WarteAsync(() => Knopf("Entlassen") is not null);
		Programm.Bild(fenster).OfType<PersonalAnsicht>().SelectMany(Programm.Bild).OfType<TextBox>().Single(t => t.IsEffectivelyVisible).Text = "Probezeit vorbei";
		Knopf("Entlassen")!.Command!.Execute(null);

		await Programm.WarteAsync(() => seite.Personal.Alle.All(k => k.Name != "Fahrer 0601"));
		Assert.DoesNotContain(await api.MitgliederAsync(), m => m.Name == "Fahrer 0601");
	}

	/// <summary>
	/// Anna legt eine Rolle an, die nur „Personal sehen“ trägt, und gibt sie einem neuen Mitglied; angemeldet sieht es
	/// unter Personal die Mitglieder, Bens Zeile darunter.
	/// </summary>
	[AvaloniaFact]
	public async Task Personal_sehen_zeigt_die_Mitglieder()
	{
		const string sieht = "76561198000000602";
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var rolle = (await api.RolleAnlegenAsync(new RolleAnlegenRequest("Personalsicht", "#808080", (long)Recht.MitgliederSehen, 2000)))
			.Single(r => r.Name == "Personalsicht");
		using (var neu = Programm.Baue())
		{
			await Dienststandin.AnmeldenAsync(neu, sieht);
			var bewerbung = Assert.Single(await neu.GetRequiredService<ApiClient>().ApplyAsync(new ApplyRequest(1, "Ich schaue gern zu.")));
			await api.BewerbungAnnehmenAsync(bewerbung.Id);
			await neu.GetRequiredService<ApiClient>().ConfirmJoinAsync(bewerbung.Id);
		}
		var id = (await api.MitgliederAsync()).Single(m => m.Name == "Fahrer 0602").UserId;
		await api.RolleZuweisenAsync(id, rolle.Id);

		await Dienststandin.AnmeldenAsync(Programm.Dienste, sieht);
		shell.Bereich = Bereich.Spedition;
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		((SpeditionViewModel)shell.CurrentPage!).Bereich = Speditionsbereich.Personal;
		bool Ben() => Programm.Bild(fenster).OfType<PersonalAnsicht>().SelectMany(Programm.Bild).OfType<Schmuckname>()
			.Any(n => n.IsEffectivelyVisible && n.Text == "Ben Kowalski");
		await Programm.WarteAsync(Ben);
		Assert.True(Ben());

		// Die anderen Tests finden Nordlicht wieder ohne ihn und seine Rolle.
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await api.MitgliedEntlassenAsync(id, "");
		await api.RolleLoeschenAsync(rolle.Id);
	}

	/// <summary>
	/// Ben steht in einer Rolle mit Personal und Partnerschaft; Anna gibt ihr „Rechte verwalten“ und „Partnerschaft anfragen“
	/// dazu. Nach dem Neulesen der Sitzung zeigt seine offene Seite, ohne Neustart, den Knopf „Partner suchen“, und die Rolle
	/// Fahrer lässt sich bearbeiten.
	/// </summary>
	[AvaloniaFact]
	public async Task Neue_Rechte_zeigen_sich_auf_der_offenen_Seite()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		var rechte = Rechtekatalog.FahrerStandard | (long)(Recht.MitgliederSehen | Recht.PartnerschaftenVerwalten);
		await Dienststandin.MitBenInRolleAsync("Wechselrolle", rechte, async (api, rolle) =>
		{
			shell.Bereich = Bereich.Spedition;
			await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel s && s.Personal.Alle.Count > 0);
			var seite = (SpeditionViewModel)shell.CurrentPage!;
			seite.Bereich = Speditionsbereich.Partnerschaft;
			bool Suchen() => Programm.Bild(fenster).OfType<Button>().Any(b => b.IsEffectivelyVisible && Equals(b.Content, "Partner suchen"));
			await Programm.WarteAsync(() => Programm.Bild(fenster).OfType<PartnerschaftAnsicht>().Any());
			Assert.False(Suchen());
			Assert.DoesNotContain(seite.Personal.Karten, k => k.Aenderbar);

			await api.RolleAendernAsync(rolle.Id, new RolleAendernRequest("Wechselrolle", "#808080", rechte | (long)(Recht.RollenVerwalten | Recht.PartnerschaftSenden), 2000));
			Programm.Dienste.GetRequiredService<SessionState>().Set(await Programm.Dienste.GetRequiredService<ApiClient>().ResumeSessionAsync());
			await Programm.WarteAsync(() => Suchen() && seite.Personal.Karten.Any(k => k.Aenderbar));
			Assert.True(Suchen());
			Assert.True(seite.Personal.Karten.Single(k => k.Rolle.Name == "Fahrer").Aenderbar);
		});
	}

	/// <summary>Unter Personal trägt Bens Zeile seinen Schmuck aus dem Dienst: den Titel „Alter Hase“ vor dem Namen, im Silber-Rahmen.</summary>
	[AvaloniaFact]
	public async Task Mitgliederzeile_zeigt_den_Schmuck()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		shell.Bereich = Bereich.Spedition;
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		((SpeditionViewModel)shell.CurrentPage!).Bereich = Speditionsbereich.Personal;
		Schmuckname? Ben() => Programm.Bild(fenster).OfType<PersonalAnsicht>().SelectMany(Programm.Bild).OfType<Schmuckname>()
			.FirstOrDefault(n => n.IsEffectivelyVisible && n.Text == "Ben Kowalski");

		await Programm.WarteAsync(() => Ben() is not null);
		Assert.StartsWith("Alter Hase Ben Kowalski", Assert.Single(Programm.Texte(Ben()!)));
		Assert.Contains(Programm.Bild(Ben()!).OfType<Border>(), rahmen => rahmen.BorderBrush == Brushes.Silver);
	}

	/// <summary>Ben sieht in einer Rolle mit „Personal sehen“, aber ohne Lohnrecht, auf keiner Mitgliederkarte den Lohn, auch nicht im Hinweis zur Rolle.</summary>
	[AvaloniaFact]
	public async Task Ohne_Lohnrecht_nennt_keine_Mitgliederkarte_den_Lohn()
	{
		await Dienststandin.MitBenInRolleAsync("Lohnblind", Rechtekatalog.FahrerStandard | (long)Recht.MitgliederSehen, async (_, _) =>
		{
			using var ben = Programm.Baue();
			await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
			var personal = new PersonalViewModel(ben.GetRequiredService<ApiClient>(), ben.GetRequiredService<SessionState>(),
				ben.GetRequiredService<Meldungsdienst>());
			await personal.InitializeAsync();
			Assert.Contains(personal.Alle, k => k.Rolle is not null);
			Assert.All(personal.Alle, k => Assert.Equal("", k.Gehaltstext + k.Gehaltshinweis));
		});
	}

	/// <summary>Eine neue Spedition legt zwei Rollen an: die zweite heißt „Neue Rolle 2“, nicht wie die erste.</summary>
	[Fact]
	public async Task Zweite_neue_Rolle_bekommt_einen_freien_Namen()
	{
		using var dienste = await SpeditionSeiteTests.GruendeAsync("76561198000000264", "Rollen Probe", "RPR");
		var personal = new PersonalViewModel(dienste.GetRequiredService<ApiClient>(), dienste.GetRequiredService<SessionState>(),
			dienste.GetRequiredService<Meldungsdienst>());
		await personal.LegeAnCommand.ExecuteAsync(null);
		await personal.LegeAnCommand.ExecuteAsync(null);
		Assert.Equal(["Neue Rolle", "Neue Rolle 2"], personal.Karten.Select(k => k.Name).Where(n => n.StartsWith("Neue Rolle")));
	}

	/// <summary>
	/// Ben verlässt Nordlicht: sein Firmen-LKW und sein Anhänger (Saat) stehen danach im Fuhrpark niemandem zugewiesen. Auf einem
	/// eigenen Dienst, damit Ben für die anderen Tests bleibt.
	/// </summary>
	[Fact]
	public async Task Wer_die_Spedition_verlaesst_gibt_ihre_Fahrzeuge_frei()
	{
		await Dienststandin.MitEigenemDienstAsync(Dienststandin.Ben, async ben =>
		{
			using var anna = Programm.Baue();
			await Dienststandin.AnmeldenAsync(anna, Dienststandin.Anna);
			await ben.GetRequiredService<ApiClient>().SpeditionVerlassenAsync(new LeaveCompanyRequest("Ich fahre jetzt im Süden."));
			var fuhrpark = (await anna.GetRequiredService<ApiClient>().NiederlassungenAsync(0)).Meine.SelectMany(n => n.AlleFahrzeuge);
			Assert.Equal(["Niemandem zugewiesen", "Niemandem zugewiesen"], fuhrpark.Select(f => f.Fahrertext));
		});
	}

	/// <summary>
	/// Ben verlässt Nordlicht mit offenem LKW-Darlehen für seinen DAF (Saat eines eigenen Dienstes); bei Nordlicht ist der Rest beim
	/// Austritt sofort fällig (Voreinstellung): der Dienst zieht ihn vom Privatkonto ein, es bleibt kein Darlehen offen, und Ben liest
	/// im Postfach, dass die Restschuld bezahlt ist.
	/// </summary>
	[Fact]
	public async Task Wer_mit_offenem_Darlehen_geht_zahlt_den_Rest_sofort()
	{
		var darlehen = JsonSerializer.SerializeToNode(new Lkwdarlehen(900, 472, "Nordlicht Logistik", 11_800_000, 500_000,
			Darlehensregeln.Rate(11_800_000)), JsonSerializerOptions.Web)!;
		(darlehen["_nutzer"], darlehen["_firma"], darlehen["_seit"], darlehen["_wagen"], darlehen["_spiel"]) = (2, 1, DateTime.UtcNow, "DAF XF", "ETS2");
		await Dienststandin.MitSaatAsync("lkwdarlehen", darlehen, Dienststandin.Ben, async api =>
		{
			await api.SpeditionVerlassenAsync(new LeaveCompanyRequest("Ich fahre jetzt im Süden."));
			Assert.Empty((await api.PrivatlkwAsync()).Darlehen!);
			Assert.Contains((await api.EigenesKontoAsync()).Buchungen, b => b.Reference == Darlehensregeln.Bezugrestschuld("DAF XF") && b.AmountCents == -500_000);
			Assert.Contains(await api.PostfachAsync(), z => z.Titel == Darlehensregeln.Austrittstitel
				&& z.Text == Darlehensregeln.Austrittsnachricht(Darlehensaustritt.SofortFaellig, "DAF XF", "Nordlicht Logistik", 0));
		});
	}
}
