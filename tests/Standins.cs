using System.Diagnostics;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Oberflaeche;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Xunit.v3;

[assembly: AvaloniaTestApplication(typeof(MibeNix.Tests.Programm))]
[assembly: MibeNix.Tests.Aufgeraeumt]

namespace MibeNix.Tests;

/// <summary>
/// Das Programm, wie Program.BaueApp es baut, nur kopflos: App mit der Lebensdauer eines Desktops, in einer Klasse mit
/// [Handy] der eines Handys; App baut dann in OnFrameworkInitializationCompleted ihre Dienste und ihr Fenster selbst.
/// </summary>
public static class Programm
{
	public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
		.UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true })
		.WithInterFont()
		// Wie SetupWithLifetime: die Lebensdauer steht, bevor App entsteht (danach lässt Avalonia sie nicht mehr setzen).
		// Ohne Start gibt es keine Hauptschleife zu beenden: schlösse ein Test das letzte offene Fenster (die Annahmeabfrage
		// ohne gezeigtes Hauptfenster), hielte Avalonia den Dispatcher an, und der Test bliebe stehen.
		.AfterPlatformServicesSetup(app => typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(app,
			TestContext.Current.TestClass is IXunitTestClass { Class: var klasse } && klasse.IsDefined(typeof(HandyAttribute), false)
				? new Handywirt() : Verfolgt(new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown })));

	/// <summary>Wie Start: die Lebensdauer führt ihre Fenster (Windows), damit Aufgeraeumt sie nach dem Test findet.</summary>
	private static ClassicDesktopStyleApplicationLifetime Verfolgt(ClassicDesktopStyleApplicationLifetime lebensdauer)
	{
		typeof(ClassicDesktopStyleApplicationLifetime).GetMethod("SubscribeGlobalEvents", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(lebensdauer, null);
		return lebensdauer;
	}

	/// <summary>Die Dienste, die App beim Start gebaut hat (App.BaueDienste).</summary>
	public static ServiceProvider Dienste =>
		(ServiceProvider)typeof(App).GetField("_dienste", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Application.Current)!;

	/// <summary>Ein eigener Satz der Dienste von App, für einen Test ohne Oberfläche oder ein zweites Programm.</summary>
	public static ServiceProvider Baue() =>
		(ServiceProvider)typeof(App).GetMethod("BaueDienste", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;

	/// <summary>Zeigt das Hauptfenster, wie ClassicDesktopStyleApplicationLifetime.Start es tut.</summary>
	public static Window Zeige()
	{
		var fenster = ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow!;
		fenster.Show();
		return fenster;
	}

	/// <summary>Wartet, während die Oberfläche weiterläuft, bis die Bedingung gilt (höchstens 10 s); prüfen tut der Test.</summary>
	public static async Task WarteAsync(Func<bool> bis)
	{
		for (var i = 0; i < 500 && !bis(); i++) await Task.Delay(20);
	}

	/// <summary>Die Elemente im Bild des Fensters.</summary>
	public static IEnumerable<Visual> Bild(Visual wurzel) => wurzel.GetVisualDescendants();

	/// <summary>Alle Texte, die im Bild stehen.</summary>
	public static IEnumerable<string> Texte(Visual wurzel) =>
		wurzel.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? "");
}

/// <summary>
/// Nach jedem Test auf der Oberfläche: die Fenster verborgen und ausgeführt, was noch ansteht. Avalonia räumt danach die
/// Schriften weg und führt erst dann aus, was noch wartet; ein Layout, das erst dann käme, fände keine Schrift mehr.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
sealed class AufgeraeumtAttribute : BeforeAfterTestAttribute
{
	public override void After(MethodInfo methode, IXunitTest test)
	{
		if (SynchronizationContext.Current is not AvaloniaSynchronizationContext || Application.Current is null) return;
		var fenster = Application.Current.ApplicationLifetime switch
		{
			IClassicDesktopStyleApplicationLifetime desktop => desktop.Windows.ToList(),
			ISingleViewApplicationLifetime { MainView: { } ansicht } when TopLevel.GetTopLevel(ansicht) is Window handy => [handy],
			_ => [],
		};
		foreach (var f in fenster) f.Hide();
		Dispatcher.UIThread.RunJobs();
		(Application.Current.ApplicationLifetime as IDisposable)?.Dispose(); // löst Verfolgt, sonst führte sie auch die Fenster der späteren Tests
	}
}

