using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Microsoft.Extensions.DependencyInjection;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Ziele;
using MibeNix.Oberflaeche.Bereiche.Niederlassungen;
using MibeNix.Services;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class ShellZielTests
{
	/// <summary>Im Kopf mit Annas acht Reitern steht der Zielknopf; ein Klick lädt die Ziele der Firma (Saat: keins), also zeigt er den Assistenten.</summary>
	[AvaloniaFact]
	public async Task Zielknopf_steht_im_Kopf_und_laedt_die_Ziele()
	{
		var fenster = Programm.Zeige();
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var knopf = Programm.Bild(fenster).OfType<ToggleButton>().Single(k => k.Name == "Zielanker");
		await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Nordlicht Logistik") && knopf.IsEffectivelyVisible);
		// Der Kopf legt den Titel nach jeder Größenänderung neu; erst danach zählt, wo der Knopf steht.
		await Task.Delay(300, TestContext.Current.CancellationToken);
		Assert.True(knopf.IsEffectivelyVisible);

		var mitte = knopf.TranslatePoint(new Point(knopf.Bounds.Width / 2, knopf.Bounds.Height / 2), fenster)!.Value;
		fenster.MouseDown(mitte, MouseButton.Left);
		fenster.MouseUp(mitte, MouseButton.Left);
		var ziel = Programm.Bild(fenster).OfType<Popup>().Single(p => p.PlacementTarget == knopf);
		bool Zeigt(string text) => ziel.Child is { } inhalt && inhalt.IsEffectivelyVisible
			&& Programm.Bild(inhalt).OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text == text);
		await Programm.WarteAsync(() => Zeigt("Nur Fahrten aus dem Euro Truck Simulator 2 zählen. Gerechnet wird in Euro."));
		Assert.True(ziel.IsOpen);
		Assert.True(Zeigt("Nur Fahrten aus dem Euro Truck Simulator 2 zählen. Gerechnet wird in Euro."));
	}

	/// <summary>Die gewählte Karte eines Geldziels zeigt im Zielfenster, wie weit es ist („0 / 500.000 €"), wie das Windows-Programm. Eine eigene Firma, damit Nordlicht ohne Ziel bleibt.</summary>
	[AvaloniaFact]
	public async Task Gewaehlte_Karte_zeigt_den_Stand_des_Geldziels()
	{
		var fenster = Programm.Zeige();
		var api = await Dienststandin.GruendeAsync("76561198000000084", "Zielkarte", new CreateCompanyRequest("Zielkarte Logistik", "ZKL", ""));
		await api.LegeZielAnAsync(new Zielanlage(500_000, "ETS2", DateTime.UtcNow.AddDays(7), Bonusart.AnteilVomBeitrag, 10, false, 5));
		var ziele = Programm.Dienste.GetRequiredService<ZielViewModel>();
		try
		{
			await ziele.KlappAufCommand.ExecuteAsync(null);
			ziele.WaehleKarteCommand.Execute(Assert.Single(ziele.Karten));
			var ziel = Programm.Bild(fenster).OfType<Popup>().Single(p => p.PlacementTarget is ToggleButton { Name: "Zielanker" });
			bool Zeigt(string text) => ziel.Child is { } inhalt && inhalt.IsEffectivelyVisible
				&& Programm.Bild(inhalt).OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text == text);
			await Programm.WarteAsync(() => Zeigt("0 / 500.000 €"));
			Assert.True(Zeigt("0 / 500.000 €"));
		}
		// Das Ziel nimmt dieser Firma ETS2, also steht der Assistent des Singletons auf ATS; Nordlicht findet ihn wieder auf ETS2.
		finally { ziele.SpielEts2 = true; }
	}

	/// <summary>
	/// Das unter Profil > Einstellungen > Hintergrundbild gewählte Bild (nach der Dateiwahl: UebernimmHintergrund) liegt
	/// mit der gewählten Deckung in der Shell hinter der Seite; entfernt ist es wieder weg.
	/// </summary>
	[AvaloniaFact]
	public async Task Eigenes_Hintergrundbild_liegt_in_der_Shell()
	{
		var fenster = Programm.Zeige();
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		var profil = Programm.Dienste.GetRequiredService<MacProfileinstellungen>();
		var bild = Programm.Bild(fenster).OfType<Image>().Single(b => b.Name == "EigenerHintergrund");
		try
		{
			profil.UebernimmHintergrund(Path.Combine(Standin.Ordner(".."), "008_MibeNixOberflaeche", "src", "Assets", "Logo.png"));
			profil.Hintergrunddeckung = 0.4;
			await Programm.WarteAsync(() => bild.IsEffectivelyVisible && bild.Source is not null);
			Assert.True(bild.IsEffectivelyVisible);
			Assert.NotNull(bild.Source);
			Assert.Equal(0.4, bild.Opacity);
		}
		finally { profil.VergissHintergrund(); }
		Assert.False(bild.IsVisible);
	}

	/// <summary>☰ und ✉ gehen mit einem Klick daneben zu und stehen dann nicht mehr gedrückt (sonst ginge das Menü beim Sprachwechsel von selbst auf).</summary>
	[AvaloniaFact]
	public async Task Menue_und_Postfach_gehen_mit_Klick_daneben_ganz_zu()
	{
		var fenster = Programm.Zeige();
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => Programm.Texte(fenster).Contains("Nordlicht Logistik"));
		// Erst mit ✉ (nach der Anmeldung) rückt ☰ an seinen Platz.
		await Task.Delay(300, TestContext.Current.CancellationToken);
		foreach (var name in new[] { "Menueknopf", "Postfachknopf" })
		{
			var knopf = Programm.Bild(fenster).OfType<ToggleButton>().Single(k => k.Name == name);
			var klapp = Programm.Bild(fenster).OfType<Popup>().Single(p => p.PlacementTarget == knopf);
			var mitte = knopf.TranslatePoint(new Point(knopf.Bounds.Width / 2, knopf.Bounds.Height / 2), fenster)!.Value;
			fenster.MouseDown(mitte, MouseButton.Left);
			fenster.MouseUp(mitte, MouseButton.Left);
			Assert.True(klapp.IsOpen && knopf.IsChecked == true);
			fenster.MouseDown(new Point(20, 400), MouseButton.Left);
			fenster.MouseUp(new Point(20, 400), MouseButton.Left);
			Assert.False(klapp.IsOpen || knopf.IsChecked == true);
		}
	}

	/// <summary>
	/// Eine neue Spedition beendet ihr Ziel, das ein anderes Fenster schon beendet hat: die Zielseite sagt, dass für das Spiel keins
	/// läuft. Eine eigene Firma, damit das beendete Ziel nicht auf Annas Tafel steht.
	/// </summary>
	[AvaloniaFact]
	public async Task Schon_beendetes_Ziel_laeuft_nicht_mehr()
	{
		using var dienste = await SpeditionSeiteTests.GruendeAsync("76561198000000078", "Zielwerk Logistik", "ZWL");
		var api = dienste.GetRequiredService<ApiClient>();
		await api.LegeZielAnAsync(new Zielanlage(1000, "ETS2", DateTime.UtcNow.AddDays(7), Bonusart.Keiner, 0, false, 0, Zielart.Kilometer));
		await api.BrichZielAbAsync("ETS2");
		var ziele = dienste.GetRequiredService<ZielViewModel>();
		await ziele.BrichAbCommand.ExecuteAsync("ETS2");

		Assert.Equal("Für dieses Spiel läuft gerade kein Ziel.", ziele.Fehler);
	}

	/// <summary>Ben hat als Fahrer nicht das Recht, Ziele zu verwalten (DarfVerwalten): legt ein anderes Fenster trotzdem eins an, sagt der Dienst forbidden.</summary>
	[AvaloniaFact]
	public async Task Ziel_ohne_Recht_wird_abgelehnt()
	{
		using var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Ben);
		var api = dienste.GetRequiredService<ApiClient>();

		var fehler = await Assert.ThrowsAsync<ApiException>(() =>
			api.LegeZielAnAsync(new Zielanlage(1000, "ETS2", DateTime.UtcNow.AddDays(7), Bonusart.Keiner, 0, false, 0, Zielart.Kilometer)));
		Assert.Equal("forbidden", fehler.Code);
	}

	/// <summary>Ein Anteil über 100 % geht nach Zielregeln.BonuswertGeht nicht: der Dienst lehnt das Ziel mit bonus_ungueltig ab.</summary>
	[AvaloniaFact]
	public async Task Ziel_mit_ungueltigem_Bonus_wird_abgelehnt()
	{
		using var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Anna);
		var api = dienste.GetRequiredService<ApiClient>();

		var fehler = await Assert.ThrowsAsync<ApiException>(() =>
			api.LegeZielAnAsync(new Zielanlage(1000, "ATS", DateTime.UtcNow.AddDays(7), Bonusart.AnteilVomBeitrag, 150, false, 0, Zielart.Geld)));
		Assert.Equal("bonus_ungueltig", fehler.Code);
	}

	/// <summary>Ein fünfstelliges Jahr im Assistenten ergibt keine Frist: die Vorschau bittet um Tag, Monat, Jahr und Uhrzeit, statt zu werfen.</summary>
	[AvaloniaFact]
	public void Fuenfstelliges_Jahr_ergibt_keine_Frist()
	{
		using var dienste = Programm.Baue();
		var ziele = dienste.GetRequiredService<ZielViewModel>();
		(ziele.AblaufTag, ziele.AblaufMonat, ziele.AblaufJahr) = ("1", "6", "10000");

		Assert.Equal("Trag Tag, Monat, Jahr und Uhrzeit ein.", ziele.Fristvorschau);
	}

	/// <summary>Ein Topf von 100 € geht nach Anteil an die Fahrer mit Beitrag; Claras Verlust (−200 €) macht die Anteile der anderen nicht größer, zusammen bleibt es der Topf.</summary>
	[Fact]
	public void Zieltopf_zahlt_trotz_Verlust_eines_Fahrers_nur_den_Topf_aus()
	{
		Zielbeitrag[] beitraege = [new(1, "Anna", "", 30_000, 1), new(2, "Ben", "", 10_000, 1), new(3, "Clara", "", -20_000, 1)];
		Assert.Equal([(1, 7_500L), (2, 2_500L)], Zielregeln.Verteile(Bonusart.TopfNachAnteil, 100, beitraege));
	}
}
