using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Fahrt;
using MibeNix.Finanzen;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Profil;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Finanzen;

/// <summary>Was der Webdienst-Stand-in mit dem Spielgeld bucht: Käufe vom Privatkonto und den Lohn am Zahltag.</summary>
[Collection(Dienstsammlung.Name)]
public class SpielgeldTests
{
	/// <summary>
	/// Anna kauft unter Papiere im Profil vom Ersparten (Saat) einen eigenen LKW: der Dienst bucht Preis und ersten Monat
	/// Versicherung vom Privatkonto und führt den LKW; den nächsten, für den das Guthaben nicht mehr reicht, lehnt er mit dem Text
	/// der Regeln ab, die Seite zeigt ihn.
	/// </summary>
	[AvaloniaFact]
	public async Task Eigener_LKW_wird_vom_Privatkonto_gekauft_oder_abgelehnt()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		shell.Bereich = Bereich.Profil;
		await Programm.WarteAsync(() => shell.CurrentPage is ProfilViewModel p && p.Privatlkw.Katalog.Count > 0);
		var profil = (ProfilViewModel)shell.CurrentPage!;
		profil.IstPapiere = true;
		var lkw = profil.Privatlkw;
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		Button? Knopf(System.Windows.Input.ICommand befehl) => Programm.Bild(fenster).OfType<Button>()
			.FirstOrDefault(b => b.IsEffectivelyVisible && b.IsEffectivelyEnabled && b.Command == befehl);
		async Task KaufeAsync(Privatkatalogwagen wagen)
		{
			lkw.Auswahl = wagen;
			await Programm.WarteAsync(() => Knopf(lkw.FrageKaufCommand) is not null);
			Knopf(lkw.FrageKaufCommand)!.Command!.Execute(null);
			await Programm.WarteAsync(() => Knopf(lkw.KaufeCommand) is not null);
			Knopf(lkw.KaufeCommand)!.Command!.Execute(null);
		}

		var scania = lkw.Katalog.Single(w => w.Name == "Scania R");
		var vorher = (await api.PrivatshopAsync()).GuthabenCents;
		await KaufeAsync(scania);
		await Programm.WarteAsync(() => lkw.Eigene.Any(z => z.Wagen.Name == scania.Name));
		Assert.Contains(lkw.Eigene, z => z.Wagen.Name == scania.Name);
		Assert.Equal(vorher - scania.PreisCents - Privatlkwregeln.Beitrag(false), (await api.PrivatshopAsync()).GuthabenCents);

