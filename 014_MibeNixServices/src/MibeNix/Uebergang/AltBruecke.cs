using System.IO;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using MibeNix.Contracts;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Uebergang;

/// <summary>
/// Telemetrie-Brücke der Alt-Fassung: meldet den eigenen Fahrstand an den Server und hält
/// die Fahrerliste der Spedition über den Hub aktuell.
/// </summary>
public sealed class AltBruecke : IAsyncDisposable, IDisposable
{
	private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };
	private HubConnection? _hub;
	private AltAnmeldung? _anmeldung;
	private int _speditionId;
	private int _userId;
	private string _letzteMeldung = "";
	private DateTime _letzteSendung = DateTime.MinValue;
	private DateTime _zuletztImSpiel = DateTime.MinValue;
	/// <summary>Der im Nachlauf zurückgehaltene Stand ohne Spiel.</summary>
	private TelemetrieStand? _zurueckgehalten;
	private IReadOnlyList<AltFahrer> _bekannt = Array.Empty<AltFahrer>();
	private bool _getrennt;

	private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

	/// <summary>Spanne, in der ein kurz fehlender Spielname bei laufendem Spiel keine Meldung auslöst.</summary>
	public static readonly TimeSpan Spielnachlauf = TimeSpan.FromSeconds(25);

	public IReadOnlyList<AltFahrer> Bekannt => _bekannt;

	public static string Grundadresse =>
		Environment.GetEnvironmentVariable("HORIZONSTATE_API_URL") ?? "https://api.telemetrie-dienst.example";

	public event Action<IReadOnlyList<AltFahrer>>? FahrerGeaendert;

	public bool Steht => _hub?.State == HubConnectionState.Connected;

	public async Task StarteAsync(int speditionId)
	{
		// On a repeat call, subscribers first get the cached list and then a fresh one. The
		// speditionId passed here is not applied.
		if (_hub is not null)
		{
			FahrerGeaendert?.Invoke(_bekannt);
			await HoleFahrerAsync();
			return;
		}

		_anmeldung = AltSitzung.Lies();
		if (_anmeldung is null) return;
		_speditionId = speditionId;

		_http.BaseAddress = new Uri(Grundadresse);
		_http.DefaultRequestHeaders.Add("X-Session", _anmeldung.Kopfzeile);

		_hub = new HubConnectionBuilder()
			.WithUrl(Grundadresse.TrimEnd('/') + "/hubs/update",
				einstellungen => einstellungen.AccessTokenProvider = () => Task.FromResult<string?>(_anmeldung.Kopfzeile))
			.WithAutomaticReconnect()
			.Build();

		// The event carries no data, so each one triggers a fetch of the whole list.
		_hub.On("LiveStatusChanged", () => HoleFahrerAsync());
		// SignalR group membership belongs to a single connection, so the company is joined again
		// after every reconnect and the list is fetched afresh.
		_hub.Reconnected += async _ =>
		{
			await TritteBeiAsync();
			await HoleFahrerAsync();
		};

		// If the start fails, BeendeAsync sets _getrennt, after which MeldeAsync on this instance
		// never sends again.
		try
		{
			await _hub.StartAsync();
			await TritteBeiAsync();
			await HoleFahrerAsync();
		}
		catch
		{
			// Start gescheitert: die Verbindung wird wieder abgebaut
			await BeendeAsync();
		}
	}

	private async Task TritteBeiAsync()
	{
		if (_hub?.State != HubConnectionState.Connected) return;
		try
		{
			await _hub.InvokeAsync("JoinCompany", _speditionId);
		}
		catch
		{
			// Der Beitritt wird beim nächsten Wiederverbinden erneut versucht
		}
	}

	/// <summary>
	/// Meldet den Fahrstand an den Server. Gesendet wird nur, wenn sich der Abdruck geändert hat
	/// oder das Lebenszeichen fällig ist.
	/// </summary>
	public async Task MeldeAsync(TelemetrieStand stand, int userId, string name, string avatarUrl)
	{
		if (_anmeldung is null || _speditionId <= 0 || _getrennt) return;

		// Läuft die Alt-Fassung selbst, meldet sie ihren Stand selbst
		if (AltTelemetrie.AltfassungLaeuft) return;

		var spiel = stand.Spiel;
		// A non-empty game name refreshes the timestamp. An empty or missing one is skipped only
		// within 25 s of it and while the game process runs; after that it is reported.
		_zurueckgehalten = null;
		if (spiel is not null && spiel.Length > 0) _zuletztImSpiel = DateTime.UtcNow;
		else if (DateTime.UtcNow - _zuletztImSpiel < Spielnachlauf && MibeNix.Services.Spielprozess.Laeuft())
		{
			// Läuft das Spiel noch, wird ein kurz fehlender Spielname innerhalb des Nachlaufs übergangen; kommt das Spiel
			// darin nicht wieder, geht der zurückgehaltene Stand danach hinaus
			_zurueckgehalten = stand;
			_ = Task.Delay(Spielnachlauf).ContinueWith(_ => _zurueckgehalten == stand ? MeldeAsync(stand, userId, name, avatarUrl) : Task.CompletedTask);
			return;
		}

		_userId = userId;
		var auftrag = new
		{
			UserId = userId, CompanyId = _speditionId, Name = name, AvatarUrl = avatarUrl,
			Game = string.IsNullOrEmpty(stand.Spiel) ? "" : stand.Spiel.Contains("American") ? "ATS" : "ETS2",
			SpeedKmh = stand.Tempo, HasJob = stand.AuftragLaeuft, CargoName = stand.Fracht,
			SourceCity = stand.VonStadt, SourceCompany = stand.VonFirma,
			DestCity = stand.NachStadt, DestCompany = stand.NachFirma,
			NavDistKm = stand.RestKm, PlannedKm = stand.GeplantKm,
			WearTotal = stand.VerschleissAerger,
			// Verschleiß des Anhängers nur werten, wo er bekannt ist
			TrailerWear = stand.AnhaengerVerschleissBekannt ? stand.VerschleissAnhaenger : 0f,
			HasTrailer = stand.AnhaengerDran && stand.AnhaengerVerschleissBekannt,
			IsPaused = stand.Zustand == TelemetrieZustand.Pause,
			FuelPct = stand.TankAnteil,
			// Nur im Auftrag: ein leerer Hänger trüge sonst den Schaden der letzten Ladung
			CargoDamage = stand.AuftragLaeuft ? stand.FrachtSchaden : 0f,
		};

		// Unveränderter Abdruck wird erst nach Ablauf des Lebenszeichens erneut gesendet
		var abdruck = Abdruck(auftrag.Game, auftrag.SpeedKmh, auftrag.HasJob, auftrag.CargoName, auftrag.DestCity, auftrag.IsPaused);
		// An unchanged fingerprint is sent again only once the heartbeat interval has passed since
		// the last send.
		if (abdruck == _letzteMeldung && DateTime.UtcNow - _letzteSendung < Services.Fahrtdienst.Lebenszeichen)
			return;
		// Both values are stored before the POST, so a failed send is not repeated until the
		// fingerprint changes or the heartbeat is due.
		_letzteMeldung = abdruck;
		_letzteSendung = DateTime.UtcNow;

		try
		{
			await _http.PostAsJsonAsync("/api/telemetry/status", auftrag, JsonOptions);
		}
		catch
		{
			// Netzaussetzer: die nächste Runde schickt sowieso wieder — still schlucken
		}
	}

	/// <summary>
	/// Speed enters the fingerprint in 5 km/h steps, so small changes don't count as a change: 62
	/// and 64 km/h both give 12, while 65 gives 13. The cast truncates toward zero.
	/// </summary>
	private static string Abdruck(string spiel, float tempo, bool auftrag, string fracht, string ziel, bool pause)
		=> $"{spiel}|{(int)(tempo / 5f)}|{auftrag}|{fracht}|{ziel}|{pause}";

	private async Task HoleFahrerAsync()
	{
		if (_anmeldung is null) return;
		try
		{
			var daten = await _http.GetFromJsonAsync<AltFahrer[]>($"/api/telemetry/company/{_speditionId}", JsonOptions);
			// A JSON null body leaves the previous list in place.
			if (daten is null) return;
			_bekannt = daten;
			FahrerGeaendert?.Invoke(daten);
		}
		catch
		{
			// Die nächste Änderung holt die Liste erneut
		}
	}

	/// <summary>
	/// Trennt schnell: Abmelden und Hub-Stopp laufen parallel, jeder Schritt höchstens 600 ms,
	/// insgesamt wird höchstens 700 ms gewartet.
	/// </summary>
	public async Task TrenneAsync()
	{
		if (_getrennt) return;
		_getrennt = true;
		// The exchange hands the hub to only one of TrenneAsync and Dispose, so it is never
		// stopped twice.
		var ring = Interlocked.Exchange(ref _hub, null);
		// A logout is sent only after a report has set _userId.
		var abmelden = _anmeldung is not null && _userId > 0 ? Abmelden() : Task.CompletedTask;
		var ringZu = ring is not null ? Trennen(ring) : Task.CompletedTask;
		// WaitAsync throws a TimeoutException after 700 ms. The continuation swallows that
		// exception and any fault, so callers never see one, and steps still running carry on in
		// the background.
		await Task.WhenAll([abmelden, ringZu])
			.WaitAsync(TimeSpan.FromMilliseconds(700)).ContinueWith(_ => { }, TaskScheduler.Default);
	}

	private async Task Abmelden()
	{
		try
		{
			using var frist = new CancellationTokenSource(TimeSpan.FromMilliseconds(600));
			await _http.DeleteAsync($"/api/telemetry/status/{_userId}", frist.Token);
		}
		catch
		{
			// Abmelden ist nur ein Versuch
		}
	}

	private static async Task Trennen(HubConnection hub)
	{
		try
		{
			using var frist = new CancellationTokenSource(TimeSpan.FromMilliseconds(600));
			await hub.StopAsync(frist.Token);
		}
		catch
		{
			// Stopp gescheitert: trotzdem freigeben
		}
		try
		{
			await hub.DisposeAsync();
		}
		catch
		{
			// Ebenso
		}
	}

	/// <summary>Der Begriff aus der früheren Fassung bleibt Zugang: alle Rufer nutzen weiter ihn.</summary>
	public Task BeendeAsync() => TrenneAsync();

	public async ValueTask DisposeAsync()
	{
		await BeendeAsync();
		_http.Dispose();
	}

	/// <summary>
	/// Synchrones Freigeben: wartet höchstens zwei Sekunden auf das Schließen des Hubs.
	/// </summary>
	public void Dispose()
	{
		var hub = Interlocked.Exchange(ref _hub, null);
		if (hub is not null)
		{
			try
			{
				// Wait returns false on timeout instead of throwing. No logout is sent here.
				hub.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(2));
			}
			catch
			{
				// Freigabe gescheitert: nichts weiter zu tun
			}
		}
		_http.Dispose();
	}
}

