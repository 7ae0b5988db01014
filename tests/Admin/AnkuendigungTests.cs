using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CommunityToolkit.Mvvm.Input;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Admin;

[Collection(Dienstsammlung.Name)]
public class AnkuendigungTests
{
	/// <summary>
	/// Eine abgeschaltete Ankündigung steht im Archiv; "Wieder anschalten" bringt sie zu den aktiven, dort öffnet "Bearbeiten"
	/// sie im Formular, und nach zwei Mal "Weiter" speichert "Speichern" den neuen Titel.
	/// </summary>
	[AvaloniaFact]
	public async Task Ankuendigung_wird_wieder_angeschaltet_und_bearbeitet()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.HasCompany);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		var titel = "Wartung " + Guid.NewGuid().ToString("N")[..6];
		await api.AnkuendigungErstellenAsync(new Ankuendigungswunsch(titel, "Der Server ruht kurz.", Ankuendigungsstufe.Wartung, null));
		var id = (await api.AnkuendigungsverwaltungAsync()).Single(a => a.Titel == titel).Id;
		await api.AnkuendigungAbschaltenAsync(id);

		shell.OeffneAdminpanelCommand.Execute(null);
		await Programm.WarteAsync(() => fenster.OwnedWindows.OfType<AdminpanelFenster>().Any());
		var panel = fenster.OwnedWindows.OfType<AdminpanelFenster>().First();
		var vm = (AdminpanelViewModel)panel.DataContext!;
		vm.Bereich = Adminbereich.Ankuendigungen;
		await Programm.WarteAsync(() => Steht(panel, "Archiv"));
		Knopf(panel, "Archiv").Command!.Execute(null);
		await Programm.WarteAsync(() => Kartenknopf(panel, "Wieder anschalten", id) is not null);
		var anschalten = Kartenknopf(panel, "Wieder anschalten", id)!;
		await ((IAsyncRelayCommand)anschalten.Command!).ExecuteAsync(anschalten.CommandParameter);
		Assert.True((await api.AnkuendigungsverwaltungAsync()).Single(a => a.Id == id).IstAktiv);

		Knopf(panel, "Aktive").Command!.Execute(null);
		await Programm.WarteAsync(() => Kartenknopf(panel, "Bearbeiten", id) is not null);
		var bearbeiten = Kartenknopf(panel, "Bearbeiten", id)!;
		bearbeiten.Command!.Execute(bearbeiten.CommandParameter);
		await Programm.WarteAsync(() => Feld(panel, "Titel") is { Text: var t } && t == titel);
		Feld(panel, "Titel")!.Text = titel + " verschoben";
		Knopf(panel, "Weiter").Command!.Execute(null);
		Knopf(panel, "Weiter").Command!.Execute(null);
		await Programm.WarteAsync(() => Steht(panel, "Speichern"));
		await ((IAsyncRelayCommand)Knopf(panel, "Speichern").Command!).ExecuteAsync(null);

		var gespeichert = (await api.AnkuendigungsverwaltungAsync()).Single(a => a.Id == id);
		Assert.Equal(titel + " verschoben", gespeichert.Titel);
		Assert.True(gespeichert.IstAktiv);
		await api.AnkuendigungAbschaltenAsync(id);
		panel.Close();
	}

	static Button Knopf(Visual wurzel, string text) =>
		Programm.Bild(wurzel).OfType<Button>().First(b => b.IsEffectivelyVisible && Equals(b.Content, text));

	static bool Steht(Visual wurzel, string knopf) =>
		Programm.Bild(wurzel).OfType<Button>().Any(b => b.IsEffectivelyVisible && Equals(b.Content, knopf));

	static Button? Kartenknopf(Visual wurzel, string text, int id) =>
		Programm.Bild(wurzel).OfType<Button>().FirstOrDefault(b => b.IsEffectivelyVisible && Equals(b.Content, text)
			&& b.DataContext is Ankuendigung { Id: var eigene } && eigene == id);

	static TextBox? Feld(Visual wurzel, string platzhalter) =>
		Programm.Bild(wurzel).OfType<TextBox>().FirstOrDefault(t => t.IsEffectivelyVisible && t.PlaceholderText == platzhalter);
}
