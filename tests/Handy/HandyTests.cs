using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Logging;
using Avalonia.Styling;
using Avalonia.Threading;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Wartung;
using MibeNix.Oberflaeche.Handy;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Handy;

[Handy]
[Collection(Dienstsammlung.Name)]
public class HandyTests
{
	/// <summary>
	/// Unter der Lebensdauer eines Handys zeigt App die Handyansicht; StarteAsync führt ohne Sitzung zur Anmeldung,
	/// nach der Anmeldung mit Steam sperrt das Handy, denn die Saat hat die Handy-App für Anna nicht gekauft.
	/// </summary>
	[AvaloniaFact]
	public async Task Handy_startet_auf_der_Anmeldung_und_sperrt_ohne_Kauf()
	{
		var ansicht = Assert.IsType<HandyAnsicht>(((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView);
		new Window { Content = ansicht }.Show();
		var modell = Assert.IsType<HandyViewModel>(ansicht.DataContext);
		await Programm.WarteAsync(() => modell.Zustand == Handyzustand.Anmeldung);
		Assert.Equal(Handyzustand.Anmeldung, modell.Zustand);

		// SteamLoginFlow öffnet die Zwischenseite mit dem Öffner des Systems: xdg-open aus stubs/anmeldung.
		var pfad = Environment.GetEnvironmentVariable("PATH");
		Environment.SetEnvironmentVariable("PATH", Standin.Ordner("anmeldung") + ":" + pfad);
		try { await modell.SteamAnmeldenCommand.ExecuteAsync(null); }
		finally { Environment.SetEnvironmentVariable("PATH", pfad); }
		Assert.Equal((Handyzustand.NichtFrei, ""), (modell.Zustand, modell.Fehler));

		// Die Firmenseite entstand vor der Anmeldung; Anna ist Inhaberin, das Kürzel ist zu ändern.
		var firma = ansicht.GetLogicalDescendants().OfType<HandyFirmaAnsicht>().Single();
		Assert.True(firma.GetLogicalDescendants().OfType<TextBox>().First().IsEnabled);
	}

	/// <summary>
	/// Nimmt der Adminbereich Ben die Freigabe, führt seine Anmeldung mit Steam am Handy zu "Kommt bald" (kommt_bald),
	/// nicht zur Sperre eines unbezahlten Handys.
	/// </summary>
	[AvaloniaFact]
	public async Task Handy_ohne_Freigabe_kommt_bald()
	{
		var modell = (HandyViewModel)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var ben = (await api.AdminHandyfreigabeHinzufuegenAsync(Dienststandin.Ben)).Konten.Single(k => k.Name == "Ben Kowalski");
		await api.AdminHandyfreigabeEntfernenAsync(ben.UserId);
		var (pfad, kennung) = (Environment.GetEnvironmentVariable("PATH"), Environment.GetEnvironmentVariable("MIBENIX_STEAM_ID"));
		Environment.SetEnvironmentVariable("PATH", Standin.Ordner("anmeldung") + ":" + pfad);
		Environment.SetEnvironmentVariable("MIBENIX_STEAM_ID", Dienststandin.Ben);
		try
		{
			await modell.SteamAnmeldenCommand.ExecuteAsync(null);
			Assert.Equal(Handyzustand.KommtBald, modell.Zustand);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", pfad);
			Environment.SetEnvironmentVariable("MIBENIX_STEAM_ID", kennung);
			await api.AdminHandyfreigabeHinzufuegenAsync(Dienststandin.Ben);
			modell.Zustand = Handyzustand.Anmeldung;
		}
	}

	/// <summary>Ein Apple Account, den noch kein Konto kennt, führt zu den Schritten des Verknüpfens, nicht in ein neues, leeres Konto.</summary>
	[AvaloniaFact]
	public async Task Apple_ohne_Verknuepfung_zeigt_die_Schritte()
	{
		var modell = (HandyViewModel)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!.DataContext!;
		HandyViewModel.AppleAnmeldung = () => Task.FromResult<Appleidentitaet?>(new("apple-" + Guid.NewGuid(), "einmal"));
		try
		{
			await modell.AppleAnmeldenCommand.ExecuteAsync(null);
			Assert.Equal((Anmeldeschritt.AppleUnbekannt, ""), (modell.Schritt, modell.Fehler));
		}
		finally { HandyViewModel.AppleAnmeldung = null; }
	}

	/// <summary>
	/// Koppelt Ben ein zweites Handy, hört das erste HandyAbgemeldet mit Handyregeln.AnderesHandyText; "Trennen" in der PC-App
	/// meldet das zweite ab, mit Handyregeln.GetrenntText. Die PC-App hört keins davon.
	/// </summary>
	[AvaloniaFact]
	public async Task Anderes_Handy_und_Trennen_melden_das_Handy_ab()
	{
		using var pc = Programm.Baue();
		await Dienststandin.AnmeldenAsync(pc, Dienststandin.Ben);
		var api = pc.GetRequiredService<ApiClient>();
		async Task<(ServiceProvider, Task<string>)> KoppleAsync()
		{
			var handy = Programm.Baue();
			var antwort = await handy.GetRequiredService<ApiClient>().HandyKoppelnAsync(new((await api.HandykopplungAsync()).Code, "Pixel 8"));
			var sitzung = new StoredSession(antwort.UserId, antwort.SessionKey);
			handy.GetRequiredService<ApiClient>().UseSession(sitzung);
			handy.GetRequiredService<SessionState>().MerkeSchluessel(sitzung);
			handy.GetRequiredService<SessionState>().Set(antwort.User);
			var grund = new TaskCompletionSource<string>();
			handy.GetRequiredService<Fahrtdienst>().HandyAbgemeldet += g => grund.TrySetResult(g);
			await handy.GetRequiredService<Fahrtdienst>().StarteAsync();
			return (handy, grund.Task);
		}
		var amPc = new TaskCompletionSource<string>();
		pc.GetRequiredService<Fahrtdienst>().HandyAbgemeldet += g => amPc.TrySetResult(g);
		await pc.GetRequiredService<Fahrtdienst>().StarteAsync();
		var (erstes, ersterGrund) = await KoppleAsync();
		var (zweites, zweiterGrund) = await KoppleAsync();
		using (erstes) using (zweites)
		{
			Assert.Equal(Handyregeln.AnderesHandyText, await ersterGrund.WaitAsync(TimeSpan.FromSeconds(10), TestContext.Current.CancellationToken));
			await api.HandyAbmeldenAsync(TestContext.Current.CancellationToken);
			Assert.Equal(Handyregeln.GetrenntText, await zweiterGrund.WaitAsync(TimeSpan.FromSeconds(10), TestContext.Current.CancellationToken));
			Assert.False(amPc.Task.IsCompleted);
		}
	}

	/// <summary>Ein Werkstattauftrag aus der Vergabe: danach steht jedes Fahrzeug einmal in der Liste.</summary>
	[AvaloniaFact]
	public async Task Werkstattvergabe_zeigt_nach_dem_Auftrag_jedes_Fahrzeug_einmal()
	{
		var modell = (HandyViewModel)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		modell.WerkstattAbgabe = true;
		var vergabe = modell.Werkstattvergabe;
		await Programm.WarteAsync(() => vergabe.Fahrzeuge.Count > 0 && !vergabe.Laedt);
		var zahl = vergabe.Fahrzeuge.Count;
		vergabe.WaehleCommand.Execute(vergabe.Fahrzeuge.First(f => f.Frei));
		await vergabe.ErteileCommand.ExecuteAsync(null);
		await Task.Delay(500, TestContext.Current.CancellationToken);
		Assert.Equal(zahl, vergabe.Fahrzeuge.Count);
	}

	/// <summary>Schließt das Ticket, während das Handy es zeigt, nennt die abgelehnte Antwort den Grund: ein neues aufmachen.</summary>
	[AvaloniaFact]
	public async Task Support_Antwort_auf_geschlossenes_Ticket_nennt_den_Grund()
	{
		var support = ((HandyViewModel)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!.DataContext!).Support;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		support.Text = "Die Karte lädt nicht.";
		await support.SendeNeuCommand.ExecuteAsync(null);
		await support.OeffneCommand.ExecuteAsync(support.Tickets.First());
		await Programm.Dienste.GetRequiredService<ApiClient>().TicketSchliessenAsync(support.OffenesTicket!.Id);
		support.Antwort = "Noch da?";
		await support.AntworteCommand.ExecuteAsync(null);
		Assert.Equal("Das Ticket ist geschlossen. Mache bitte ein neues auf.", support.Fehler);
	}

	/// <summary>Die Karte eines Fahrers unterwegs liest die Städte seines Auftrags nur: keine [Binding]-Warnung, die PS_PROTOKOLL schriebe.</summary>
	[AvaloniaFact]
	public void Unterwegs_bindet_die_Staedte_ohne_Warnung()
	{
		var liste = ((HandyAnsicht)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!).FindControl<ItemsControl>("Unterwegsliste")!;
		var (vorher, warnungen) = (Logger.Sink, new Warnungen());
		Logger.Sink = warnungen;
		try { new Window { Content = new ContentControl { Content = new Fahrerzeile { DisplayName = "Anna Brandt" }, ContentTemplate = liste.ItemTemplate } }.Show(); }
		finally { Logger.Sink = vorher; }
		Assert.Empty(warnungen.Texte);
	}

	/// <summary>Sammelt Avalonias Warnungen der Bindungen.</summary>
	private sealed class Warnungen : ILogSink
	{
		public List<string> Texte { get; } = [];
		public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning && area == LogArea.Binding;
		public void Log(LogEventLevel level, string area, object? source, string messageTemplate) => Texte.Add(messageTemplate);
		public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues) =>
			Texte.Add(string.Join(" ", propertyValues));
	}

	/// <summary>"Mehr" öffnet das Menü jedes Mal; nach dem Schließen ist wieder der offene Reiter gewählt, nicht "Mehr".</summary>
	[AvaloniaFact]
	public void Mehr_oeffnet_das_Menue_jedes_Mal()
	{
		var ansicht = (HandyAnsicht)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!;
		new Window { Content = ansicht }.Show();
		var modell = (HandyViewModel)ansicht.DataContext!;
		modell.TabDashboard = true;
		var reiter = ansicht.FindControl<UniformGrid>("Reiterleiste")!.Children.OfType<RadioButton>().ToArray();
		var (dashboard, mehr) = (reiter[0], reiter[^1]);
		for (var mal = 0; mal < 2; mal++)
		{
			// Wie ein Tippen auf den Reiter: RadioButton.Toggle, dann sein Befehl.
			mehr.SetCurrentValue(ToggleButton.IsCheckedProperty, true);
			mehr.Command?.Execute(null);
			Dispatcher.UIThread.RunJobs();
			Assert.True(modell.MenueOffen);
			modell.MenueCommand.Execute(null);
			Dispatcher.UIThread.RunJobs();
		}
		Assert.Equal((true, false), (dashboard.IsChecked, mehr.IsChecked));
	}

	/// <summary>
	/// Das Lager des Handys bestellt mit der Kasse, die es zuletzt las; reicht die echte nicht mehr, nennt die Ablehnung,
	/// was fehlt (Ausbauregeln.Fehltext), wie der Ausbau am Handy. Auf einem eigenen Dienst mit der Kasse der Saat,
	/// die andere Tests nicht füllen.
	/// </summary>
	[AvaloniaFact]
	public Task Lager_nennt_was_zur_Lieferung_fehlt() => Dienststandin.MitEigenemDienstAsync(Dienststandin.Anna, async dienste =>
	{
		var lager = dienste.GetRequiredService<HandyViewModel>().Werkstatt.Lager;
		await lager.InitializeAsync();
		lager.GewaehltesTeil = lager.Teile.First();
		lager.Menge = Lagerregeln.JeKarte(lager.GewaehltesTeil.Teil) - lager.GewaehltesTeil.Bestand;
		// Inzwischen am PC ausgegeben: die Seite glaubt noch an eine volle Kasse.
		lager.Guthaben = Lagerregeln.Kosten(lager.GewaehltesTeil.Teil, lager.Menge, Bestellweg.Liefern);
		await lager.LiefernCommand.ExecuteAsync(null);
		Assert.StartsWith("Dafür reicht das Guthaben nicht, es fehlen ", lager.Fehler);
	});

	/// <summary>Eine gewählte Zeile der Werkstattlisten zeigt ihren Rahmen (2 statt 1): der Stil :selected erreicht die Vorlage.</summary>
	[AvaloniaFact]
	public void Werkstatt_zeigt_die_gewaehlte_Zeile()
	{
		var seite = ((HandyAnsicht)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!).GetLogicalDescendants().OfType<HandyWerkstattAnsicht>().Single();
		var liste = new ListBox { ItemContainerTheme = (ControlTheme)seite.FindResource("Kartenzeile")!, ItemsSource = new[] { "Bremse", "Reifen" } };
		new Window { Content = liste }.Show();
		liste.SelectedIndex = 0;
		Dispatcher.UIThread.RunJobs();
		var rahmen = Programm.Bild(liste.ContainerFromIndex(0)!).OfType<Border>().First(b => b.Name == "Root");
		Assert.Equal(new Avalonia.Thickness(2), rahmen.BorderThickness);
	}

	/// <summary>"Ältere Aufträge laden" steht auf der Seite Aufträge nur, solange der Zeitraum mehr hat, als geladen ist.</summary>
	[AvaloniaFact]
	public async Task Auftraege_zeigen_Aeltere_laden_nur_wenn_mehr_da()
	{
		var ansicht = (HandyAnsicht)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var seite = ansicht.GetLogicalDescendants().OfType<HandyAbrechnungAnsicht>().Single();
		var abrechnung = ((HandyViewModel)ansicht.DataContext!).Abrechnung;
		await abrechnung.ZeigeOffeneAsync(HandyViewModel.Abrechnungstage);
		var knopf = seite.GetLogicalDescendants().OfType<Button>().Single(b => b.Content is "Ältere Aufträge laden");
		Assert.Equal((false, false), (abrechnung.MehrDa, knopf.IsVisible));
	}

	/// <summary>Das Postfach des Handys: seine Liste führt die Nachrichten, die PostfachViewModel lädt, jede mit Titel und Text.</summary>
	[AvaloniaFact]
	public async Task Postfach_zeigt_die_Nachrichten()
	{
		var ansicht = (HandyAnsicht)((Handywirt)Avalonia.Application.Current!.ApplicationLifetime!).MainView!;
		var modell = (HandyViewModel)ansicht.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.Dienste.GetRequiredService<ApiClient>().AdminNachrichtAsync(1, new Nachrichtenwunsch("Neue Tour", "Morgen nach Dresden."));
		await modell.Postfach.LadeCommand.ExecuteAsync(null);
		var liste = Assert.IsType<ItemsControl>(ansicht.FindControl<ItemsControl>("Postfachliste"));
		Assert.Same(modell.Postfach.Eintraege, liste.ItemsSource);
		var fenster = new Window { Content = new ContentControl { Content = modell.Postfach.Eintraege.First(z => z.Titel == "Neue Tour"), ContentTemplate = liste.ItemTemplate } };
		fenster.Show();
		Assert.Equal(["Neue Tour", "Morgen nach Dresden."], Programm.Texte(fenster).Where(t => t is "Neue Tour" or "Morgen nach Dresden."));
	}
}