/// <summary>
/// Ein Fahrer der Spedition, wie ihn der Server der Alt-Fassung liefert.
/// </summary>
public sealed class AltFahrer
{
	public int UserId { get; set; }
	public int CompanyId { get; set; }
	public string DisplayName { get; set; } = "";
	public string AvatarUrl { get; set; } = "";
	public string Game { get; set; } = ""; // "ETS2" | "ATS"
	public float SpeedKmh { get; set; }
	public bool HasJob { get; set; }
	public string CargoName { get; set; } = "";
	public string SourceCity { get; set; } = "";
	public string DestCity { get; set; } = "";
	public string SourceCompany { get; set; } = "";
	public string DestCompany { get; set; } = "";
	public float NavDistKm { get; set; }
	public float PlannedKm { get; set; }
	/// <summary>Verschleiß am Lastwagen, 0.0–1.0.</summary>
	public float WearTotal { get; set; }
	/// <summary>Verschleiß am Hänger.</summary>
	public float TrailerWear { get; set; }
	/// <summary>Hängt ein Anhänger dran.</summary>
	public bool HasTrailer { get; set; }
	/// <summary>Spiel pausiert.</summary>
	public bool IsPaused { get; set; }
	/// <summary>Tankstand, 0.0–1.0.</summary>
	public float FuelPct { get; set; }
	/// <summary>Schaden der geladenen Ware, 0.0–1.0.</summary>
	public float CargoDamage { get; set; }
	public DateTime UpdatedAt { get; set; }

