using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;
using MibeNix.Niederlassungen;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Profil;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class SpeditionSeiteTests
{
	/// <summary>Öffnet die Spedition als Anna auf dem gewünschten Bereich.</summary>
	private static async Task<(Window Fenster, SpeditionViewModel Seite)> OeffneAsync(Speditionsbereich bereich)
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Spedition;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		var seite = (SpeditionViewModel)shell.CurrentPage!;
		seite.Bereich = bereich;
		return (fenster, seite);
	}

	/// <summary>Eigene Dienste eines neuen Nutzers, der am Tor eine Spedition gegründet hat.</summary>
	internal static async Task<ServiceProvider> GruendeAsync(string steamId, string name, string tag)
	{
		var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, steamId);
		var tor = dienste.GetRequiredService<MibeNix.Anmeldung.CompanyGateViewModel>();
		(tor.Name, tor.Tag) = (name, tag);
		await tor.FoundCommand.ExecuteAsync(null);
		return dienste;
	}

	/// <summary>Eigene Dienste eines neuen Nutzers, der sich bei der Spedition der Dienste bewirbt, angenommen wird und eintritt.</summary>
	private static async Task<ServiceProvider> TrittBeiAsync(ServiceProvider chef, string steamId)
	{
		var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, steamId);
		var api = dienste.GetRequiredService<ApiClient>();
		var bewerbung = Assert.Single(await api.ApplyAsync(new ApplyRequest(chef.GetRequiredService<SessionState>().User!.CompanyId!.Value, "Ich fahre gern für euch.")));
		await chef.GetRequiredService<ApiClient>().BewerbungAnnehmenAsync(bewerbung.Id);
		await api.ConfirmJoinAsync(bewerbung.Id);
		return dienste;
	}

	/// <summary>Die Spedition des ApiClients fragt die der Dienste an, die nimmt an; gibt die Partnerschaft.</summary>
	private static async Task<int> PartnerAsync(ApiClient von, ServiceProvider an)
	{
		var api = an.GetRequiredService<ApiClient>();
		await von.PartnerAnfragenAsync(new Partnerwunsch(an.GetRequiredService<SessionState>().User!.CompanyId!.Value, ""));
		await api.PartnerAnnehmenAsync((await api.PartnerlageAsync()).Eingehend.Single().Id);
		return (await von.PartnerlageAsync()).Partner.Single().Id;
	}

	/// <summary>Öffnet die Niederlassungen als Anna und wählt die der Stadt.</summary>
	private static async Task<(NiederlassungenAnsicht Ansicht, NiederlassungenViewModel Modell)> OeffneNiederlassungAsync(string stadt)
	{
		var (fenster, _) = await OeffneAsync(Speditionsbereich.Niederlassungen);
		NiederlassungenAnsicht? Ansicht() => Programm.Bild(fenster).OfType<NiederlassungenAnsicht>().FirstOrDefault();
		await Programm.WarteAsync(() => Ansicht()?.DataContext is NiederlassungenViewModel vm && vm.Meine.Any(k => k.Stadt == stadt));
		var modell = (NiederlassungenViewModel)Ansicht()!.DataContext!;
		modell.Gewaehlte = modell.Meine.First(k => k.Stadt == stadt);
		return (Ansicht()!, modell);
	}

	private static void Klicke(Button knopf)
	{
		Assert.True(knopf.IsEffectivelyVisible && knopf.IsEffectivelyEnabled, knopf.Content?.ToString());
		knopf.Command!.Execute(knopf.CommandParameter);
	}

	private static Button Knopf(Visual wurzel, Func<string, bool> text) =>
		Programm.Bild(wurzel).OfType<Button>().First(b => b.IsEffectivelyVisible && b.Content is string s && text(s));

	/// <summary>Die verlassene Firmenseite hört die Sitzung nicht mehr mit; sonst hielte die Sitzung jede alte Seite am Leben.</summary>
	[AvaloniaFact]
	public async Task Verlassene_Firmenseite_hoert_die_Sitzung_nicht_mehr()
	{
		var (fenster, seite) = await OeffneAsync(Speditionsbereich.Allgemein);
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Profil;
		await Programm.WarteAsync(() => shell.CurrentPage is not SpeditionViewModel);
		var gemeldet = new List<string?>();
		seite.PropertyChanged += (_, e) => gemeldet.Add(e.PropertyName);
		var sitzung = Programm.Dienste.GetRequiredService<SessionState>();
		sitzung.Set(sitzung.User!);
		Assert.Empty(gemeldet);
	}

	/// <summary>Wer Spedition und Busunternehmen hat, sieht im Profil unter Konto den Reiter der Firma gewählt, in der er gerade ist.</summary>
	[AvaloniaFact]
	public async Task Profil_waehlt_den_Reiter_der_aktiven_Firma()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.GruendeAsync("76561198000000232", "Zwei Firmen", new("Probe Logistik", "PRL", "", Firmenart.Spedition),
			new("Probe Linien", "PRB", "", Firmenart.Busunternehmen));
		shell.Bereich = Bereich.Profil;
		await Programm.WarteAsync(() => shell.CurrentPage is ProfilViewModel);
		var profil = (ProfilViewModel)shell.CurrentPage!;
		profil.IstKonto = true;
		RadioButton? Bus() => Programm.Bild(fenster).OfType<RadioButton>().FirstOrDefault(r => r.IsEffectivelyVisible && Equals(r.Content, "Busunternehmen"));
		await Programm.WarteAsync(() => Bus() is { IsChecked: true });
		Assert.True(Bus()?.IsChecked);
		Assert.Equal("Probe Linien", profil.Firmenname);
	}

	/// <summary>Wer Spedition und Busunternehmen hat, wählt im Kaufzauber, für welche Firma er kauft; der Zauber rechnet dann mit deren Konto.</summary>
	[AvaloniaFact]
	public async Task Kaufzauber_waehlt_zwischen_Spedition_und_Busunternehmen()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.GruendeAsync("76561198000000234", "Zwei Kassen", new("Kauf Logistik", "KFL", "", Firmenart.Spedition),
			new("Kauf Linien", "KFB", "", Firmenart.Busunternehmen));
		shell.Bereich = Bereich.Spedition;
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		((SpeditionViewModel)shell.CurrentPage!).Bereich = Speditionsbereich.Niederlassungen;
		NiederlassungenViewModel? Modell() => Programm.Bild(fenster).OfType<NiederlassungenAnsicht>().FirstOrDefault()?.DataContext as NiederlassungenViewModel;
		await Programm.WarteAsync(() => Modell() is { Gemischt: true, Laedt: false, DarfAnlegen: true });
		var modell = Modell()!;
		modell.OeffneKaufCommand.Execute(null);
		RadioButton? Bus() => Programm.Bild(fenster).OfType<RadioButton>()
			.FirstOrDefault(r => r.DataContext == modell && r.IsEffectivelyVisible && Equals(r.Content, "Busunternehmen"));
		await Programm.WarteAsync(() => Bus() is not null);
		Assert.EndsWith("Speditionskonto", modell.Guthabentext);
		Bus()!.IsChecked = true;
		Assert.EndsWith("Buskonto", modell.Guthabentext);

		// Die erste Niederlassung des Busunternehmens ist geschenkt: sie geht auch mit leerer Kasse.
		await Programm.WarteAsync(() => modell.Staedte.Count > 0);
		modell.GewaehlteStadt = modell.Staedte[0];
		await Programm.WarteAsync(() => modell.KannKaufen);
		await modell.KaufeCommand.ExecuteAsync(null);
		Assert.Equal("", modell.Fehler);
		// Sie kommt mit den LKW- und Anhängerplätzen, die eine Niederlassung ohne Ausbau hat (Ausbauregeln.Grundplaetze).
		Assert.Equal((Ausbauregeln.Grundplaetze, Ausbauregeln.Grundplaetze), (modell.Gewaehlte!.Zeile.Lkwplaetze, modell.Gewaehlte.Zeile.Anhaengerplaetze));
	}

	/// <summary>
	/// Im Lager wird ein Teil gewählt, gezählt und geliefert bestellt; die Bestellung steht danach unter Bestellungen,
	/// und die Kasse trägt ihren Preis auch, wenn die Seite wieder geöffnet wird.
	/// </summary>
	[AvaloniaFact]
	public async Task Teilebestellung_geht_ueber_das_Lager_an_den_Dienst()
	{
		var (fenster, seite) = await OeffneAsync(Speditionsbereich.Wartung);
		seite.Wartung.IstLager = true;
		ListBox? Teile() => Programm.Bild(fenster).OfType<WartungAnsicht>().FirstOrDefault() is { } ansicht
			? Programm.Bild(ansicht).OfType<ListBox>().FirstOrDefault(l => l.Items.OfType<Teilewahl>().Any()) : null;
		await Programm.WarteAsync(() => Teile() is { IsEffectivelyVisible: true });
		var teile = Teile()!;
		teile.SelectedItem = teile.Items.OfType<Teilewahl>().First(t => t.Name == "Bremsbelag");
		var ansicht = Programm.Bild(fenster).OfType<WartungAnsicht>().First();
		Programm.Bild(ansicht).OfType<NumericUpDown>().Single().Value = 3;
		// Das Guthaben der Firma kommt mit den Konten nach; erst dann gibt der Knopf die Lieferung frei.
		await Programm.WarteAsync(() => Knopf(ansicht, t => t.StartsWith("Liefern lassen")).IsEffectivelyEnabled);
		var lager = seite.Wartung.Lager;
		var danach = lager.Guthaben - Lagerregeln.Kosten(Ersatzteil.Bremsbelag, 3, Bestellweg.Liefern);
		Klicke(Knopf(ansicht, t => t.StartsWith("Liefern lassen")));

		await Programm.WarteAsync(() => Programm.Texte(ansicht).Contains("3 × Bremsbelag"));
		var bestellt = await Programm.Dienste.GetRequiredService<ApiClient>().TeilebestellungenAsync();
		Assert.Contains(bestellt, b => b.Mengentext == "3 × Bremsbelag");

		// Wieder geöffnet lädt das Lager die Kasse neu vom Dienst.
		var neuGeladen = false;
		lager.PropertyChanged += (_, e) => neuGeladen |= e.PropertyName == nameof(LagerViewModel.Laedt) && lager.Laedt;
		seite.Bereich = Speditionsbereich.Personal;
		seite.Bereich = Speditionsbereich.Wartung;
		await Programm.WarteAsync(() => neuGeladen && !lager.Laedt);
		Assert.Equal(danach, lager.Guthaben);
	}

	/// <summary>Eine neue Rolle bekommt auf ihrer Karte ein Recht angehakt; Speichern schickt es an den Dienst.</summary>
	[AvaloniaFact]
	public async Task Recht_einer_Rolle_wird_auf_der_Karte_gesetzt_und_gespeichert()
	{
		var (fenster, seite) = await OeffneAsync(Speditionsbereich.Personal);
		await Programm.WarteAsync(() => seite.Personal.Karten.Count > 0);
		seite.Personal.IstRollen = true;
		await Programm.WarteAsync(() => Programm.Bild(fenster).OfType<PersonalAnsicht>().Any());
		var personal = Programm.Bild(fenster).OfType<PersonalAnsicht>().First();
		await Programm.WarteAsync(() => Programm.Bild(personal).OfType<Button>().Any(b => Equals(b.Content, "Neue Rolle anlegen") && b.IsEffectivelyVisible));
		Klicke(Knopf(personal, t => t == "Neue Rolle anlegen"));
		await Programm.WarteAsync(() => seite.Personal.Karten.Any(k => k.Offen));
		var rolle = seite.Personal.Karten.Single(k => k.Offen);

		Visual Karte() => Programm.Bild(personal).OfType<Border>().FirstOrDefault(b => b.DataContext == rolle && b.Child is StackPanel) ?? (Visual)personal;
		await Programm.WarteAsync(() => Karte() != personal && Programm.Bild(Karte()).OfType<Button>().Any(b => Equals(b.Content, "Aufträge") && b.IsEffectivelyVisible));
		Klicke(Knopf(Karte(), t => t == "Aufträge"));
		await Programm.WarteAsync(() => Programm.Bild(Karte()).OfType<CheckBox>().Any(c => c.IsEffectivelyVisible));
		var haken = Programm.Bild(Karte()).OfType<CheckBox>().Single(c => c.DataContext is RechtHaken { Name: "Aufträge abrechnen" });
		Assert.False(haken.IsChecked);
		haken.IsChecked = true;
		Klicke(Knopf(Karte(), t => t == "Speichern"));

		var recht = (long)Rechtekatalog.AlleEintraege.Single(e => e.Name == "Aufträge abrechnen").Wert;
		// Nach dem Speichern baut die Seite ihre Karten aus der Antwort des Dienstes neu.
		await Programm.WarteAsync(() => seite.Personal.Karten.Any(k => k.Id == rolle.Id && k != rolle));
		var rollen = await Programm.Dienste.GetRequiredService<ApiClient>().RollenAsync();
		Assert.Contains(rollen, r => r.Id == rolle.Id && (r.Rechte & recht) != 0);
	}

	/// <summary>Ändert Anna unter Einstellungen nur die Beschreibung, erscheint „Verwerfen“ der Speicherleiste.</summary>
	[AvaloniaFact]
	public async Task Geaenderte_Beschreibung_zeigt_die_Speicherleiste()
	{
		var (fenster, seite) = await OeffneAsync(Speditionsbereich.Allgemein);
		Button? Verwerfen() => Programm.Bild(fenster).OfType<Button>().FirstOrDefault(b => b.Command == seite.VerwerfeCommand);
		await Programm.WarteAsync(() => Verwerfen() is not null && seite.Mitgliederzahl > 0 && !seite.Laedt);
		Assert.False(Verwerfen()!.IsEffectivelyVisible);
		try
		{
			seite.Beschreibung += " Neu im Norden.";
			await Programm.WarteAsync(() => Verwerfen()!.IsEffectivelyVisible);
			Assert.True(Verwerfen()!.IsEffectivelyVisible);
		}
		finally { seite.VerwerfeCommand.Execute(null); }
	}

	/// <summary>Die Inhaberin bietet die Firma auf der Seite Ben an: der Dienst führt das Angebot an ihn; zurückgezogen ist es wieder weg.</summary>
	[AvaloniaFact]
	public async Task Inhaberin_bietet_die_Firma_auf_der_Seite_an_und_zieht_zurueck()
	{
		var (fenster, seite) = await OeffneAsync(Speditionsbereich.Allgemein);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		ComboBox? Wahl() => Programm.Bild(fenster).OfType<ComboBox>().FirstOrDefault(c => c.ItemsSource == seite.Nachfolger);
		await Programm.WarteAsync(() => Wahl() is not null && seite.Nachfolger.Any(m => m.Name == "Ben Kowalski"));
		Wahl()!.SelectedItem = seite.Nachfolger.Single(m => m.Name == "Ben Kowalski");
		await Programm.WarteAsync(() => Knopf(fenster, t => t == "Übergeben").IsEffectivelyEnabled);
		Klicke(Knopf(fenster, t => t == "Übergeben"));
		await Programm.WarteAsync(() => seite.ZeigeUebergabeWarten);
		Assert.Equal(2, (await api.InhaberwechselAsync())?.AnUserId);

		Klicke(Programm.Bild(fenster).OfType<Button>().Single(b => b.Command == seite.SageUebergabeAbCommand && b.IsEffectivelyVisible));
		await Programm.WarteAsync(() => seite.ZeigeUebergabeWahl);
		Assert.Null(await api.InhaberwechselAsync());
	}

	/// <summary>Für die Berliner Niederlassung (Saat: Tankstelle, 6.000 l) bestellt ihr Knopf Diesel: der Tank füllt sich beim Dienst, die Kasse zahlt den Tagespreis.</summary>
	[AvaloniaFact]
	public async Task Diesel_wird_fuer_die_gewaehlte_Niederlassung_bestellt_und_bezahlt()
	{
		var (ansicht, modell) = await OeffneNiederlassungAsync("Berlin");
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var vorher = await api.NiederlassungenAsync(0);
		var zweig = vorher.Meine.Single(n => n.Stadt == "Berlin");
		Button? Bestellen() => Programm.Bild(ansicht).OfType<Button>().FirstOrDefault(b => b.Command == modell.BestelleDieselCommand && b.IsEffectivelyVisible);
		// Bestellt wird erst, wenn die Seite geladen und das Guthaben der Kasse da ist.
		await Programm.WarteAsync(() => Bestellen() is not null && !modell.Laedt && modell.Guthaben > 0);
		Klicke(Bestellen()!);

		await Programm.WarteAsync(() => modell.Meine.Any(k => k.Stadt == "Berlin" && k.Zeile.TankLiter > zweig.TankLiter));
		var nachher = await api.NiederlassungenAsync(0);
		Assert.Equal(zweig.TankLiter + zweig.BestellbareLiter, nachher.Meine.Single(n => n.Stadt == "Berlin").TankLiter);
		Assert.Equal(vorher.Guthaben - Tankstellenregeln.Bestellpreis(zweig.BestellbareLiter, false, DateOnly.FromDateTime(DateTime.UtcNow)), nachher.Guthaben);
	}

	/// <summary>Für Hamburg (Saat: ein Regal) baut der Knopf der Niederlassung ein Regal aus: der Dienst zählt eines mehr, die Kasse zahlt den Preis der Stufe.</summary>
	[AvaloniaFact]
	public async Task Regal_wird_fuer_die_gewaehlte_Niederlassung_ausgebaut_und_bezahlt()
	{
		var (ansicht, modell) = await OeffneNiederlassungAsync("Hamburg");
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var vorher = await api.NiederlassungenAsync(0);
		var zweig = vorher.Meine.Single(n => n.Stadt == "Hamburg");
		Button? Bauen() => Programm.Bild(ansicht).OfType<Button>().FirstOrDefault(b => b.CommandParameter is Ausbauwunsch { Art: Ausbauart.Lager } && b.IsEffectivelyVisible);
		await Programm.WarteAsync(() => Bauen() is not null && !modell.Laedt && modell.Guthaben > 0);
		Klicke(Bauen()!);

		await Programm.WarteAsync(() => modell.Meine.Any(k => k.Stadt == "Hamburg" && k.Zeile.Lagerstufen > zweig.Lagerstufen));
		var nachher = await api.NiederlassungenAsync(0);
		Assert.Equal(zweig.Lagerstufen + 1, nachher.Meine.Single(n => n.Stadt == "Hamburg").Lagerstufen);
		Assert.Equal(vorher.Guthaben - Ausbauregeln.Preis(Ausbauart.Lager, zweig.Lagerstufen), nachher.Guthaben);
	}

	/// <summary>Eine aufgelöste Niederlassung (Dresden, eben gekauft) bringt 60 % ihres Kaufpreises zurück: die Seite zeigt die Kasse, die der Dienst führt.</summary>
	[AvaloniaFact]
	public async Task Aufgeloeste_Niederlassung_zeigt_die_Rueckgabe_in_der_Kasse()
	{
		var (_, modell) = await OeffneNiederlassungAsync("Berlin");
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		await api.NiederlassungKaufenAsync(402, "sellplan");
		await Programm.WarteAsync(() => !modell.Laedt);
		await modell.LadeCommand.ExecuteAsync(null);
		await modell.LoeseAufCommand.ExecuteAsync(modell.Meine.Single(k => k.Stadt == "Dresden"));
		Assert.Equal((await api.NiederlassungenAsync(0)).Guthaben, modell.Guthaben);
	}

	/// <summary>Ein wartender Werkstattauftrag, in der Wartung abgebrochen: sein Preis kommt zurück in die Kasse, wie die Meldung sagt.</summary>
	[AvaloniaFact]
	public async Task Abgebrochener_Werkstattauftrag_bringt_seinen_Preis_zurueck()
	{
		var (_, seite) = await OeffneAsync(Speditionsbereich.Wartung);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var anhaenger = (await api.NiederlassungenAsync(0)).Meine.SelectMany(n => n.AlleFahrzeuge).First(f => f.IstAnhaenger);
		var vorher = (await api.NiederlassungenAsync(0)).Guthaben;
		await api.WerkstattauftragErteilenAsync(new Werkstattauftragswunsch(anhaenger.Id, true, false, [new(Werkstattpostenart.Sicherheitspruefung)]));
		await seite.Wartung.InitializeAsync();
		seite.Wartung.Gewaehlt = seite.Wartung.Auftraege.Where(a => a.Offen).MaxBy(a => a.Id);
		Assert.True(seite.Wartung.Gewaehlt!.Auftrag.Kosten > 0);
		await seite.Wartung.BrichAbCommand.ExecuteAsync(null);
		Assert.Equal(vorher, (await api.NiederlassungenAsync(0)).Guthaben);
	}

	/// <summary>Nach dem Abbruch zeigt die Wartung das Guthaben mit dem zurückgebuchten Preis, nicht das von vor dem Abbruch.</summary>
	[AvaloniaFact]
	public async Task Abgebrochener_Werkstattauftrag_zeigt_das_neue_Guthaben()
	{
		var (_, seite) = await OeffneAsync(Speditionsbereich.Wartung);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var anhaenger = (await api.NiederlassungenAsync(0)).Meine.SelectMany(n => n.AlleFahrzeuge).First(f => f.IstAnhaenger);
		await api.WerkstattauftragErteilenAsync(new Werkstattauftragswunsch(anhaenger.Id, true, false, [new(Werkstattpostenart.Sicherheitspruefung)]));
		await seite.Wartung.InitializeAsync();
		seite.Wartung.Gewaehlt = seite.Wartung.Auftraege.Where(a => a.Offen).MaxBy(a => a.Id);
		await seite.Wartung.BrichAbCommand.ExecuteAsync(null);
		Assert.Equal((await api.NiederlassungenAsync(0)).Guthaben, seite.Wartung.Guthaben);
	}

	/// <summary>
	/// Ein neuer Nutzer gründet am Tor eine Spedition: ihre Jobagentur zeigt die Bewerber des Tages nach Jobagenturregeln.Tagesbewerber,
	/// und mit leerer Kasse stellt sie keinen ein. Auf der Oberfläche, damit das Laden des Konstruktors und das des Knopfs nacheinander laufen.
	/// </summary>
	[AvaloniaFact]
	public async Task Neue_Spedition_sieht_ihre_Tagesbewerber_und_stellt_ohne_Kasse_keinen_ein()
	{
		using var dienste = await GruendeAsync("76561198000000097", "Ostwind Cargo", "OWC");
		var sitzung = dienste.GetRequiredService<SessionState>();
		var agentur = new JobagenturViewModel(dienste.GetRequiredService<ApiClient>(), sitzung, dienste.GetRequiredService<Meldungsdienst>());
		await agentur.LadeCommand.ExecuteAsync(null);
		var heute = Jobagenturregeln.Tagesbewerber(sitzung.User!.CompanyId!.Value, DateOnly.FromDateTime(DateTime.UtcNow));
		Assert.Equal(heute.Select(b => b.Name), agentur.Bewerber.Select(b => b.Name));

		await agentur.StelleEinCommand.ExecuteAsync(agentur.Bewerber[0]);
		Assert.NotEmpty(agentur.Fehler);
		Assert.Equal(heute.Count, agentur.Bewerber.Count);
		Assert.Equal(0, agentur.Guthaben);
	}

	/// <summary>Am Tor lässt sich keine zweite Spedition mit Nordlichts Namen gründen; das Tor sagt, dass es ihn schon gibt.</summary>
	[Fact]
	public async Task Gruendung_unter_vergebenem_Namen_wird_abgewiesen()
	{
		using var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, "76561198000000269");
		var tor = dienste.GetRequiredService<MibeNix.Anmeldung.CompanyGateViewModel>();
		(tor.Name, tor.Tag) = ("nordlicht  logistik", "NL2");
		await tor.FoundCommand.ExecuteAsync(null);
		Assert.Equal("Diesen Namen gibt es schon. Bitte einen anderen wählen.", tor.ErrorText);
	}

	/// <summary>Eine neue Spedition beantragt den Namen einer anderen: die Seite sagt, dass es ihn schon gibt.</summary>
	[Fact]
	public async Task Namensantrag_auf_den_Namen_einer_anderen_Spedition_ist_vergeben()
	{
		using var dienste = await GruendeAsync("76561198000000261", "Westwind Cargo", "WWC");
		var seite = dienste.GetRequiredService<SpeditionViewModel>();
		seite.Wunschname = "Nordlicht Logistik";
		await seite.BeantrageNamenCommand.ExecuteAsync(null);
		Assert.Equal("Diesen Namen gibt es schon. Bitte einen anderen wählen.", seite.Fehler);
	}

	/// <summary>Ein Logo, das kein Bild ist, weist die Seite mit ihrem Text ab, der die Regeln fürs Bild nennt.</summary>
	[Fact]
	public async Task Logo_ohne_Bild_wird_mit_den_Bildregeln_abgewiesen()
	{
		using var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Anna);
		var datei = Path.Combine(Path.GetTempPath(), $"logo-{Guid.NewGuid():N}.png");
		await File.WriteAllTextAsync(datei, "kein Bild");
		var seite = dienste.GetRequiredService<SpeditionViewModel>();
		await seite.LadeLogoHochCommand.ExecuteAsync(datei);
		Assert.Equal("Nur PNG oder JPG, höchstens 4096 Pixel breit und hoch.", seite.Logofehler);
	}

	/// <summary>Zwei neue Speditionen vereinbaren 5 % Partneranteil; schlägt eine danach denselben Satz vor, sagt die Seite, dass er schon gilt.</summary>
	[Fact]
	public async Task Vereinbarter_Partneranteil_laesst_sich_nicht_noch_einmal_vorschlagen()
	{
		using var ost = await GruendeAsync("76561198000000262", "Anteil Ost", "ANO");
		using var west = await GruendeAsync("76561198000000263", "Anteil West", "ANW");
		var (vonOst, vonWest) = (ost.GetRequiredService<ApiClient>(), west.GetRequiredService<ApiClient>());
		var bund = await PartnerAsync(vonOst, west);
		await vonOst.PartneranteilVorschlagenAsync(bund, 5);
		await vonWest.PartneranteilAnnehmenAsync(bund, 5);

		var seite = new PartnerschaftViewModel(vonOst, ost.GetRequiredService<SessionState>());
		await Programm.WarteAsync(() => !seite.Laedt && seite.Partner.Count == 1);
		seite.AnteilVorschlagText = "5";
		await seite.SchlageAnteilVorCommand.ExecuteAsync(seite.Partner.Single());
		Assert.Equal("Dieser Satz ist schon vereinbart.", seite.Fehler);
	}

	/// <summary>Bei vereinbarten 5 % liefert ein Fahrer der einen Spedition ab: die Kasse des Partners bekommt 5 % vom Netto der Fahrt.</summary>
	[Fact]
	public async Task Ablieferung_bucht_den_Partneranteil_beim_Partner()
	{
		using var ost = await GruendeAsync("76561198000000731", "Abgabe Ost", "ABO");
		using var west = await GruendeAsync("76561198000000732", "Abgabe West", "ABW");
		var (vonOst, vonWest) = (ost.GetRequiredService<ApiClient>(), west.GetRequiredService<ApiClient>());
		var bund = await PartnerAsync(vonOst, west);
		await vonOst.PartneranteilVorschlagenAsync(bund, 5);
		await vonWest.PartneranteilAnnehmenAsync(bund, 5);

		var buch = ost.GetRequiredService<IAuftragsbuch>();
		var fahrt = await buch.StarteAsync(new Auftragsstart("Anteil", "Berlin", "Hamburg", "", "", 290, 18000, 12400, "Scania", "R", 0, 1));
		await buch.BeendeAsync(fahrt.Id, new Auftragsende(12400, 290, 0, 0, 0, 0, 80, "Scania", "R", "Berlin", "Hamburg", "", "", 18000));
		var netto = (await vonOst.SpeditionskontoAsync()).Buchungen.Single(b => b.Reference.StartsWith($"Auftrag #{fahrt.Id}:")).AmountCents;
		var anteil = Assert.Single((await vonWest.SpeditionskontoAsync()).Buchungen, b => b.Reference.StartsWith(Partneranteilregeln.Buchungsart));
		Assert.Equal(Partneranteilregeln.Abgabe(netto, 5), anteil.AmountCents);
	}

	/// <summary>Fragt die andere Spedition an, während die Seite sie noch zur Wahl zeigt, sagt die Seite, dass schon eine Anfrage läuft.</summary>
	[Fact]
	public async Task Anfrage_an_wen_schon_angefragt_hat_nennt_die_laufende_Anfrage()
	{
		using var ost = await GruendeAsync("76561198000000272", "Frage Ost", "FRO");
		using var west = await GruendeAsync("76561198000000273", "Frage West", "FRW");
		var seite = new PartnerschaftViewModel(ost.GetRequiredService<ApiClient>(), ost.GetRequiredService<SessionState>());
		await Programm.WarteAsync(() => !seite.Laedt && seite.Treffer.Any(t => t.Name == "Frage West"));
		await west.GetRequiredService<ApiClient>().PartnerAnfragenAsync(new Partnerwunsch(ost.GetRequiredService<SessionState>().User!.CompanyId!.Value, ""));

		seite.WaehleCommand.Execute(seite.Treffer.Single(t => t.Name == "Frage West"));
		await seite.FrageAnCommand.ExecuteAsync(null);
		Assert.Equal("Es läuft schon eine Anfrage zwischen euch.", seite.Fehler);
	}

	/// <summary>Löst der Partner seine Spedition auf, lädt die Partnerschaftsseite ohne ihn und ohne Fehler.</summary>
	[Fact]
	public async Task Aufgeloester_Partner_faellt_aus_der_Partnerschaft()
	{
		using var nord = await GruendeAsync("76561198000000265", "Bleibt Logistik", "BLL");
		using var sued = await GruendeAsync("76561198000000266", "Geht Logistik", "GHL");
		await PartnerAsync(nord.GetRequiredService<ApiClient>(), sued);
		await sued.GetRequiredService<ApiClient>().SpeditionAufloesenAsync("Geht Logistik");

		var seite = new PartnerschaftViewModel(nord.GetRequiredService<ApiClient>(), nord.GetRequiredService<SessionState>());
		await Programm.WarteAsync(() => !seite.Laedt);
		Assert.Equal("", seite.Fehler);
		Assert.Empty(seite.Partner);
	}

	/// <summary>Ein Mitglied, dessen Rolle nur „Spedition verwalten“ (Einstellungen bearbeiten) trägt, darf das Aussehen der Spedition ändern.</summary>
	[Fact]
	public async Task Spedition_verwalten_darf_das_Aussehen_aendern()
	{
		using var chef = await GruendeAsync("76561198000000267", "Aussehen Probe", "AUP");
		using var mitglied = await TrittBeiAsync(chef, "76561198000000268");
		var (oben, unten) = (chef.GetRequiredService<ApiClient>(), mitglied.GetRequiredService<ApiClient>());
		var rolle = (await oben.RolleAnlegenAsync(new RolleAnlegenRequest("Verwaltung", "#C8C8C8", (long)Recht.EinstellungenBearbeiten, 0)))
			.Single(r => r.Name == "Verwaltung");
		await oben.RolleZuweisenAsync(mitglied.GetRequiredService<SessionState>().User!.Id, rolle.Id);

		var xp = new SpeditionsxpViewModel(unten, mitglied.GetRequiredService<SessionState>());
		await xp.LadeAsync();
		Assert.True(xp.DarfAendern);
	}

	/// <summary>Eine Mitteilung unter Personal kommt im Postfach des Mitglieds an; eine zweite gleich danach weist die Seite ab.</summary>
	[Fact]
	public async Task Mitteilung_kommt_ins_Postfach_der_Mitglieder()
	{
		using var chef = await GruendeAsync("76561198000000270", "Mitteilung Probe", "MTP");
		using var mitglied = await TrittBeiAsync(chef, "76561198000000271");
		var personal = new PersonalViewModel(chef.GetRequiredService<ApiClient>(), chef.GetRequiredService<SessionState>(),
			chef.GetRequiredService<Meldungsdienst>());
		(personal.MitteilungTitel, personal.MitteilungText) = ("Betriebsfeier", "Freitag ab 18 Uhr im Hof.");
		await personal.SendeMitteilungCommand.ExecuteAsync(null);
		Assert.Contains(await mitglied.GetRequiredService<ApiClient>().PostfachAsync(), z => z.Titel == "Betriebsfeier");

		(personal.MitteilungTitel, personal.MitteilungText) = ("Nachtrag", "Bringt Stühle mit.");
		await personal.SendeMitteilungCommand.ExecuteAsync(null);
		Assert.Equal("Höchstens eine Mitteilung alle 5 Minuten.", personal.MitteilungFehler);
	}

	/// <summary>Ist ein Bewerber der Jobagentur inzwischen eingestellt, sagt die noch offene Seite beim Einstellen, dass er vergeben ist.</summary>
	[Fact]
	public async Task Schon_eingestellter_Bewerber_ist_vergeben()
	{
		using var dienste = await GruendeAsync("76561198000000274", "Agentur Probe", "AGP");
		var api = dienste.GetRequiredService<ApiClient>();
		await api.KreditAufnehmenAsync(new MibeNix.Contracts.Finanzen.Kreditwunsch(50_000, false));
		var agentur = new JobagenturViewModel(api, dienste.GetRequiredService<SessionState>(), dienste.GetRequiredService<Meldungsdienst>());
		await agentur.LadeCommand.ExecuteAsync(null);
		await api.KiFahrerEinstellenAsync(new Einstellungswunsch(agentur.Bewerber[0].Id));

		await agentur.StelleEinCommand.ExecuteAsync(agentur.Bewerber[0]);
		Assert.Equal("Dieser Bewerber ist schon vergeben.", agentur.Fehler);
	}
}