/// <summary>Die Tests einer so markierten Klasse starten App unter der Lebensdauer eines Handys.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class HandyAttribute : Attribute;

/// <summary>Der Rahmen eines Handys (wie stubs/handy): eine Ansicht, die App setzt; der Test zeigt sie in einem Fenster.</summary>
sealed class Handywirt : ISingleViewApplicationLifetime
{
	public Control? MainView { get; set; }
}

/// <summary>Ein gestarteter Stand-in (stubs/): gebaut mit den Tests, beendet mit Dispose.</summary>
sealed class Standin : IDisposable
{
	private readonly Process _prozess;
	private readonly StringBuilder _ausgabe = new();
	private readonly TaskCompletionSource _bereit = new(TaskCreationOptions.RunContinuationsAsynchronously);

	private static readonly DirectoryInfo Tests = SucheTests(new DirectoryInfo(AppContext.BaseDirectory));

	private static DirectoryInfo SucheTests(DirectoryInfo ordner) =>
		File.Exists(Path.Combine(ordner.FullName, "MibeNix.Tests.csproj")) ? ordner : SucheTests(ordner.Parent!);

	/// <summary>Ein Ordner unter stubs/.</summary>
	public static string Ordner(string name) => Path.Combine(Tests.Parent!.FullName, "stubs", name);

	/// <summary>Die gebaute Apphost-Datei eines Stand-ins, im selben bin/&lt;Konfiguration&gt;/net10.0 wie die Tests.</summary>
	public static string Programm(string ordner, string name) =>
		Path.Combine(Ordner(ordner), Path.GetRelativePath(Tests.FullName, AppContext.BaseDirectory), name);

	/// <summary>Das Spiel-Stand-in mit dem Szenario des Tests, in einer eigenen Datei im Temp-Ordner.</summary>
	public static Standin Spiel(string szenario, string bereitBei = "Speicher")
	{
		var datei = Path.Combine(Path.GetTempPath(), $"szenario-{Guid.NewGuid():N}.json");
		File.WriteAllText(datei, szenario);
		return new Standin(Programm("spiel", "eurotrucks2"), bereitBei, datei);
	}

	/// <param name="bereitBei">die Zeile der Ausgabe, ab der der Stand-in bereit ist</param>
	public Standin(string programm, string bereitBei, params string[] argumente)
	{
		var start = new ProcessStartInfo(programm)
		{
			RedirectStandardOutput = true, RedirectStandardError = true,
			WorkingDirectory = Path.GetDirectoryName(programm)!,
		};
		foreach (var a in argumente) start.ArgumentList.Add(a);
		_prozess = Process.Start(start)!;
		void Zeile(string? zeile)
		{
			if (zeile is null) return;
			lock (_ausgabe) _ausgabe.AppendLine(zeile);
			if (zeile.Contains(bereitBei)) _bereit.TrySetResult();
		}
		_prozess.OutputDataReceived += (_, e) => Zeile(e.Data);
		_prozess.ErrorDataReceived += (_, e) => Zeile(e.Data);
		_prozess.EnableRaisingEvents = true;
		_prozess.Exited += (_, _) => _bereit.TrySetException(new InvalidOperationException($"{programm} endete:\n{Ausgabe}"));
		_prozess.BeginOutputReadLine();
		_prozess.BeginErrorReadLine();
	}

	public string Ausgabe { get { lock (_ausgabe) return _ausgabe.ToString(); } }
	public Task Bereit => _bereit.Task.WaitAsync(TimeSpan.FromSeconds(30));
	public Task Ende => _prozess.WaitForExitAsync();