	public bool ImSpiel => Game.Length > 0;

	/// <summary>Fahrzeugdaten liegen vor: Anhänger, Tank oder Wagenschaden.</summary>
	public bool FahrzeugDa => HasTrailer || FuelPct > 0f || WearTotal > 0f;

	/// <summary>Wandelt den Fahrer in den Fahrerstand der neuen Fassung.</summary>
	public Contracts.Telemetrie.FahrerStand AlsStand() => new(
		UserId, DisplayName, AvatarUrl,
		ImSpiel ? (IsPaused ? Contracts.Telemetrie.TelemetrieZustand.Pause : Contracts.Telemetrie.TelemetrieZustand.Fahrt) : Contracts.Telemetrie.TelemetrieZustand.Aussen,
		Spielname, (int)Math.Round(SpeedKmh))
	{
		Fracht = HasJob ? CargoName : "",
		VonStadt = HasJob ? SourceCity : "", NachStadt = HasJob ? DestCity : "",
		VonFirma = HasJob ? SourceCompany : "", NachFirma = HasJob ? DestCompany : "",
		GeplantKm = PlannedKm,
		RestKm = NavDistKm,
		Fortschritt = PlannedKm > 0 && NavDistKm >= 0 ? Math.Clamp((PlannedKm - NavDistKm) / PlannedKm, 0f, 1f) : 0f,
		SchadenLkw = WearTotal, SchadenAnhaenger = TrailerWear, AnhaengerBekannt = ImSpiel && FahrzeugDa,
		TankAnteil = FuelPct, TankBekannt = ImSpiel && FahrzeugDa, LkwBekannt = ImSpiel && FahrzeugDa,
		SchadenFracht = CargoDamage, FrachtBekannt = ImSpiel && FahrzeugDa,
	};

