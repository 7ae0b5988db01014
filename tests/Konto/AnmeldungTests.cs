using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche.Bereiche.Konto;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests.Konto;

[Collection(Dienstsammlung.Name)]
public class AnmeldungTests
{
	[Fact]
	public async Task Anmeldung_mit_Steam_bleibt_ueber_einen_Neustart()
	{
		var ct = TestContext.Current.CancellationToken;
		var (pfad, konfig) = (Environment.GetEnvironmentVariable("PATH"), Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"));
		// Die Ablage liegt unter ApplicationData, auf Linux XDG_CONFIG_HOME: nicht in der echten.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("mibenix-").FullName);
		// SteamLoginFlow öffnet die Zwischenseite mit dem Öffner des Systems: xdg-open aus stubs/anmeldung.
		Environment.SetEnvironmentVariable("PATH", Standin.Ordner("anmeldung") + ":" + pfad);
		try
		{
			int nutzer;
			// Wie AnmeldungViewModel.AnmeldenAsync: Nachweis, steam-login, ablegen.
			using (var dienste = Programm.Baue())
			{
				var nachweis = await dienste.GetRequiredService<SteamLoginFlow>().CaptureAsync(ct);
				Assert.NotNull(nachweis);
				var antwort = await dienste.GetRequiredService<ApiClient>().SteamLoginAsync(nachweis, ct);
				Assert.Equal("Anna Brandt", antwort!.User.DisplayName);
				dienste.GetRequiredService<Sitzungsablage>().Speichere(new StoredSession(antwort.UserId, antwort.SessionKey));
				nutzer = antwort.UserId;
			}

			// Der Neustart, wie ShellViewModel ihn beginnt: Ablage lesen, Sitzung geben, fortsetzen.
			using var neu = Programm.Baue();
			var api = neu.GetRequiredService<ApiClient>();
			api.UseSession(neu.GetRequiredService<Sitzungsablage>().Lade());
			Assert.True(api.HasSession);
			Assert.Equal(nutzer, (await api.ResumeSessionAsync(ct))!.Id);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", pfad);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", konfig);
		}
	}

	/// <summary>Während der Wartung, die Clara (Supervisor) startet, zeigt Bens Anmeldung den Text für die Fahrer; Clara kommt als Team rein.</summary>
	[Fact]
	public async Task Waehrend_der_Wartung_kommt_nur_das_Team_rein()
	{
		using var team = Programm.Baue();
		await Dienststandin.AnmeldenAsync(team, Dienststandin.Clara);
		var api = team.GetRequiredService<ApiClient>();
		await api.WartungSetzenAsync(new Wartungswunsch(true, "Der Server bekommt ein Update."), TestContext.Current.CancellationToken);
		var (pfad, kennung) = (Environment.GetEnvironmentVariable("PATH"), Environment.GetEnvironmentVariable("MIBENIX_STEAM_ID"));
		Environment.SetEnvironmentVariable("PATH", Standin.Ordner("anmeldung") + ":" + pfad);
		Environment.SetEnvironmentVariable("MIBENIX_STEAM_ID", Dienststandin.Ben);
		try
		{
			using var fahrer = Programm.Baue();
			var anmeldung = fahrer.GetRequiredService<AnmeldungViewModel>();
			await anmeldung.AnmeldenCommand.ExecuteAsync(null);
			Assert.Equal(("Der Server bekommt ein Update.", null), (anmeldung.Fehler, fahrer.GetRequiredService<SessionState>().User));
			await Dienststandin.AnmeldenAsync(fahrer, Dienststandin.Clara);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", pfad);
			Environment.SetEnvironmentVariable("MIBENIX_STEAM_ID", kennung);
			await api.WartungSetzenAsync(new Wartungswunsch(false, "Update fertig"), TestContext.Current.CancellationToken);
		}
	}

	/// <summary>Eine Rückkehr, die nicht zu dieser Anmeldung gehört, endet ohne Nachweis.</summary>
	[Theory]
	[InlineData("state")]
	[InlineData("ruecksprung")]
	[InlineData("ruecksprungstate")]
	public async Task Fremde_Rueckkehr_meldet_nicht_an(string verfaelscht)
	{
		var ct = TestContext.Current.CancellationToken;
		using var http = new HttpClient(new HttpClientHandler { UseProxy = false });
		var nachweis = await new SteamLoginFlow().CaptureAsync(ct, start => _ = Task.Run(async () =>
		{
			var seite = await http.GetStringAsync(start, ct);
			var steam = new Uri(WebUtility.HtmlDecode(Regex.Match(seite, "href=\"([^\"]+)\"").Groups[1].Value));
			var rueck = HttpUtility.ParseQueryString(steam.Query)["openid.return_to"]!;
			var state = HttpUtility.ParseQueryString(new Uri(rueck).Query)["state"]!;
			var fremd = new string('0', state.Length);
			var (aufruf, inDerAntwort) = verfaelscht switch
			{
				"state" => (rueck.Replace(state, fremd), rueck),
				"ruecksprung" => (rueck, rueck.Replace("127.0.0.1", "localhost")),
				_ => (rueck, rueck.Replace(state, fremd)),
			};
			await http.GetStringAsync(aufruf + "&openid.mode=id_res&openid.return_to=" + Uri.EscapeDataString(inDerAntwort), ct);
		}, ct));
		Assert.Null(nachweis);
	}
}
