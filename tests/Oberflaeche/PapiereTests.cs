using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Companies;
using MibeNix.Fahrt;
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
public class PapiereTests
{
	private static Button? Knopf(Visual wurzel, string text) => Programm.Bild(wurzel).OfType<Button>()
		.FirstOrDefault(b => b.IsEffectivelyVisible && b.Content is string s && s.Contains(text));

	/// <summary>Öffnet Papiere im Profil als Ben; eine neue Profilseite lädt seine Daten, eine schon offene bliebe bei denen des vorher Angemeldeten.</summary>
	private static async Task<(Window Fenster, ProfilViewModel Profil)> OeffnePapiereAsync(Func<ProfilViewModel, bool> geladen)
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Dashboard;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Ben);
		shell.Bereich = Bereich.Profil;
		await Programm.WarteAsync(() => shell.CurrentPage is ProfilViewModel p && geladen(p));
		var profil = (ProfilViewModel)shell.CurrentPage!;
		profil.IstPapiere = true;
		return (fenster, profil);
	}

	/// <summary>
	/// Bens eigener LKW (Saat: DAF XF, abgenutzt) unter Papiere im Profil: in der Werkstatt einer Niederlassung
	/// repariert, dann nach der Nachfrage verkauft; der Dienst führt ihn erst heil, dann nicht mehr.
	/// </summary>
	[AvaloniaFact]
	public async Task Eigener_LKW_wird_in_der_Hauswerkstatt_repariert_und_verkauft()
	{
		var (fenster, profil) = await OeffnePapiereAsync(p => p.Privatlkw.Eigene.Count > 0);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		Button? Knopf(Func<Privatwagenzeile, ICommand> befehl) => Programm.Bild(fenster).OfType<Button>()
			.FirstOrDefault(b => b.IsEffectivelyVisible && b.DataContext is Privatwagenzeile z && b.Command == befehl(z));

		await Programm.WarteAsync(() => Knopf(z => z.RepariereHausCommand) is not null);
		Knopf(z => z.RepariereHausCommand)!.Command!.Execute(null);
		await Programm.WarteAsync(() => !profil.Privatlkw.Laeuft && Knopf(z => z.RepariereHausCommand) is null);
		Assert.Equal(0f, Assert.Single((await api.PrivatlkwAsync()).Eigene).HoechsterVerschleiss);

		Knopf(z => z.FrageVerkaufCommand)!.Command!.Execute(null);
		await Programm.WarteAsync(() => Knopf(z => z.VerkaufeCommand) is not null);
		Knopf(z => z.VerkaufeCommand)!.Command!.Execute(null);
		await Programm.WarteAsync(() => profil.Privatlkw.Eigene.Count == 0);
		Assert.Empty((await api.PrivatlkwAsync()).Eigene);
	}

	/// <summary>
	/// Die Inhaberin verlängert Claras abgelaufenen Führerschein (Saat) auf ihrer Personalkarte aus der Kasse; der Dienst bucht den
	/// Preis und verlängert ihn um drei Monate ab heute (Fuehrerscheinregeln.Neu).
	/// </summary>
	[AvaloniaFact]
	public async Task Fuehrerschein_eines_Fahrers_wird_aus_der_Kasse_gezahlt()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		shell.Bereich = Bereich.Spedition;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.CurrentPage is SpeditionViewModel);
		var seite = (SpeditionViewModel)shell.CurrentPage!;
		seite.Bereich = Speditionsbereich.Personal;
		await Programm.WarteAsync(() => seite.Personal.Alle.Any(k => k.Name == "Clara Vogt"));
		seite.Personal.GewaehltesMitglied = seite.Personal.Alle.Single(k => k.Name == "Clara Vogt");
		Visual Seite() => Programm.Bild(fenster).OfType<PersonalAnsicht>().FirstOrDefault() ?? (Visual)fenster;

		await Programm.WarteAsync(() => Knopf(Seite(), "aus der Kasse zahlen") is not null);
		Knopf(Seite(), "aus der Kasse zahlen")!.Command!.Execute(null);
		await Programm.WarteAsync(() => Knopf(Seite(), "Zahlen") is not null);
		Knopf(Seite(), "Zahlen")!.Command!.Execute(null);
		await Programm.WarteAsync(() => seite.Personal.Meldung.Length > 0 || seite.Personal.Fehler.Length > 0);
		Assert.Equal($"Der Führerschein ETS2 von Clara Vogt gilt jetzt bis {Fuehrerscheinregeln.Neu(DateTime.MinValue, DateTime.UtcNow).ToLocalTime():dd.MM.yyyy}.",
			seite.Personal.Meldung);
	}

	/// <summary>
	/// Ben verlängert seinen abgelaufenen ATS-Führerschein (Saat) unter Papiere im Profil; der Dienst bucht den Preis von seinem Ersparten
	/// (Saat), die Seite zeigt den neuen Ablauf.
	/// </summary>
	[AvaloniaFact]
	public async Task Eigener_Fuehrerschein_wird_unter_Papiere_verlaengert()
	{
		var (fenster, profil) = await OeffnePapiereAsync(p => p.Guthabentext.Length > 0);
		var guthaben = profil.Guthabentext;

		await Programm.WarteAsync(() => Knopf(fenster, "Verlängern, ") is not null);
		Knopf(fenster, "Verlängern, ")!.Command!.Execute(null);
		Button? Verlaengern() => Programm.Bild(fenster).OfType<Button>().FirstOrDefault(b => b.IsEffectivelyVisible && Equals(b.Content, "Verlängern"));
		await Programm.WarteAsync(() => Verlaengern() is not null);
		Verlaengern()!.Command!.Execute(null);
		var gueltig = $"Führerschein ATS: Gültig bis {Fuehrerscheinregeln.Neu(DateTime.MinValue, DateTime.UtcNow).ToLocalTime():dd.MM.yyyy}";
		bool Verlaengert() => Programm.Bild(fenster).OfType<TextBlock>().Any(t => t.IsEffectivelyVisible && t.Text == gueltig);
		await Programm.WarteAsync(Verlaengert);
		Assert.True(Verlaengert());
		// Das Guthaben im Shop derselben Seite zeigt den Preis schon abgezogen.
		await Programm.WarteAsync(() => profil.Guthabentext != guthaben);
		Assert.NotEqual(guthaben, profil.Guthabentext);
	}

	/// <summary>
	/// Das Team lehnt Bens Namensantrag ab: sein Profil zeigt den Antrag ohne Seitenwechsel nicht mehr als laufend (der Hub meldet
	/// RechteGeaendert). Ben in einem eigenen Programm, dessen Hub mit seiner Sitzung verbunden ist.
	/// </summary>
	[AvaloniaFact]
	public async Task Entschiedener_Namensantrag_steht_ohne_Seitenwechsel()
	{
		using var ben = Programm.Baue();
		var shell = ben.GetRequiredService<ShellViewModel>();
		await Programm.WarteAsync(() => !shell.IsStarting);
		await Dienststandin.AnmeldenAsync(ben, Dienststandin.Ben);
		await ben.GetRequiredService<Fahrtdienst>().StarteAsync();
		shell.Bereich = Bereich.Profil;
		await Programm.WarteAsync(() => shell.CurrentPage is ProfilViewModel);
		var profil = (ProfilViewModel)shell.CurrentPage!;
		profil.Wunschname = "Ben " + Guid.NewGuid().ToString("N")[..6];
		await profil.BeantrageNamenCommand.ExecuteAsync(null);
		Assert.True(profil.AntragLaeuft);
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		var api = team.GetRequiredService<ApiClient>();
		var antrag = (await api.AdminAntraegeAsync(true)).Single(a => a.NeuerName == profil.Wunschname);
		await api.AdminAntragEntscheidenAsync(antrag.Id, new Antragsentscheidung(false, "Bitte den vollen Namen."));
		await Programm.WarteAsync(() => !profil.AntragLaeuft);
		Assert.False(profil.AntragLaeuft);
	}
}