	/// <summary>
	/// Any non-empty value other than ATS maps to Euro Truck Simulator 2, and an empty one maps to
	/// null.
	/// </summary>
	private string? Spielname => Game.Equals("ATS", StringComparison.OrdinalIgnoreCase)
		? "American Truck Simulator"
		: ImSpiel ? "Euro Truck Simulator 2" : null;
}

/// <summary>
/// Die Anmeldung der Alt-Fassung (Nutzer und Sitzungsschlüssel), mit der die Brücke sich am
/// Server ausweist.
/// </summary>
public sealed record AltAnmeldung(int UserId, string SessionKey)
{
	/// <summary>
	/// The same value serves as both the X-Session header and the hub access token.
	/// </summary>
	public string Kopfzeile => $"{UserId}:{SessionKey}";
}

/// <summary>
/// Liest die für den Benutzer geschützt abgelegte Anmeldung der Alt-Fassung.
/// </summary>
public static class AltSitzung
{
	private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

	public static string Ablage => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HorizonStateV2", "session.dat");

	public static AltAnmeldung? Lies()
	{
		try
		{
			if (!File.Exists(Ablage)) return null;
			// With CurrentUser scope, only the same Windows user can decrypt the file.
			var klar = System.Security.Cryptography.ProtectedData.Unprotect(File.ReadAllBytes(Ablage), null,
				System.Security.Cryptography.DataProtectionScope.CurrentUser);
			var sitzung = JsonSerializer.Deserialize<AltAnmeldung>(Encoding.UTF8.GetString(klar), JsonOptions);
			// An entry without a positive user or a session key is treated like a missing file.
			// Any read, decryption or parse error also returns null, so StarteAsync does nothing.
			return sitzung is { UserId: > 0, SessionKey.Length: > 0 } ? sitzung : null;
		}
		catch { return null; }
	}
}

/// <summary>
/// Erkennt, ob die Alt-Fassung installiert ist und ob sie gerade läuft.
/// </summary>
public static class AltTelemetrie
{
	/// <summary>Ordner der Alt-Fassung.</summary>
	private static readonly string AltOrdner = Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HorizonStateV2");

	/// <summary>Die Prozesssuche läuft höchstens alle 3 Sekunden.</summary>
	private static readonly TimeSpan Frist = TimeSpan.FromSeconds(3);
	private static DateTime _geprueft = DateTime.MinValue;
	private static bool _laeuft;

	/// <summary>Liegt der Ordner der Alt-Fassung da?</summary>
	public static bool AltfassungPflegtSie => Directory.Exists(AltOrdner);

	/// <summary>
	/// Läuft die Alt-Fassung als Prozess? Das Ergebnis wird für die Frist zwischengespeichert.
	/// </summary>
	public static bool AltfassungLaeuft
	{
		get
		{
			// The process search runs at most once per three seconds, and calls in between get the
			// cached result.
			if (DateTime.UtcNow - _geprueft < Frist) return _laeuft;
			_geprueft = DateTime.UtcNow;
			_laeuft = Suche();
			return _laeuft;
		}
	}

	private static bool Suche()
	{
		try
		{
			var prozesse = System.Diagnostics.Process.GetProcessesByName("HorizonStateV2");
			// Only the count is needed, so the process handles are released straight away.
			foreach (var p in prozesse) p.Dispose();
			return prozesse.Length > 0;
		}
		catch { return false; }
	}
}
