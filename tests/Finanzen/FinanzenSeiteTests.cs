using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Finanzen;
using MibeNix.Oberflaeche.Bausteine;
using MibeNix.Oberflaeche.Bereiche.Verwaltung;
using MibeNix.Statistik;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Finanzen;

[Collection(Dienstsammlung.Name)]
public class FinanzenSeiteTests
{
	/// <summary>Die Knöpfe einer Seite, wie sie gerade zu sehen sind.</summary>
	private static Button Knopf(Control seite, string text) =>
		Programm.Bild(seite).OfType<Button>().Single(b => b.IsEffectivelyVisible && Equals(b.Content, text));

	/// <summary>
	/// Auf dem Blatt »Kredit« der Finanzseite: eine Summe unter der Mindestsumme lässt den Knopf aus; 50.000 $ aufgenommen
	/// stehen im Stand des ATS-Speditionskontos und als Buchung darunter.
	/// </summary>
	[AvaloniaFact]
	public async Task Kredit_steht_im_Stand_und_unter_den_Buchungen()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		shell.Bereich = Bereich.Finanzen;
		bool Ats(Kontokarte k) => k.Wahl.Art == Kontoart.Speditionskonto && k.Wahl.Spiel == "ATS" && k.Standtext.Length > 0;
		await Programm.WarteAsync(() => shell.CurrentPage is FinanzenViewModel f && f.Karten.Any(Ats));
		var finanzen = (FinanzenViewModel)shell.CurrentPage!;
		finanzen.WaehleKarteCommand.Execute(finanzen.Karten.First(Ats));
		var seite = Programm.Bild(fenster).OfType<FinanzenAnsicht>().Single();
		// Solange die Seite lädt (nach dem Öffnen, nach jeder Buchung auf der Kasse, auch der anderer Tests), lässt sie den Knopf
		// "Kredit aufnehmen" aus. Bis zum Aufnehmen läuft der Test danach ohne await: kein neues Laden kommt dazwischen.
		await Programm.WarteAsync(() => !finanzen.Laedt && Programm.Bild(seite).OfType<Button>().Any(b => b.IsEffectivelyVisible && Equals(b.Content, "Kredit")));
		var kredit = Knopf(seite, "Kredit");
		kredit.Command!.Execute(kredit.CommandParameter);
		seite.UpdateLayout();

		var summe = Programm.Bild(seite).OfType<NumericUpDown>().Single(n => n.IsEffectivelyVisible);
		summe.Value = 5000;
		Assert.False(Knopf(seite, "Kredit aufnehmen").IsEffectivelyEnabled);
		summe.Value = 50000;
		Assert.True(Knopf(seite, "Kredit aufnehmen").IsEffectivelyEnabled);
		Knopf(seite, "Kredit aufnehmen").Command!.Execute(null);

