using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Oberflaeche.ViewModels;
using MibeNix.ViewModels;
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
		await Dienststandin.AnmeldenAsync(Programm.Dienste, steamId);
		await Programm.WarteAsync(() => shell.HasCompany);
		shell.OeffneAdminpanelCommand.Execute(null);
		AdminpanelFenster? Panel() => fenster.OwnedWindows.OfType<AdminpanelFenster>().FirstOrDefault();
		await Programm.WarteAsync(() => Panel() is { } panel && Programm.Texte(panel).Contains("Administration"));
		Assert.Equal(offen, shell.ZeigeAdminpanel);
		Assert.Equal(offen, Panel() is { IsVisible: true });
		Panel()?.Close();
	}
}
