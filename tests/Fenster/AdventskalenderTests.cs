using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.Oberflaeche.Views;
using Xunit;

namespace MibeNix.Tests.Fenster;

[Collection(Dienstsammlung.Name)]
public class AdventskalenderTests
{
	/// <summary>Der Adventskalender aus dem Menü zeigt seine 24 Türchen, kein leerer Schleier liegt darüber; Escape schließt ihn.</summary>
	[AvaloniaFact]
	public async Task Kalender_zeigt_seine_Tuerchen()
	{
		var fenster = Programm.Zeige();
		var shell = (ShellViewModel)fenster.DataContext!;
		await Dienststandin.AnmeldenAsync(Programm.Dienste, Dienststandin.Anna);
		await Programm.WarteAsync(() => shell.HasCompany);
		shell.OeffneAdventskalenderCommand.Execute(null);
		Adventskalenderfenster? Kalender() => fenster.OwnedWindows.OfType<Adventskalenderfenster>().FirstOrDefault();
		int Tueren() => Programm.Bild(Kalender()!).OfType<Button>().Count(b => b.Classes.Contains("tuer") && b.IsEffectivelyVisible);
		await Programm.WarteAsync(() => Kalender() is not null && Tueren() == 24);
		var kalender = Kalender()!;

		Assert.Equal(24, Tueren());
		Assert.DoesNotContain(Programm.Bild(kalender).OfType<Panel>(), p => p.Classes.Contains("schleier") && p.IsEffectivelyVisible);
		kalender.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Escape });
		await Programm.WarteAsync(() => Kalender() is null);
		Assert.Null(Kalender());
	}
}