		var stand = $"{50000m:N2} $";
		bool Gebucht() => Programm.Texte(seite).Any(t => t.Contains(stand)) && Programm.Texte(seite).Any(t => t.StartsWith("Kredit #"));
		await Programm.WarteAsync(Gebucht);
		Assert.True(Gebucht());
	}

	/// <summary>Vom Privatkonto an ein Busunternehmen: die Seite erkennt dessen IBAN als die eines Busunternehmens.</summary>
	[AvaloniaFact]
	public async Task Ueberweisung_erkennt_das_Konto_eines_Busunternehmens()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.GruendeAsync("76561198000000233", "Bus Konto", new CreateCompanyRequest("Konto Reisen", "KTR", "", Firmenart.Busunternehmen));
		shell.Bereich = Bereich.Finanzen;
		await Programm.WarteAsync(() => shell.CurrentPage is FinanzenViewModel f && f.Karten.Any(k => k.Wahl.Art == Kontoart.Privat));
		var finanzen = (FinanzenViewModel)shell.CurrentPage!;
		finanzen.WaehleKarteCommand.Execute(finanzen.Karten.First(k => k.Wahl.Art == Kontoart.Privat));
		await Programm.WarteAsync(() => finanzen.Empfaenger.Any(e => e.Name == "Konto Reisen"));
		finanzen.GewaehlterEmpfaenger = finanzen.Empfaenger.First(e => e.Name == "Konto Reisen");
		await Programm.WarteAsync(() => finanzen.ErkennungGruen);
		Assert.Equal("Konto Reisen · Busunternehmen · Euro Truck Simulator 2", finanzen.Erkennungstext);
	}

	/// <summary>
	/// Wird während des Ladens des Privatkontos das Speditionskonto gewählt, zeigt die Seite danach den Auszug der Spedition,
	/// nicht den privaten, der zuletzt ankommt.
	/// </summary>
	[AvaloniaFact]
	public async Task Kontowechsel_waehrend_des_Ladens_zeigt_das_gewaehlte_Konto()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		shell.Bereich = Bereich.Finanzen;
		bool Ets(Kontokarte k) => k.Wahl.Art == Kontoart.Speditionskonto && k.Wahl.Spiel == "ETS2" && k.Standtext.Length > 0;
		await Programm.WarteAsync(() => shell.CurrentPage is FinanzenViewModel f && f.Karten.Any(Ets) && !f.Laedt);
		var finanzen = (FinanzenViewModel)shell.CurrentPage!;
		var spedition = finanzen.Karten.First(Ets);
		finanzen.WaehleKarteCommand.Execute(finanzen.Karten.First(k => k.Wahl.Art == Kontoart.Privat));
		await Programm.WarteAsync(() => !finanzen.Laedt);
		// Ohne await dazwischen: das Privatkonto lädt, und die Spedition wird gewählt, bevor seine Antwort da ist.
		finanzen.LadeCommand.Execute(null);
		finanzen.WaehleKarteCommand.Execute(spedition);

		await Programm.WarteAsync(() => !finanzen.Laedt);
		var auszug = await Programm.Dienste.GetRequiredService<ApiClient>().SpeditionskontoAsync();
		Assert.Equal(auszug.IbanFuer("ETS2"), finanzen.Iban);
	}

	/// <summary>
	/// Die Statistikseite, auf »Alle Spieler« und die Gesamtwertung umgestellt, listet die Fahrer der Saat in der Rangliste
	/// (ihre Fahrten liegen vor der laufenden Saison); unter »Spedition« stehen alle Mitglieder, auch Clara ohne abgelieferte Fahrt.
	/// </summary>
	[AvaloniaFact]
	public async Task Rangliste_zeigt_die_Fahrer_der_Saat()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		shell.Bereich = Bereich.Statistik;
		RadioButton? Spieler() => Programm.Bild(fenster).OfType<RadioButton>().SingleOrDefault(r => Equals(r.Content, "Alle Spieler"));
		await Programm.WarteAsync(() => Spieler() != null);
		var seite = Programm.Bild(fenster).OfType<StatistikAnsicht>().Single();
		Spieler()!.IsChecked = true;
		var saison = Programm.Bild(seite).OfType<ComboBox>().Single();
		saison.SelectedItem = saison.Items.OfType<Saisonwahl>().Last();

		IEnumerable<string> Namen() => Programm.Bild(seite).OfType<ListBox>().Single().GetVisualDescendants().OfType<Speditionsname>().Select(n => n.Text);
		await Programm.WarteAsync(() => Namen().Contains("Anna Brandt") && Namen().Contains("Ben Kowalski"));
		Assert.Contains("Anna Brandt", Namen());
		Assert.Contains("Ben Kowalski", Namen());

		Programm.Bild(seite).OfType<RadioButton>().Single(r => r.GroupName == "Statistikbereich" && Equals(r.Content, "Spedition")).IsChecked = true;
		await Programm.WarteAsync(() => Namen().Contains("Clara Vogt"));
		Assert.Contains("Clara Vogt", Namen());
	}

	/// <summary>
	/// Ben steht in einer Rolle mit „Speditionskonten sehen“ und sieht auf der Finanzseite die Konten der Spedition; nimmt
	/// Anna das Recht, legt die offene Seite sie nach dem Neulesen der Sitzung weg.
	/// </summary>
	[AvaloniaFact]
	public async Task Genommenes_Recht_nimmt_die_Speditionskonten()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.MitBenInRolleAsync("Kassensicht", (long)Recht.SpeditionskontoSehen, async (api, rolle) =>
		{
			shell.Bereich = Bereich.Finanzen;
			bool Firmenkonto() => shell.CurrentPage is FinanzenViewModel f && f.Karten.Any(k => k.Wahl.Art == Kontoart.Speditionskonto);
			await Programm.WarteAsync(Firmenkonto);
			await api.RolleAendernAsync(rolle.Id, new RolleAendernRequest("Kassensicht", "#808080", 0, 2000));
			Programm.Dienste.GetRequiredService<SessionState>().Set(await Programm.Dienste.GetRequiredService<ApiClient>().ResumeSessionAsync());
			Assert.False(Firmenkonto());
		});
	}

	/// <summary>
	/// Das Schild ein zweites Mal gebucht (»Um 7 Tage verlängern«) läuft eine Woche über sein bisheriges Ende hinaus
	/// (Werberegeln.NeuesEnde). Die zwei Wochen bezahlt ein Kredit der ATS-Kasse, die so den anderen Tests bleibt, wie sie war.
	/// </summary>
	[AvaloniaFact]
	public async Task Werbung_verlaengert_ab_ihrem_Ende()
	{
		using var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Anna);
		var api = dienste.GetRequiredService<ApiClient>();
		var werbung = new Werbebereich(api);
		await werbung.ZeigeAsync(true);
		Werbeangebot Schild() => werbung.Angebote.Single(a => a.Art == Werbeart.Schild);
		await api.KreditAufnehmenAsync(new Kreditwunsch(2 * Schild().PreisCents / 100m, true));

		await werbung.BuchenCommand.ExecuteAsync(Schild());
		var bis = Schild().AktivBis!.Value;
		await werbung.BuchenCommand.ExecuteAsync(Schild());
		Assert.Equal(bis + Werberegeln.Dauer, Schild().AktivBis);
	}

	/// <summary>Eine neue Spedition mit leerer Kasse bucht kein Schild: der Dienst lehnt mit dem Text der Regeln ab, und das Schild bleibt aus.</summary>
	[AvaloniaFact]
	public async Task Werbung_ohne_Guthaben_wird_abgelehnt()
	{
		var api = await Dienststandin.GruendeAsync("76561198000000235", "Leere Kasse", new CreateCompanyRequest("Leer Logistik", "LRL", "", Firmenart.Spedition));
		var werbung = new Werbebereich(api);
		await werbung.ZeigeAsync(false);
		await werbung.BuchenCommand.ExecuteAsync(werbung.Angebote.Single(a => a.Art == Werbeart.Schild));
		Assert.StartsWith("Dafür reicht das Guthaben nicht", werbung.Fehler);
		Assert.Null(werbung.Angebote.Single(a => a.Art == Werbeart.Schild).AktivBis);
	}
}
