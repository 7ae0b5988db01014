using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Auftragswache;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Jobs;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.Spedition;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

/// <summary>Eine Teilebestellung des Lagers, die über die Dispo geholt wird, gegen den Webdienst-Stand-in (Saat: stubs/dienst/saat.json).</summary>
[Collection(Dienstsammlung.Name)]
public class TeilelagerTests
{
	/// <summary>
	/// Anna lässt im Lager von Hamburg eine Lichtmaschine in Dresden selbst holen; ihren Fahrauftrag in der Dispo teilt sie sich zu und
	/// liefert ihn ab, wie der Auftragswächter es meldet. Wieder geöffnet zeigt das Lager die Lichtmaschine im Bestand.
	/// </summary>
	[AvaloniaFact]
	public async Task Selbst_geholte_Teile_liegen_nach_der_Fahrt_im_Lager()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Spedition;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		var seite = (SpeditionViewModel)shell.CurrentPage!;
		seite.Bereich = Speditionsbereich.Wartung;
		seite.Wartung.IstLager = true;
		var lager = seite.Wartung.Lager;
		WartungAnsicht? Ansicht() => Programm.Bild(fenster).OfType<WartungAnsicht>().FirstOrDefault();
		ComboBox? Staedte() => Ansicht() is { } a ? Programm.Bild(a).OfType<ComboBox>().FirstOrDefault(c => c.ItemsSource == lager.Abholstaedte) : null;
		await Programm.WarteAsync(() => Staedte() is { IsEffectivelyVisible: true } && lager.Abholstaedte.Any(s => s.Stadt == "Dresden"));
		var teile = Programm.Bild(Ansicht()!).OfType<ListBox>().First(l => l.Items.OfType<Teilewahl>().Any());
		var teil = teile.Items.OfType<Teilewahl>().First(t => t.Name == "Lichtmaschine");
		teile.SelectedItem = teil;
		Staedte()!.SelectedItem = lager.Abholstaedte.First(s => s.Stadt == "Dresden");
		Button? Holen() => Programm.Bild(Ansicht()!).OfType<Button>()
			.FirstOrDefault(b => b.IsEffectivelyVisible && b.Content is string s && s.StartsWith("Selbst holen"));
		await Programm.WarteAsync(() => Holen() is { IsEffectivelyEnabled: true } && lager.Abholfirma is not null);
		var vorher = teil.Bestand;
		Holen()!.Command!.Execute(Holen()!.CommandParameter);

		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		Fahrauftrag? auftrag = null;
		for (var i = 0; i < 50 && auftrag is null; i++, await Task.Delay(100))
			auftrag = (await api.DispoAsync()).Auftraege.Where(a => a.Bemerkung == "1 × Lichtmaschine" && a.Zustand == Fahrauftragszustand.Offen)
				.MaxBy(a => a.Id);
		Assert.NotNull(auftrag);
		await api.FahrauftragZuteilenAsync(auftrag.Id, 1, 0);
		var buch = Programm.Dienste.GetRequiredService<IAuftragsbuch>();
		// Gefahren wird die Strecke des Fahrauftrags: lädt die Seite beim Öffnen zweimal, setzt das zweite Laden die Abholstadt zurück.
		var fahrt = await buch.StarteAsync(new Auftragsstart(auftrag.Fracht, auftrag.VonStadt, auftrag.NachStadt, auftrag.VonFirma, auftrag.NachFirma, 480, 30, 0, "Scania", "R", 0, 0));
		await buch.BeendeAsync(fahrt.Id, new Auftragsende(0, 482, 0, 0, 0, 0, 80, "Scania", "R", auftrag.VonStadt, auftrag.NachStadt, auftrag.VonFirma, auftrag.NachFirma, 30));

		seite.Bereich = Speditionsbereich.Personal;
		seite.Bereich = Speditionsbereich.Wartung;
		await Programm.WarteAsync(() => teil.Bestand == vorher + 1);
		Assert.Equal(vorher + 1, teil.Bestand);
	}
}
