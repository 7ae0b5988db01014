using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Wartung;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Oberflaeche.ViewModels;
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

	private static void Klicke(Button knopf)
	{
		Assert.True(knopf.IsEffectivelyVisible && knopf.IsEffectivelyEnabled, knopf.Content?.ToString());
		knopf.Command!.Execute(knopf.CommandParameter);
	}

	private static Button Knopf(Visual wurzel, Func<string, bool> text) =>
		Programm.Bild(wurzel).OfType<Button>().First(b => b.IsEffectivelyVisible && b.Content is string s && text(s));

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
}
