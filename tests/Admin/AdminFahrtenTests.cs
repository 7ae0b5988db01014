using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.ViewModels;
using Xunit;

namespace MibeNix.Tests.Admin;

[Collection(Dienstsammlung.Name)]
public class AdminFahrtenTests
{
	/// <summary>
	/// Der Fahrtenbereich zeigt beim Öffnen die Fahrten und die gewählte als Akte; "Richtigstellen" klappt das Formular
	/// mit ihren Werten auf, Speichern ändert die Fracht der Fahrt.
	/// </summary>
	[AvaloniaFact]
	public async Task Fahrt_wird_richtiggestellt()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.HasCompany);
		shell.OeffneAdminpanelCommand.Execute(null);
		await Programm.WarteAsync(() => fenster.OwnedWindows.OfType<AdminpanelFenster>().Any());
		var panel = fenster.OwnedWindows.OfType<AdminpanelFenster>().First();
		var vm = (AdminpanelViewModel)panel.DataContext!;
		vm.Bereich = Adminbereich.Fahrten;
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

	static IEnumerable<string?> Sichtbar(Visual wurzel) =>
		Programm.Bild(wurzel).OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text);

	static Button Knopf(Visual wurzel, string text) =>
		Programm.Bild(wurzel).OfType<Button>().First(b => b.IsEffectivelyVisible && Equals(b.Content, text));

	static TextBox? Feld(Visual wurzel, string platzhalter) =>
		Programm.Bild(wurzel).OfType<TextBox>().FirstOrDefault(t => t.IsEffectivelyVisible && t.PlaceholderText == platzhalter);
}