		await KaufeAsync(lkw.Katalog.Single(w => w.Name == "Volvo FH"));
		await Programm.WarteAsync(() => lkw.HatFehler);
		Assert.StartsWith("Dafür reicht das Guthaben nicht, es fehlen ", lkw.Fehler);
		Assert.DoesNotContain(lkw.Eigene, z => z.Wagen.Name == "Volvo FH");
	}

	/// <summary>
	/// Die Inhaberin legt auf der Finanzseite den Lohntag auf heute: mit der nächsten Anfrage zahlt der Dienst aus der Kasse den Lohn
	/// der Gehaltsperioden davor; auf ihrem eigenen Konto steht er als Lohnbuchung mit Brutto und Netto einer Auszahlung ihres
	/// Gehalts (Lohnrechner).
	/// </summary>
	[AvaloniaFact]
	public async Task Lohn_kommt_am_Zahltag_aufs_eigene_Konto()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		shell.Bereich = Bereich.Finanzen;
		bool Kasse(Kontokarte k) => k.Wahl.Art == Kontoart.Speditionskonto && k.Wahl.Spiel == "ETS2";
		await Programm.WarteAsync(() => shell.CurrentPage is FinanzenViewModel f && f.Karten.Any(Kasse));
		var finanzen = (FinanzenViewModel)shell.CurrentPage!;
		finanzen.WaehleKarteCommand.Execute(finanzen.Karten.First(Kasse));
		finanzen.Lohntag = Lohntagregeln.Pruefe(DateTime.UtcNow.Day);
		await finanzen.SpeichereLohntagCommand.ExecuteAsync(null);
		Assert.Equal("", finanzen.Fehler);

		// Wie jemand, der wartet, bis die Kasse steht: ein Laden, das noch läuft, ließe das des eigenen Kontos fallen.
		await Programm.WarteAsync(() => !finanzen.Laedt);
		finanzen.WaehleKarteCommand.Execute(finanzen.Karten.First(k => k.Wahl.Art == Kontoart.Privat));
		await finanzen.LadeCommand.ExecuteAsync(null);
		IEnumerable<Buchung> Lohn() => finanzen.Tage.SelectMany(t => t.Buchungen).Select(z => z.Buchung).Where(b => b.IstLohn);
		await Programm.WarteAsync(() => Lohn().Any());
		var zettel = Lohnrechner.Rechne((await Programm.Dienste.GetRequiredService<ApiClient>().GehaltAsync()).Brutto);
		var lohn = Assert.IsType<Buchung>(Lohn().FirstOrDefault());
		Assert.StartsWith("Gehalt · ", lohn.Zweck);
		Assert.Equal((zettel.BruttoJeAuszahlung, zettel.NettoJeAuszahlung), (lohn.Bruttolohn, lohn.Nettolohn));
	}

	/// <summary>
	/// Ein KI-Fahrer der Jobagentur (Saat eines eigenen Dienstes: Ben, als KI-Fahrer mit dem Monatsbrutto seiner Erfahrung) bekommt am
	/// Zahltag heute den Lohn, den die Jobagentur bei ihm nennt, nicht den seiner Rolle: jede Lohnbuchung der Kasse an ihn ist das
	/// Brutto einer Auszahlung dieses Lohns (Lohnrechner).
	/// </summary>
	[AvaloniaFact]
	public async Task KI_Fahrer_bekommt_den_Lohn_der_Jobagentur()
	{
		var fahrer = JsonSerializer.SerializeToNode(new Kifahrer(2, "Ben Kowalski", 80, 20, Jobagenturregeln.Monatsbrutto(80), "", false, "", null),
			JsonSerializerOptions.Web)!;
		fahrer["_firma"] = 1;
		await Dienststandin.MitSaatAsync("kifahrer", fahrer, Dienststandin.Anna, async api =>
		{
			await api.LohntagSetzenAsync(Lohntagregeln.Pruefe(DateTime.UtcNow.Day));
			var ki = Assert.Single((await api.JobagenturAsync()).Fahrer);
			var lohn = (await api.SpeditionskontoAsync()).Buchungen.Where(b => b.IstLohn && b.FromLabel == ki.Name).Select(b => b.AmountCents).ToArray();
			Assert.NotEmpty(lohn);
			Assert.All(lohn, cents => Assert.Equal(-(long)(Lohnrechner.Rechne(ki.Monatsbrutto).BruttoJeAuszahlung * 100), cents));
		});
	}

	/// <summary>
	/// Die Wochenraten eines Kredits gehen aus der Kasse, sobald sie fällig sind: zwei verstrichene Raten (ein Kredit der
	/// Spedition in der Saat eines eigenen Dienstes, vor fünfzehn Tagen aufgenommen) mindern den Rest um zwei Raten, und die nächste
	/// ist in der Zukunft.
	/// </summary>
	[AvaloniaFact]
	public async Task Faellige_Kreditraten_gehen_aus_der_Kasse()
	{
		var (schuld, jetzt) = (Kreditregeln.Schuld(10000), DateTime.UtcNow);
		var kredit = JsonSerializer.SerializeToNode(new Kreditzeile(900, 10000, schuld, schuld, Kreditregeln.Rate(schuld), jetzt.AddDays(-15),
			jetzt.AddDays(-8), true, false), JsonSerializerOptions.Web)!;
		kredit["_firma"] = 1;
		await Dienststandin.MitSaatAsync("kredite", kredit, Dienststandin.Anna, async api =>
		{
			var stand = Assert.Single(await api.KrediteAsync());
			Assert.Equal(schuld - 2 * Kreditregeln.Rate(schuld), stand.Rest);
			Assert.True(stand.NaechsteRate > DateTime.UtcNow);
		});
	}

	/// <summary>
	/// Ein vor acht Tagen gemieteter LKW (Saat eines eigenen Dienstes: Nordlichts einzige Niederlassung) kostet je angebrochene Woche
	/// seine Wochenmiete (Mietregeln.Hinweis: „je Woche, die erste sofort“): in der Kasse stehen zwei.
	/// </summary>
	[AvaloniaFact]
	public async Task Mietwagen_kostet_jede_Woche_seine_Miete()
	{
		var lkw = new Fahrzeugzeile(701, "MAN", "TGX", "", "", 400_000, DateTime.UtcNow.AddDays(-8), KaufpreisCents: 10_000_000, IstMiete: true,
			NiederlassungId: 700);
		var zweig = JsonSerializer.SerializeToNode(new Niederlassungszeile(700, "Berlin", "Deutschland", 0, "", 3, 3, 1, 1, 0,
			DateTime.UtcNow.AddDays(-30), [lkw], []), JsonSerializerOptions.Web)!;
		zweig["_firma"] = 1;
		await Dienststandin.MitSaatAsync("niederlassungen", zweig, Dienststandin.Anna, async api =>
			Assert.Equal([-(long)(Mietregeln.Wochenmiete(100_000) * 100), -(long)(Mietregeln.Wochenmiete(100_000) * 100)],
				(await api.SpeditionskontoAsync()).Buchungen.Where(b => b.Reference == "Miete MAN TGX").Select(b => b.AmountCents)));
	}

	/// <summary>
	/// Ist die Versicherung von Claras eigenem LKW (Saat eines eigenen Dienstes) abgelaufen und ihr Privatkonto leer, sperrt der Dienst
	/// den LKW, statt ihn weiter versichert zu führen, und sagt es ihr im Postfach (Privatlkwregeln.Sperrnachricht).
	/// </summary>
	[AvaloniaFact]
	public async Task Eigener_LKW_ohne_Geld_fuer_die_Versicherung_wird_gesperrt()
	{
		var wagen = JsonSerializer.SerializeToNode(new Privatwagen(900, 0, "MAN TGX", 1000, 9_000_000, DateTime.UtcNow.AddDays(-1), false, true),
			JsonSerializerOptions.Web)!;
		wagen["_nutzer"] = 3;
		await Dienststandin.MitSaatAsync("privatwagen", wagen, Dienststandin.Clara, async api =>
		{
			Assert.True(Assert.Single((await api.PrivatlkwAsync()).Eigene).Gesperrt);
			Assert.Contains(await api.PostfachAsync(), z => z.Titel == Privatlkwregeln.Sperrtitel);
		});
	}
}