	public void Dispose()
	{
		if (!_prozess.HasExited) _prozess.Kill(entireProcessTree: true);
		_prozess.WaitForExit();
		_prozess.Dispose();
	}
}

/// <summary>
/// Der Webdienst-Stand-in auf einem freien Anschluss von 127.0.0.1, mit seiner Saat (stubs/dienst/saat.json).
/// AppConfig liest MIBENIX_API_URL bei jedem Zugriff; deshalb laufen alle Tests mit ihm in einer Sammlung, nacheinander.
/// </summary>
public sealed class Dienststandin : IAsyncLifetime
{
	/// <summary>Die Steam-Kennungen der Saat: Anna Brandt (Inhaberin, Superadmin), Ben Kowalski (Fahrer) und Clara Vogt (Supervisor).</summary>
	public const string Anna = "76561198000000001", Ben = "76561198000000002", Clara = "76561198000000003";

	private Standin? _dienst;

	public async ValueTask InitializeAsync()
	{
		(_dienst, var adresse) = await StarteAsync();
		Environment.SetEnvironmentVariable("MIBENIX_API_URL", adresse);
		Environment.SetEnvironmentVariable("MIBENIX_KARTEN_URL", adresse + "/karte");
		// Die Ablage der Sitzung und die Einstellungen liegen unter XDG_CONFIG_HOME: nicht in der echten.
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("mibenix-").FullName);
	}

	/// <summary>Startet den Webdienst auf einem freien Port, mit der eigenen Saat, wo eine genannt ist; gibt ihn und seine Adresse.</summary>
	internal static async Task<(Standin Dienst, string Adresse)> StarteAsync(params string[] saat)
	{
		var hoerer = new TcpListener(IPAddress.Loopback, 0);
		hoerer.Start();
		var port = ((IPEndPoint)hoerer.LocalEndpoint).Port;
		hoerer.Stop();
		var dienst = new Standin(Standin.Programm("dienst", "dienst"), "Application started", [port.ToString(), .. saat]);
		await dienst.Bereit;
		return (dienst, $"http://127.0.0.1:{port}");
	}

	/// <summary>Meldet den Spieler bei einem eigenen Dienst an, dessen Saat die Sammlung mit dem einen Eintrag trägt, und prüft dort.</summary>
	public static async Task MitSaatAsync(string sammlung, JsonNode eintrag, string spieler, Func<ApiClient, Task> pruefe)
	{
		var saat = JsonNode.Parse(File.ReadAllText(Path.Combine(Standin.Ordner("dienst"), "saat.json")), null,
			new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })!;
		saat["sammlungen"]![sammlung] = new JsonArray(eintrag);
		var datei = Path.Combine(Path.GetTempPath(), $"saat-{Guid.NewGuid():N}.json");
		File.WriteAllText(datei, saat.ToJsonString());
		await MitEigenemDienstAsync(spieler, dienste => pruefe(dienste.GetRequiredService<ApiClient>()), datei);
	}

	/// <summary>Meldet den Spieler bei einem eigenen Dienst an, mit der genannten Saat oder der des Dienstes, und prüft dort.</summary>
	public static async Task MitEigenemDienstAsync(string spieler, Func<ServiceProvider, Task> pruefe, params string[] saat)
	{
		var (dienst, adresse) = await StarteAsync(saat);
		using var _ = dienst;
		var bisher = Environment.GetEnvironmentVariable("MIBENIX_API_URL");
		Environment.SetEnvironmentVariable("MIBENIX_API_URL", adresse);
		try
		{
			using var dienste = Programm.Baue();
			await AnmeldenAsync(dienste, spieler);
			await pruefe(dienste);
		}
		finally
		{
			Environment.SetEnvironmentVariable("MIBENIX_API_URL", bisher);
		}
	}

	/// <summary>Schließt das Ticket mit dem Betreff, das der Spieler dieser Dienste angelegt hat (Ticketregeln.HoechsteOffene).</summary>
	public static async Task SchliesseAsync(IServiceProvider dienste, string betreff)
	{
		var api = dienste.GetRequiredService<ApiClient>();
		await api.TicketSchliessenAsync((await api.TicketsAsync()).Single(t => t.Betreff == betreff).Id);
	}

	/// <summary>
	/// Anna legt eine Rolle mit den Rechten an und gibt sie Ben, das Programm meldet sich als Ben an; geprüft wird mit Annas ApiClient
	/// und der Rolle. Danach finden die anderen Tests Ben wieder als Fahrer und Nordlicht ohne die Rolle.
	/// </summary>
	public static async Task MitBenInRolleAsync(string name, long rechte, Func<ApiClient, RolleRow, Task> pruefe)
	{
		using var anna = Programm.Baue();
		await AnmeldenAsync(anna, Anna);
		var api = anna.GetRequiredService<ApiClient>();
		var rolle = (await api.RolleAnlegenAsync(new RolleAnlegenRequest(name, "#808080", rechte, 2000))).Single(r => r.Name == name);
		var ben = (await api.MitgliederAsync()).Single(m => m.Name == "Ben Kowalski");
		await api.RolleZuweisenAsync(ben.UserId, rolle.Id);
		await AnmeldenAsync(Programm.Dienste, Ben);
		try
		{
			await pruefe(api, rolle);
		}
		finally
		{
			await api.RolleZuweisenAsync(ben.UserId, (await api.RollenAsync()).Single(r => r.Name == "Fahrer").Id);
			await api.RolleLoeschenAsync(rolle.Id);
		}
	}

	/// <summary>Die Dienste eines Programms, dessen ApiClient über api/auth/steam-login angemeldet ist, mit der Kennung, die der Anbieter bestätigt.</summary>
	public async Task<ServiceProvider> AngemeldetAsync(string steamId)
	{
		var dienste = Programm.Baue();
		await AnmeldenAsync(dienste, steamId);
		return dienste;
	}

	/// <summary>Meldet das Programm an wie AnmeldungViewModel: steam-login, die Sitzung an den ApiClient, dann an SessionState.</summary>
	public static async Task AnmeldenAsync(IServiceProvider dienste, string steamId)
	{
		var api = dienste.GetRequiredService<ApiClient>();
		var antwort = await api.SteamLoginAsync(new() { ["openid.claimed_id"] = "https://steamcommunity.com/openid/id/" + steamId });
		var sitzung = new StoredSession(antwort!.UserId, antwort.SessionKey);
		api.UseSession(sitzung);
		var zustand = dienste.GetRequiredService<SessionState>();
		zustand.MerkeSchluessel(sitzung);
		zustand.Set(antwort.User);
	}

	/// <summary>
	/// Ein neuer Nutzer meldet sich bei Programm.Dienste an, richtet sich ein und gründet die Firmen; die Sitzung steht danach
	/// in der zuletzt gegründeten.
	/// </summary>
	public static async Task<ApiClient> GruendeAsync(string steamId, string name, params CreateCompanyRequest[] firmen)
	{
		await AnmeldenAsync(Programm.Dienste, steamId);
		var api = Programm.Dienste.GetRequiredService<ApiClient>();
		await api.CompleteOnboardingAsync(new OnboardingRequest(name, "de", "1"));
		SessionUser? nutzer = null;
		foreach (var firma in firmen) nutzer = await api.FoundCompanyAsync(firma);
		Programm.Dienste.GetRequiredService<SessionState>().Set(nutzer!);
		return api;
	}

	public ValueTask DisposeAsync()
	{
		_dienst?.Dispose();
		return ValueTask.CompletedTask;
	}
}

[CollectionDefinition(Name)]
public sealed class Dienstsammlung : ICollectionFixture<Dienststandin>
{
	public const string Name = "Webdienst";
}
