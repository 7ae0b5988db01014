using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MibeNix.Auftragswache;
using MibeNix.Oberflaeche.Dienste;
using MibeNix.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MibeNix.Tests;

/// <summary>Die Dienste, die ein Test braucht, so eingetragen wie App.BaueDienste und Bereiche/Fahren/Dienste.cs sie eintragen.</summary>
static class Programmdienste
{
	public static ServiceProvider Baue()
	{
		var dienste = new ServiceCollection();
		Webzugang.MitEntpacken(dienste.AddHttpClient("ApiClient"));
		dienste.AddSingleton<ApiClient>();
		dienste.AddSingleton<SessionState>();
		dienste.AddSingleton<SteamLoginFlow>();
		dienste.AddSingleton<Sitzungsablage>();
		dienste.AddTransient<ITakt, Uhrtakt>();
		dienste.AddSingleton<TelemetrieDienst>();
		dienste.AddSingleton<TelemetrieLeser>();
		dienste.AddSingleton<IAuftragsbuch, Auftragsbuch>();
		return dienste.BuildServiceProvider();
	}
}

/// <summary>Der Takt ohne Avalonia (AvaloniaTakt braucht den UI-Thread): ein Schritt nach dem anderen.</summary>
sealed class Uhrtakt : ITakt
{
	private CancellationTokenSource? _halt;

	public void Starte(TimeSpan abstand, Action schritt)
	{
		Stoppe();
		var halt = _halt = new CancellationTokenSource();
		_ = Task.Run(async () =>
		{
			using var uhr = new PeriodicTimer(abstand);
			try { while (await uhr.WaitForNextTickAsync(halt.Token)) schritt(); }
			catch (OperationCanceledException) { }
		});
	}

	public void Stoppe()
	{
		_halt?.Cancel();
		_halt = null;
	}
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
	/// <summary>Die Steam-Kennungen der Saat: Anna Brandt (Inhaberin, Superadmin) und Ben Kowalski (Fahrer).</summary>
	public const string Anna = "76561198000000001", Ben = "76561198000000002";

	private Standin? _dienst;

	public async ValueTask InitializeAsync()
	{
		var hoerer = new TcpListener(IPAddress.Loopback, 0);
		hoerer.Start();
		var port = ((IPEndPoint)hoerer.LocalEndpoint).Port;
		hoerer.Stop();
		_dienst = new Standin(Standin.Programm("dienst", "dienst"), "Application started", port.ToString());
		await _dienst.Bereit;
		Environment.SetEnvironmentVariable("MIBENIX_API_URL", $"http://127.0.0.1:{port}");
		Environment.SetEnvironmentVariable("MIBENIX_KARTEN_URL", $"http://127.0.0.1:{port}/karte");
	}

	/// <summary>Die Dienste eines Programms, dessen ApiClient über api/auth/steam-login angemeldet ist, mit der Kennung, die der Anbieter bestätigt.</summary>
	public async Task<ServiceProvider> AngemeldetAsync(string steamId)
	{
		var dienste = Programmdienste.Baue();
		var api = dienste.GetRequiredService<ApiClient>();
		var antwort = await api.SteamLoginAsync(new() { ["openid.claimed_id"] = "https://steamcommunity.com/openid/id/" + steamId });
		api.UseSession(new StoredSession(antwort!.UserId, antwort.SessionKey));
		return dienste;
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
