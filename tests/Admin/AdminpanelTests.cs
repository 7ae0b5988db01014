using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Profil;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Admin;

[Collection(Dienstsammlung.Name)]
public class AdminpanelTests
{
	/// <summary>Das Menü der Hülle öffnet das Adminpanel (Fensterart.Adminpanel) für Anna, die Superadmin ist, und nicht für Ben.</summary>
	[AvaloniaTheory]
	[InlineData(Dienststandin.Anna, true)]
	[InlineData(Dienststandin.Ben, false)]
	public async Task Adminpanel_oeffnet_nur_fuers_Team(string steamId, bool offen)
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Finanzen;
		// Der Start setzt die abgelegte Sitzung (die eines früheren Tests, etwa Annas) fort; käme die Antwort erst nach
		// der Anmeldung, stünde sie über ihr. Wie im Programm, das die Anmeldung erst nach dem Start zeigt: erst danach anmelden.
		await Programm.WarteAsync(() => !shell.IsStarting);
		await Dienststandin.AnmeldenAsync(Programm.Dienste, steamId);
		await Programm.WarteAsync(() => shell.HasCompany);
		shell.OeffneAdminpanelCommand.Execute(null);
		AdminpanelFenster? Panel() => fenster.OwnedWindows.OfType<AdminpanelFenster>().FirstOrDefault();
		await Programm.WarteAsync(() => Panel() is { } panel && Programm.Texte(panel).Contains("Administration"));
		Assert.Equal(offen, shell.ZeigeAdminpanel);
		Assert.Equal(offen, Panel() is { IsVisible: true });
		Panel()?.Close();
	}

	/// <summary>Anna beantwortet Bens Ticket: der Verlauf zeigt jede Nachricht einmal, auch nachdem der Hub das Ticket nachzieht; geändert wird er nur auf der Oberfläche.</summary>
	[AvaloniaFact]
	public async Task Antwort_steht_einmal_im_Verlauf()
	{
		using var fahrer = Programm.Baue();
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var betreff = "Kupplung " + Guid.NewGuid().ToString("N")[..6];
		await fahrer.GetRequiredService<ApiClient>().TicketAnlegenAsync(new Ticketwunsch(betreff, "Die Kupplung rutscht."));
		var ticket = Assert.Single(await team.GetRequiredService<ApiClient>().AdminTicketsAsync(true), t => t.Betreff == betreff);
		await team.GetRequiredService<Fahrtdienst>().StarteAsync();
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		vm.Bereich = Adminbereich.Tickets;
		await vm.OeffneTicketCommand.ExecuteAsync(ticket);
		int fremd = 0, geladen = 0;
		vm.Verlauf.CollectionChanged += (_, _) => fremd += Dispatcher.UIThread.CheckAccess() ? 0 : 1;
		vm.PropertyChanged += (_, e) => geladen += e.PropertyName == nameof(vm.OffenesTicket) ? 1 : 0;

		vm.Antworttext = "Bitte die Kupplung neu einstellen.";
		await vm.AntworteCommand.ExecuteAsync(null);
		// Die Antwort lädt das Ticket neu, der Hub (TicketGeaendert) zieht es ein zweites Mal nach.
		await Programm.WarteAsync(() => geladen >= 2);
		await Task.Delay(300);
		vm.Beende();
		Assert.Equal(["Die Kupplung rutscht.", "Bitte die Kupplung neu einstellen."], vm.Verlauf.Select(z => z.Text));
		Assert.Equal(0, fremd);
		await fahrer.GetRequiredService<ApiClient>().TicketSchliessenAsync(ticket.Id);
	}

	/// <summary>"Neu laden" der Ereignislogs liest den Filter, der leer anfängt.</summary>
	[AvaloniaFact]
	public async Task Ereignislogs_laden_neu()
	{
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		await vm.LadeEreignisseCommand.ExecuteAsync(null);
		Assert.True(vm.ZeigeEreignisse);
		Assert.False(vm.HatEreignisfilter);
	}

	/// <summary>Empfängerkarten und Code-Hinweis stehen, bevor etwas geladen ist.</summary>
	[AvaloniaFact]
	public void Karten_und_Hinweis_stehen_vor_dem_Laden()
	{
		using var dienste = Programm.Baue();
		Assert.Equal(["alle", "beta", "firma"], dienste.GetRequiredService<AdminpanelViewModel>().Ankuendigungsempfaengerkarten.Select(k => k.Art));
		Assert.Equal(Authcoderegeln.Verdeckthinweis, dienste.GetRequiredService<ProfilViewModel>().Authcodehinweis);
	}

	/// <summary>Jede Dauer und jede Warnzeit, die der Betrieb zum Planen anbietet, nimmt Betriebsregeln.Planfehler an; die Vorgaben stehen in ihrer Liste.</summary>
	[AvaloniaFact]
	public void Angebotene_Wartungszeiten_gehen_durch()
	{
		using var dienste = Programm.Baue();
		var lage = dienste.GetRequiredService<AdminpanelViewModel>().Betriebslage;
		var jetzt = DateTime.UtcNow;
		Assert.All(lage.Dauern.SelectMany(_ => lage.Warnzeiten, (dauer, warnung) => (Dauer: dauer.Minuten, Warnung: warnung.Minuten)), wahl =>
			Assert.Null(Betriebsregeln.Planfehler(jetzt.AddDays(1), wahl.Dauer, wahl.Warnung, Betriebslage.Vorschlagstext, jetzt)));
		Assert.Equal((true, true), (lage.Dauern.Contains(lage.PlanDauer), lage.Warnzeiten.Contains(lage.PlanVorwarnung)));
	}

	/// <summary>"Umfrage starten" mit Titel und Frage, die Einleitung nie angetippt: die Umfrage läuft und steht in der Auswahl.</summary>
	[AvaloniaFact]
	public async Task Umfrage_startet_ohne_Einleitung()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Umfragen);
		await Programm.WarteAsync(() => Steht(panel, "Neue Umfrage"));
		Knopf(panel, "Neue Umfrage").Command!.Execute(null);
		await Programm.WarteAsync(() => Steht(panel, "Frage dazu"));
		Knopf(panel, "Frage dazu").Command!.Execute(null);
		var titel = "Wie fährt es sich? " + Guid.NewGuid().ToString("N")[..4];
		vm.NeueUmfrageTitel = titel;
		vm.NeueFragen[0].Text = "Wie zufrieden bist du?";
		await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)Knopf(panel, "Umfrage starten").Command!).ExecuteAsync(null);

		Assert.False(vm.ZeigeNeueUmfrage);
		Assert.Equal(titel, vm.GewaehlteUmfrage?.Titel);
		panel.Close();
	}

	/// <summary>Ben liefert 240 km in unter einer Minute ab: der Dienst führt die Fahrt als Fall, die Seite zeigt ihn als Karte, "In Ordnung" nimmt ihn aus den offenen.</summary>
	[AvaloniaFact]
	public async Task Auffaellige_Fahrt_steht_als_Fall()
	{
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		var api = fahrer.GetRequiredService<ApiClient>();
		var fahrt = await api.AuftragStartenAsync(new Auftragsstart("Elektronik", "Berlin", "Hamburg", "Tradeaux", "Posped", 290, 12000, 15000, "Scania", "R", 0, 0));
		await api.AuftragBeendenAsync(fahrt.Id, new Auftragsende(15000, 240, 0, 0, 0, 0, 95, "Scania", "R", "Berlin", "Hamburg", "Tradeaux", "Posped", 12000));

		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Auffaellig);
		Button? InOrdnung() => Programm.Bild(panel).OfType<Button>().FirstOrDefault(b => b.IsEffectivelyVisible
			&& Equals(b.Content, "In Ordnung") && b.DataContext is Auffaelligkarte { Id: var id } && id == fahrt.Id);
		await Programm.WarteAsync(() => InOrdnung() is not null);
		Assert.Contains(Sichtbar(panel), t => t?.StartsWith($"FAHRT {fahrt.Id} ·") == true);
		await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)InOrdnung()!.Command!).ExecuteAsync(InOrdnung()!.CommandParameter);

		Assert.DoesNotContain(vm.Auffaellige.Karten, k => k.Id == fahrt.Id);
		panel.Close();
	}

	/// <summary>"Auswahl aufheben" hebt auch die Kreuze der Karten auf, die der Filter gerade verbirgt: zurück unter "Offen" ist nichts mehr gewählt.</summary>
	[Fact]
	public void Aufgehobene_Auswahl_bleibt_nach_dem_Filterwechsel_leer()
	{
		var brett = new Auffaelligbrett { Ich = 1 };
		brett.Verteile([new Auffaellig { Id = 1, BearbeiterId = 1 }, new Auffaellig { Id = 2 }]);
		brett.WaehleAlleSichtbaren();
		brett.Filter = Auffaelligfilter.Meine;
		brett.LoeseAuswahl();
		brett.Filter = Auffaelligfilter.Offen;
		Assert.Empty(brett.Auswahl);
	}

	/// <summary>Ein Klick auf Ben in der Benutzerliste zeigt seine Akte statt der Liste, mit dem LKW, den der Fuhrpark ihm zugewiesen hat.</summary>
	[AvaloniaFact]
	public async Task Benutzerzeile_zeigt_Akte()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Benutzer);
		await Programm.WarteAsync(() => vm.Benutzerliste.Any(z => z.Name == "Ben Kowalski"));
		await vm.OeffneBenutzerCommand.ExecuteAsync(vm.Benutzerliste.First(z => z.Name == "Ben Kowalski"));
		await Programm.WarteAsync(() => Sichtbar(panel).Contains(vm.Akte?.Kopfzeile));
		Assert.Contains(vm.Akte!.Kopfzeile, Sichtbar(panel));
		Assert.Contains(Sichtbar(panel), t => t?.StartsWith("ETS2 · Scania R (Nordlicht 1) · ") == true);
		panel.Close();
	}

	/// <summary>Bens Akte prüft seinen zuerst ablaufenden Führerschein (ATS), wie er ihn unter Papiere hat, statt "keine Angabe".</summary>
	[AvaloniaFact]
	public async Task Akte_prueft_den_Fuehrerschein()
	{
		using var fahrer = Programm.Baue();
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var schein = Assert.Single((await fahrer.GetRequiredService<ApiClient>().FuehrerscheinAsync()).Scheine, s => s.Ats);
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		await vm.OeffneBenutzerCommand.ExecuteAsync(new Benutzerzeile { Id = fahrer.GetRequiredService<SessionState>().User!.Id });

		Assert.Contains(vm.Akte!.Pruefungen, p => p.Titel.StartsWith("Führerschein") && p.Zeile.EndsWith(schein.GueltigBis.ToLocalTime().ToString("dd.MM.yyyy")));
	}

	/// <summary>
	/// Drei Konten melden dasselbe Gerät: das dritte steht unter Bot-Verdacht (Botregeln.Mehrfachkonten), und seine Akte zeigt die
	/// Bot-Prüfung mit Punkten, Gerät und Konten.
	/// </summary>
	[AvaloniaFact]
	public async Task Akte_zeigt_den_Bot_Verdacht()
	{
		var geraet = Guid.NewGuid().ToString("N");
		var konten = new List<ServiceProvider>();
		foreach (var steamId in new[] { "76561198000000081", "76561198000000082", "76561198000000083" })
		{
			konten.Add(Programm.Baue());
			await Dienststandin.AnmeldenAsync(konten[^1], steamId);
			await konten[^1].GetRequiredService<ApiClient>().GeraetMeldenAsync(geraet);
		}
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		await vm.OeffneBenutzerCommand.ExecuteAsync(new Benutzerzeile { Id = konten[^1].GetRequiredService<SessionState>().User!.Id });
		konten.ForEach(k => k.Dispose());

		Assert.Contains(vm.Akte!.Pruefungen, p => p.Titel == "Bot-Verdacht" && p.Zeile.StartsWith("30 Punkte, ") && p.Zeile.Contains("1 Gerät, 3 Konten"));
	}

	/// <summary>Ein Stufenplan schaltet zu seinem Zeitpunkt von selbst ("Schaltet am … von selbst"): danach liest die App die Funktion auf dem Ziel, ohne Plan.</summary>
	[AvaloniaFact]
	public async Task Geplante_Funktion_schaltet_von_selbst()
	{
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var api = team.GetRequiredService<ApiClient>();
		await api.FunktionPlanenAsync("HalloweenDeko", new Funktionsplanwunsch(Funktionsstufe.Beta, DateTime.UtcNow.AddSeconds(1)));
		await Task.Delay(1500);

		var deko = (await api.FunktionenAsync()).Single(f => f.Schluessel == "HalloweenDeko");
		Assert.Equal((Funktionsstufe.Beta, (Funktionsstufe?)null), (deko.Stufe, deko.PlanZiel));
	}

	/// <summary>Eine geplante Wartung läuft zu ihrem Beginn von selbst an, und der Betrieb sagt, wann sie von selbst endet.</summary>
	[AvaloniaFact]
	public async Task Geplante_Wartung_laeuft_von_selbst()
	{
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Clara);
		var api = team.GetRequiredService<ApiClient>();
		var beginn = DateTime.UtcNow.AddSeconds(1);
		await api.WartungPlanenAsync(new Wartungsplanwunsch(beginn, 15, 0, "Der Server bekommt ein Update."));
		await Task.Delay(1500);
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		vm.Bereich = Adminbereich.Betrieb;
		await Programm.WarteAsync(() => vm.Betriebslage.IstWartung);
		await api.WartungSetzenAsync(new Wartungswunsch(false, "Update fertig"));

		Assert.Equal($"Wartung läuft seit {beginn.ToLocalTime():HH:mm}, endet um {beginn.AddMinutes(15).ToLocalTime():HH:mm} von selbst. Nur das Team kommt rein.",
			vm.Betriebslage.Standtext);
	}

	/// <summary>
	/// Die Stufenleiter der Funktionen zählt Fahrer, alle und die auf der Open Beta, wie die Empfänger einer Ankündigung, nicht
	/// Funktionen: ein neuer Nutzer zählt einen mehr.
	/// </summary>
	[AvaloniaFact]
	public async Task Funktionsleiter_zaehlt_Fahrer()
	{
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		vm.Bereich = Adminbereich.Funktionen;
		await Programm.WarteAsync(() => vm.Funktionsakte.Karten.Count > 0);
		var vorher = vm.Funktionsakte.Lage.Alle;
		using var neu = Programm.Baue();
		await Dienststandin.AnmeldenAsync(neu, "76561198000000079");
		await vm.LadeFunktionenCommand.ExecuteAsync(null);
		var empfaenger = await team.GetRequiredService<ApiClient>().AnkuendigungsempfaengerAsync();

		Assert.Equal(vorher + 1, vm.Funktionsakte.Lage.Alle);
		Assert.Equal((empfaenger.Alle, empfaenger.OpenBeta), (vm.Funktionsakte.Lage.Alle, vm.Funktionsakte.Lage.Beta));
	}

	/// <summary>"Logs öffnen" in Bens Akte wechselt in den Bereich Fehler.</summary>
	[AvaloniaFact]
	public async Task Logs_oeffnen_wechselt_zu_Fehler()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Benutzer);
		await Programm.WarteAsync(() => vm.Benutzerliste.Any(z => z.Name == "Ben Kowalski"));
		await vm.OeffneBenutzerCommand.ExecuteAsync(vm.Benutzerliste.First(z => z.Name == "Ben Kowalski"));
		Button? Logs() => Programm.Bild(panel).OfType<Button>()
			.FirstOrDefault(b => b.IsEffectivelyVisible && b.DataContext is Benutzereingriffknopf { Eingriff: Benutzereingriff.LogsOeffnen });
		await Programm.WarteAsync(() => Logs() is not null);
		Logs()!.Command!.Execute(Logs()!.CommandParameter);
		await Programm.WarteAsync(() => vm.Bereich == Adminbereich.Fehler);
		Assert.Equal(Adminbereich.Fehler, vm.Bereich);
		panel.Close();
	}

	/// <summary>Die Speditionen stehen als Karten unter den Filtern.</summary>
	[AvaloniaFact]
	public async Task Speditionen_stehen_als_Karten()
	{
		var (panel, _) = await OeffnePanelAsync(Adminbereich.Speditionen);
		await Programm.WarteAsync(() => Sichtbar(panel).Contains("Südwind Spedition"));
		Assert.Contains("Nordlicht Logistik", Sichtbar(panel));
		Assert.Contains("Südwind Spedition", Sichtbar(panel));
		panel.Close();
	}

	/// <summary>Ein Klick auf eine Speditionskarte zeigt die Firmenseite (Kopf, Niederlassungen, Mitglieder) statt der Karten.</summary>
	[AvaloniaFact]
	public async Task Speditionskarte_zeigt_Firmenseite()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Speditionen);
		await Programm.WarteAsync(() => vm.Speditionskarten.Any(k => k.Name == "Nordlicht Logistik"));
		await vm.OeffneSpeditionskarteCommand.ExecuteAsync(vm.Speditionskarten.First(k => k.Name == "Nordlicht Logistik"));
		await Programm.WarteAsync(() => Sichtbar(panel).Contains(vm.FirmaUnterzeile));
		Assert.Contains(vm.Firmenniederlassungen[0].Stadt, Sichtbar(panel));
		Assert.Contains("Ben Kowalski", Sichtbar(panel));
		Assert.DoesNotContain("Südwind Spedition", Sichtbar(panel));
		// Die Auswahl "Darlehen beim Austritt" nennt die Arten der Regel, deren Stelle sie speichert.
		vm.WaehleFirmenreiterCommand.Execute(Firmenreiter.Einstellungen);
		await Programm.WarteAsync(() => Sichtbar(panel).Contains(Darlehensregeln.Arten[vm.RegelAustritt].Name));
		Assert.Contains(Darlehensregeln.Arten[vm.RegelAustritt].Name, Sichtbar(panel));
		panel.Close();
	}

	/// <summary>Ein neuer Lohntag in den Regeln der Firmenseite geht, wie auf der Finanzseite, als Nachricht an ihre Mitglieder.</summary>
	[AvaloniaFact]
	public async Task Lohntag_der_Firmenseite_geht_an_die_Mitglieder()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Speditionen);
		await Programm.WarteAsync(() => vm.Speditionskarten.Any(k => k.Name == "Nordlicht Logistik"));
		await vm.OeffneSpeditionskarteCommand.ExecuteAsync(vm.Speditionskarten.First(k => k.Name == "Nordlicht Logistik"));
		vm.RegelLohntag = vm.RegelLohntag == 28 ? 27 : 28;
		await vm.RegelnSpeichernCommand.ExecuteAsync(null);
		Assert.Equal("", vm.Fehler);

		using var ben = Programm.Baue();
		await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
		var post = await ben.GetRequiredService<ApiClient>().PostfachAsync();
		Assert.Contains(post, p => p.Text == Kilometergeldregeln.Lohntagtext("Nordlicht Logistik", vm.RegelLohntag));
		panel.Close();
	}

	/// <summary>
	/// Auf der Firmenseite sperrt "Sperren" über den Firmendialog mit Grund: der Sperrsatz mit dem Grund und "Entsperren"
	/// stehen; "Entsperren" hebt die Sperre wieder auf.
	/// </summary>
	[AvaloniaFact]
	public async Task Spedition_wird_gesperrt_und_entsperrt()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Speditionen);
		await Programm.WarteAsync(() => vm.Speditionskarten.Any(k => k.Name == "Südwind Spedition"));
		await vm.OeffneSpeditionskarteCommand.ExecuteAsync(vm.Speditionskarten.First(k => k.Name == "Südwind Spedition"));
		await Programm.WarteAsync(() => Sichtbar(panel).Contains("Südwind Spedition"));

		Knopf(panel, "Sperren").Command!.Execute(null);
		await Programm.WarteAsync(() => Feld(panel, "Grund") is not null);
		Feld(panel, "Grund")!.Text = "Verdacht auf Betrug";
		var bestaetigen = Programm.Bild(panel).OfType<Button>().Last(b => b.IsEffectivelyVisible && Equals(b.Content, "Sperren"));
		await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)bestaetigen.Command!).ExecuteAsync(null);
		await Programm.WarteAsync(() => Sichtbar(panel).Any(t => t?.Contains("Verdacht auf Betrug") == true));
		Assert.True(vm.FirmaGesperrt);

		await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)Knopf(panel, "Entsperren").Command!).ExecuteAsync(null);
		Assert.False(vm.FirmaGesperrt);
		Assert.True(Knopf(panel, "Sperren").IsEffectivelyVisible);
		panel.Close();
	}

	/// <summary>Claras Sperre einer Spedition steht in ihrem Protokoll unter "Speditionen", mit "Spedition öffnen" (Protokollregeln).</summary>
	[AvaloniaFact]
	public async Task Protokoll_nennt_Bereich_und_Ziel()
	{
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Clara);
		await team.GetRequiredService<ApiClient>().SpeditionSperrenAsync(3, "Protokollprobe");
		await team.GetRequiredService<ApiClient>().SpeditionEntsperrenAsync(3);
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		vm.Bereich = Adminbereich.Protokoll;
		await Programm.WarteAsync(() => vm.Protokolleintraege.Any(e => e.Nachher == "Protokollprobe"));
		var eintrag = Assert.Single(vm.Protokolleintraege, e => e.Nachher == "Protokollprobe");
		Assert.Equal("Speditionen", eintrag.Bereichname);
		Assert.Equal("Spedition öffnen", eintrag.Zielknopf);
	}

	/// <summary>Ein neues Ticket von Ben steht ohne Seitenwechsel in Annas Ticketliste (der Hub meldet TicketGeaendert); ein alt gelöstes nicht mehr.</summary>
	[AvaloniaFact]
	public async Task Neues_Ticket_steht_ohne_Seitenwechsel()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Tickets);
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		await Programm.WarteAsync(() => vm.Ticketspalten.Count > 0);
		var betreff = "Bremse " + Guid.NewGuid().ToString("N")[..6];
		await fahrer.GetRequiredService<ApiClient>().TicketAnlegenAsync(new Ticketwunsch(betreff, "Die Bremse quietscht."));
		await Programm.WarteAsync(() => Sichtbar(panel).Any(t => t?.Contains(betreff) == true));
		Assert.Contains(Sichtbar(panel), t => t?.Contains(betreff) == true);
		// Claras im März gelöstes Ticket (Saat) ist nach Ticketregeln.GeloestSichtbar nicht mehr auf der Tafel.
		Assert.DoesNotContain(Sichtbar(panel), t => t?.Contains("Tacho zeigt falsch") == true);
		panel.Close();
		await Dienststandin.SchliesseAsync(fahrer, betreff);
	}

	/// <summary>Ein Klick auf Bens Betatesterkarte öffnet die Schublade mit seinem Namen und dem Notizfeld, nicht nur den Schleier.</summary>
	[AvaloniaFact]
	public async Task Betatesterkarte_oeffnet_Schublade()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Betatester);
		await Programm.WarteAsync(() => vm.Betaweg.Alle.Any());
		await vm.OeffneBetatesterCommand.ExecuteAsync(vm.Betaweg.Alle.First());
		await Programm.WarteAsync(() => Programm.Bild(panel).OfType<TextBox>().Any(t => t.IsEffectivelyVisible && t.PlaceholderText == "Notiz"));
		Assert.Equal(2, Sichtbar(panel).Count(t => t == "Ben Kowalski"));
		panel.Close();
	}

	/// <summary>
	/// Der Fahrtenbereich zeigt beim Öffnen die Fahrten und die gewählte als Akte; "Richtigstellen" klappt das Formular
	/// mit ihren Werten auf, Speichern ändert die Fracht der Fahrt.
	/// </summary>
	[AvaloniaFact]
	public async Task Fahrt_wird_richtiggestellt()
	{
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Fahrten);
		await Programm.WarteAsync(() => vm.GewaehlteFahrt is { } f && Sichtbar(panel).Contains(f.Aktenetikett));
		var fahrt = vm.GewaehlteFahrt!;
		Assert.Contains(fahrt.Listentitel, Sichtbar(panel));

		Knopf(panel, "Richtigstellen").Command!.Execute(null);
		await Programm.WarteAsync(() => Feld(panel, "Fracht") is not null);
		Assert.Equal(fahrt.Fracht, Feld(panel, "Fracht")!.Text);
		var neu = "Stahlträger " + Guid.NewGuid().ToString("N")[..4];
		Feld(panel, "Fracht")!.Text = neu;
		Feld(panel, "Begründung")!.Text = "Fracht falsch abgelesen";
		await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)Knopf(panel, "Speichern").Command!).ExecuteAsync(null);

		Assert.False(vm.ZeigeFahrtdialog);
		Assert.Equal(neu, vm.FahrtenListe.Single(f => f.Id == fahrt.Id).Fracht);
		panel.Close();
	}

	/// <summary>Speichern ohne etwas anders zu stellen: die Seite sagt, dass nichts geändert wurde, statt es als Änderung zu vermerken.</summary>
	[AvaloniaFact]
	public async Task Unveraenderte_Fahrt_wird_nicht_vermerkt()
	{
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var vm = team.GetRequiredService<AdminpanelViewModel>();
		vm.Bereich = Adminbereich.Fahrten;
		await Programm.WarteAsync(() => vm.FahrtenListe.Any(f => f.Id == 102));
		vm.OeffneFahrtCommand.Execute(vm.FahrtenListe.Single(f => f.Id == 102));
		vm.FrageFahrtRichtigstellenCommand.Execute(null);
		vm.FahrtFormGrund = "Nur nachgesehen";
		await vm.FahrtSpeichernCommand.ExecuteAsync(null);

		Assert.StartsWith("Es wurde nichts geändert.", vm.Fehler);
	}

	/// <summary>Bens Namensantrag steht im Eingang der Übersicht und zeigt in den Anträgen seine Spedition; unter den früheren Änderungen steht er nicht selbst.</summary>
	[AvaloniaFact]
	public async Task Namensantrag_steht_im_Eingang_und_zeigt_Spedition_und_fruehere_Aenderungen()
	{
		using var ben = Programm.Baue();
		await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
		var name = "Ben " + Guid.NewGuid().ToString("N")[..6];
		await ben.GetRequiredService<ApiClient>().BeantrageBenutzernameAsync(new Antragswunsch(name));
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Antraege);
		await Programm.WarteAsync(() => vm.Antraegeliste.Any(a => a.NeuerName == name));
		vm.GewaehlterAntrag = vm.Antraegeliste.Single(a => a.NeuerName == name);
		await Programm.WarteAsync(() => Sichtbar(panel).Contains(vm.GewaehlterAntrag.Detailzeile) && (vm.AntragsverlaufLeer || vm.Antragsverlauf.Count > 0));
		Assert.Contains(vm.GewaehlterAntrag.Detailzeile, Sichtbar(panel));
		Assert.StartsWith("Ben Kowalski · Nordlicht Logistik · ", vm.GewaehlterAntrag.Detailzeile);
		Assert.DoesNotContain(vm.Antragsverlauf, a => a.Id == vm.GewaehlterAntrag.Id);
		await Programm.WarteAsync(() => vm.Eingangskarten.Any(k => k.Bereich == Adminbereich.Antraege && k.Titel.EndsWith(name)));
		Assert.Contains(vm.Eingangskarten, k => k.Bereich == Adminbereich.Antraege && k.Titel.EndsWith(name));
		await Programm.Dienste.GetRequiredService<ApiClient>().AdminAntragEntscheidenAsync(vm.GewaehlterAntrag.Id, new Antragsentscheidung(false, "Test"));
		panel.Close();
	}

	/// <summary>Nach einer angenommenen Namensänderung prüft die Karte von Bens nächstem Antrag: einmal in den letzten 30 Tagen geändert.</summary>
	[AvaloniaFact]
	public async Task Namensantrag_nach_angenommener_Aenderung_ist_schon_geaendert()
	{
		using var ben = Programm.Baue();
		await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
		var (erster, zweiter) = ("Ben " + Guid.NewGuid().ToString("N")[..6], "Benno " + Guid.NewGuid().ToString("N")[..6]);
		await ben.GetRequiredService<ApiClient>().BeantrageBenutzernameAsync(new Antragswunsch(erster));
		var (panel, vm) = await OeffnePanelAsync(Adminbereich.Antraege);
		var team = Programm.Dienste.GetRequiredService<ApiClient>();
		await Programm.WarteAsync(() => vm.Antraegeliste.Any(a => a.NeuerName == erster));
		var angenommen = vm.Antraegeliste.Single(a => a.NeuerName == erster).Id;
		await team.AdminAntragEntscheidenAsync(angenommen, new Antragsentscheidung(true, ""));
		await ben.GetRequiredService<ApiClient>().BeantrageBenutzernameAsync(new Antragswunsch(zweiter));
		await Programm.WarteAsync(() => vm.Antraegeliste.Any(a => a.NeuerName == zweiter));
		var antrag = vm.Antraegeliste.Single(a => a.NeuerName == zweiter);
		// Ben heißt danach wieder wie vorher.
		await team.AdminAntragEntscheidenAsync(antrag.Id, new Antragsentscheidung(false, "Test"));
		await team.AdminAntragRueckgaengigAsync(angenommen);
		await team.AdminAntragEntscheidenAsync(angenommen, new Antragsentscheidung(false, "Test"));
		panel.Close();
		Assert.Contains(antrag.Pruefpunkte, p => p.Titel == "Schon geändert" && p.Text == "einmal in den letzten 30 Tagen");
	}

	static IEnumerable<string?> Sichtbar(Visual wurzel) =>
		Programm.Bild(wurzel).OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text);

	static Button Knopf(Visual wurzel, string text) =>
		Programm.Bild(wurzel).OfType<Button>().First(b => b.IsEffectivelyVisible && Equals(b.Content, text));

	static bool Steht(Visual wurzel, string knopf) =>
		Programm.Bild(wurzel).OfType<Button>().Any(b => b.IsEffectivelyVisible && Equals(b.Content, knopf));

	static TextBox? Feld(Visual wurzel, string platzhalter) =>
		Programm.Bild(wurzel).OfType<TextBox>().FirstOrDefault(t => t.IsEffectivelyVisible && t.PlaceholderText == platzhalter);

	static async Task<(AdminpanelFenster, AdminpanelViewModel)> OeffnePanelAsync(Adminbereich bereich)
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
