using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Diagnose;
using MibeNix.Oberflaeche.Bereiche.Konto.Admin;
using MibeNix.Services;
using MibeNix.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Admin;

[Collection(Dienstsammlung.Name)]
public class EreignisseTests
{
	/// <summary>
	/// Bens Meldung beim Update: die Balken der Ereignislogs sind so hoch wie ihr Balken (die vollste Stunde 100 Pixel, leere 2),
	/// die Ampel "UPDATE" leuchtet gelb, ein Fahrer.
	/// </summary>
	[AvaloniaFact]
	public async Task Stundenbalken_und_Ampelton_stehen_im_Bild()
	{
		using var fahrer = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		await fahrer.GetRequiredService<ApiClient>().MeldeFehlerAsync(new Fehlermeldung("Update", "Einspielen", "Datei gesperrt"));

		var (panel, _) = await AdminlageTests.OeffnePanelAsync(Adminbereich.Ereignisse);

		List<Border> Balken() => [.. Programm.Bild(panel).OfType<Border>().Where(b => b.IsEffectivelyVisible && b.DataContext is Ereignisstunde && !double.IsNaN(b.Height))];
		Ellipse? Punkt() => Programm.Bild(panel).OfType<Ellipse>().FirstOrDefault(e => e.IsEffectivelyVisible && e.DataContext is Ereignisampel { Bereich: "Update" });
		await Programm.WarteAsync(() => Punkt() is not null && Balken().Count == 24 && Balken().All(b => b.Bounds.Height == ((Ereignisstunde)b.DataContext!).Balken));

		var hoehen = Balken().Select(b => b.Bounds.Height).ToList();
		Assert.Equal(24, hoehen.Count);
		Assert.All(Balken(), b => Assert.Equal(((Ereignisstunde)b.DataContext!).Balken, b.Bounds.Height));
		Assert.Equal(100, hoehen.Max());
		Assert.Equal(2, hoehen.Min());
		Assert.True(((Ereignisampel)Punkt()!.DataContext!).IstGelb);
		Assert.Equal(((ISolidColorBrush)panel.FindResource("PsBrushPause")!).Color, ((ISolidColorBrush)Punkt()!.Fill!).Color);
		panel.Close();
	}

	/// <summary>
	/// Ein Moderator öffnet eine Gruppe mit Ursache App: "Gefixt" bleibt zu (Ereigniswissen.DarfGefixt, erst ein Superadmin),
	/// und setzt er sie doch, nennt die Absage den Grund aus Ereigniswissen.Gefixtsperre.
	/// </summary>
	[AvaloniaFact]
	public async Task Moderator_setzt_App_Fehler_nicht_auf_gefixt()
	{
		using var fahrer = Programm.Baue();
		using var team = Programm.Baue();
		using var moderator = Programm.Baue();
		await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Ben);
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Anna);
		await Dienststandin.AnmeldenAsync(moderator, "76561198000000077");
		await team.GetRequiredService<ApiClient>().SystemrolleSetzenAsync(moderator.GetRequiredService<SessionState>().User!.Id, Systemrolle.Moderator);
		var aktion = "Speichern " + Guid.NewGuid().ToString("N")[..6];
		await fahrer.GetRequiredService<ApiClient>().MeldeFehlerAsync(new Fehlermeldung("Fahrt", aktion, "Datei kaputt"));

		var vm = moderator.GetRequiredService<AdminpanelViewModel>();
		await vm.LadeEreignisseCommand.ExecuteAsync(null);
		await vm.OeffneEreignisgruppeCommand.ExecuteAsync(vm.Ereignislage!.Gruppen.Single(g => g.Aktion == aktion));
		Assert.False(vm.Ereignisdetail!.DarfGefixt);
		await vm.MeldeEreignisGefixtCommand.ExecuteAsync(null);
		Assert.Equal(Ereigniswissen.Gefixtsperre("App"), vm.Fehler);
	}
}
