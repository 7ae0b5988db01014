using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bereiche.Spedition;
using MibeNix.Services;
using MibeNix.Spedition;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Oberflaeche;

[Collection(Dienstsammlung.Name)]
public class UebertragungTests
{
	/// <summary>Eine eingehende Übertragung zeigt auf der Seite, was mitkommt; Zustimmen fragt nach und sagt dann mit dem gewählten Platz zu.</summary>
	[AvaloniaFact]
	public async Task Eingehende_Uebertragung_wird_nach_Rueckfrage_mit_Platz_zugesagt()
	{
		var dienste = Programm.Baue();
		await Dienststandin.AnmeldenAsync(dienste, Dienststandin.Anna);
		var quelle = new Quelle();
		var modell = new UebertragungViewModel(quelle, dienste.GetRequiredService<SessionState>(), dienste.GetRequiredService<Meldungsdienst>(), () => Task.CompletedTask, true);
		await modell.LadeAsync();
		var fenster = new Window { Width = 1000, Height = 900, Content = new UebertragungsblattAnsicht { DataContext = modell } };
		fenster.Show();

		var eingang = Assert.Single(Programm.Bild(fenster).OfType<UebertragungseingangAnsicht>());
		Assert.Contains("2 Lkw", Programm.Texte(eingang));
		Programm.Bild(eingang).OfType<ComboBox>().Single().SelectedIndex = 0;
		void Klicke(string text)
		{
			var knopf = Programm.Bild(eingang).OfType<Button>().Single(b => Equals(b.Content, text));
			Assert.True(knopf.IsEffectivelyVisible && knopf.IsEffectivelyEnabled, text);
			knopf.Command!.Execute(null);
		}
		Klicke("Zustimmen");
		Assert.Null(quelle.Zusage);
		Klicke("Ja, zustimmen");
		await Programm.WarteAsync(() => quelle.Zusage != null);

		Assert.Equal(new Uebertragungsplatz(77, false, 200), Assert.Single(quelle.Zusage!.Plaetze));
		Assert.Equal("abc", quelle.Zusage.Pruefwert);
	}

	private sealed class Quelle : IUebertragungsquelle
	{
		public Uebertragungszusage? Zusage;

		public Task<Uebertragungsanfrage[]> AnfragenAsync() => Task.FromResult<Uebertragungsanfrage[]>(Zusage != null ? [] :
		[
			new()
			{
				Id = 900, VonId = 3, VonName = "Südwind Spedition", NachId = 1, NachName = "Nordlicht Logistik", Starter = "Carla Süd",
				Verfaellt = DateTime.UtcNow.AddDays(7), Pruefwert = "abc", GehtMit = ["2 Lkw"], WirdGeloescht = ["3 offene Aufträge"],
				BrauchenPlatz = [new Uebertragungsposten(77, "Volvo FH")], Zielstandorte = [new Uebertragungsstandort(200, "Hamburg", "ETS2", 3, 4)],
			}
		]);

		public Task<Uebertragungsanfrage> ZusagenAsync(int id, Uebertragungszusage zusage)
		{
			Zusage = zusage;
			return Task.FromResult(new Uebertragungsanfrage { Id = id });
		}

		public Task<Uebertragungsangebot> AngebotAsync() => throw new NotSupportedException();
		public Task<Uebertragungsziel[]> ZieleAsync(string suche) => throw new NotSupportedException();
		public Task<Uebertragungsanfrage> AnfrageSendenAsync(Uebertragungswunsch wunsch) => throw new NotSupportedException();
		public Task AblehnenAsync(int id) => throw new NotSupportedException();
		public Task ZurueckziehenAsync(int id) => throw new NotSupportedException();
	}
}
