/*
 * Keeps one SignalR connection to the server's /hubs/fahrt endpoint, passes each hub message on as
 * a C# event, and sends telemetry reports through the ApiClient once they pass a Meldeschranke.
 * StarteAsync builds the connection on its first call. It registers the handlers, joins the
 * company group, the second company's driver round and, if a map is open, the map group, then
 * reports presence and asks for the driver list. Later calls only follow a company switch. A close
 * with an error leads to a delayed restart, and an automatic reconnect rejoins the groups and
 * reloads in spaced steps. Positions from the Lageleser are throttled and sent over the hub, and
 * TrenneAsync tears everything down exactly once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Telemetrie;

namespace MibeNix.Services;

/// <summary>
/// Fahrtdienst: meldet den Fahrtstand an den Server und hält den Kanal für die Ereignisse der
/// eigenen Firma. Die Telemetrie-Schranke liegt in <see cref="Meldeschranke"/>.
/// </summary>
public sealed class Fahrtdienst : IAsyncDisposable, IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>Mindestabstand zwischen zwei Fahrerlisten-Abrufen.</summary>
    public static readonly TimeSpan Fahrerabstand = TimeSpan.FromSeconds(5);

    /// <summary>Höchste Pause vor jedem Nachlade-Schritt beim Wiederverbinden.</summary>
    private static readonly TimeSpan Nachladeschritt = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Wie lange nach dem Verlassen des Spiels nicht gemeldet wird, solange der Spielprozess
    /// noch läuft.
    /// </summary>
    public static readonly TimeSpan Spielnachlauf = TimeSpan.FromSeconds(25);

    /// <summary>Lebenszeichen im Meldetakt, aus der <see cref="Meldeschranke"/>.</summary>
    public static readonly TimeSpan Lebenszeichen = Meldeschranke.Lebenszeichen;

    private readonly ApiClient _api;
    private readonly SessionState _sitzung;
    /// <summary>
    /// The current connection. It is null before the first start and after a teardown, and
    /// NeuVerbindenAsync and TrenneWirklichAsync swap it atomically so that only one of them acts
    /// on a given connection.
    /// </summary>
    private HubConnection? _hub;
    /// <summary>
    /// Set by TrenneWirklichAsync and cleared by a new start. While it is set, MeldeAsync and
    /// SendeLage send nothing.
    /// </summary>
    private bool _getrennt;
    private readonly Lageleser _lageleser;

    /// <summary>Die Fahrerliste nach dem letzten Abruf.</summary>
    public IReadOnlyList<Fahrerzeile> Bekannt => _bekannt;
    /// <summary>
    /// HoleAsync replaces this list as a whole, while AufLage and AufGespann change its rows in
    /// place.
    /// </summary>
    private IReadOnlyList<Fahrerzeile> _bekannt = Array.Empty<Fahrerzeile>();

    /// <summary>Die gemeinsame Abrufschranke für die Fahrerliste.</summary>
    private readonly Abrufbuendel _fahrerabruf;
    /// <summary>
    /// Counts open map views. Only the step from 0 to 1 joins the map group, and only the drop back
    /// to 0 leaves it.
    /// </summary>
    private int _karten;

    /// <summary>Ob diese Verbindung der Karte der Firma beigetreten ist.</summary>
    private bool _karteDrin;

    /// <summary>Zeitpunkt der letzten gesendeten Lage (Environment.TickCount64).</summary>
    private long _lageZeit;

    /// <summary>Die Firmengruppe, in der diese Verbindung mithört.</summary>
    private int? _gruppe;

    /// <summary>Die Fahrerrunde der zweiten Firma, in der diese Verbindung steht.</summary>
    private int? _fahrerrunde;

    /// <summary>Belegt, solange noch ausgetreten wird.</summary>
    private Task? _abschied;

    /// <summary>
    /// Used as the retry policy for automatic reconnects. Its Zusatz() is also added to the
    /// 10-second wait in NeuVerbindenAsync.
    /// </summary>
    private readonly Dauerhaft _wiederkehr = new(null);
    /// <summary>
    /// Starting at MinValue means the very first report without a game is never held back, because
    /// UtcNow minus MinValue is far beyond 25 seconds.
    /// </summary>
    private DateTime _zuletztImSpiel = DateTime.MinValue;
    /// <summary>Der im Nachlauf zurückgehaltene Stand ohne Spiel.</summary>
    private TelemetrieStand? _zurueckgehalten;
    private readonly Meldeschranke _schranke = new();
    /// <summary>
    /// Guards _abschied so that concurrent TrenneAsync calls share one teardown task.
    /// </summary>
    private readonly Lock _abschiedsschloss = new();

    public Fahrtdienst(ApiClient api, SessionState sitzung, Lageleser lageleser)
    {
        _api = api;
        _sitzung = sitzung;
        _lageleser = lageleser;
        // Every driver-list fetch, whether from the hub, a restart or a reload step, goes through
        // this gate, which wraps HoleAsync with the 5-second minimum gap.
        _fahrerabruf = new Abrufbuendel(HoleAsync, Fahrerabstand, null, null);
        // Every position change from the Lageleser goes to SendeLage, which throttles it before
        // sending.
        lageleser.LageGeaendert += SendeLage;
        // The lambda reads SpielzeitGeaendert when it is raised, so handlers added after
        // construction still receive the minutes.
        lageleser.SpielzeitGeaendert += minuten => SpielzeitGeaendert?.Invoke(minuten);
    }

    public event Action<int>? SpielzeitGeaendert;

    /// <summary>Die im Spiel verstrichenen Minuten (siehe Lageleser).</summary>
    public int Spielminuten => _lageleser.Spielminuten;

    public event Action<IReadOnlyList<Fahrerzeile>>? FahrerGeaendert;
    public event Action<string, string>? BewerbungEingegangen;
    public event Action? UpdateBereit;
    public event Action? ZaehlerGeaendert;
    public event Action? DispoGeaendert;

    /// <summary>Ein Auftrag wurde hinzugefügt, geändert oder entfernt.</summary>
    public event Action? AnkuendigungGeaendert;

    public event Action? PostfachGeaendert;
    public event Action<int>? Ticketantwort;
    public event Action? TicketGeaendert;
    public event Action? EingangGeaendert;
    public event Action<string>? Rausgeworfen;
    public event Action<string>? HandyAbgemeldet;
    public event Action<string>? Entlassen;
    public event Action? AuftragGeaendert;
    public event Action? RechteGeaendert;
    public event Action<int>? BewerbungsgespraechGeaendert;
    public event Action? BewerbungEntschieden;
    public event Action<int>? PartnergespraechGeaendert;
    public event Action? GeteiltGeaendert;
    public event Action? SpeditionskasseGeaendert;
    public event Action? OverlaystandGeaendert;
    public event Action<int, string, string>? LogoGeaendert;
    public event Action<int, double, double, float, float>? LageGeaendert;
    public event Action<int, double[], string>? GespannGeaendert;

    /// <summary>Ein Kollege meldet Firmen dazu oder ab.</summary>
    public event Action? AnhaengerGeaendert;

    /// <summary>Die Freigabe der Werbebanner wurde geändert.</summary>
    public event Action? WerbungGeaendert;

    /// <summary>Der Kanal steht (erster Start oder Wiederverbindung).</summary>
    public event Action? Verbunden;

    /// <summary>Die freigegebenen Werbebanner der eigenen Spedition.</summary>
    public async Task<IReadOnlyList<MibeNix.Contracts.Finanzen.Werbebanner>> BannerAsync()
    {
        // API, HTTP and cancellation failures yield an empty banner list. Any other exception
        // reaches the caller.
        try { return await _api.WerbebannerAsync(); }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException)
        { return Array.Empty<MibeNix.Contracts.Finanzen.Werbebanner>(); }
    }

    public event Action<int, int>? LichtGeaendert;
    public event Action<int, string>? AufbauGeaendert;

    /// <summary>
    /// Erster Start: die Verbindung öffnen und der Firma beitreten. Steht die Verbindung schon,
    /// folgt sie nur dem Firmenwechsel.
    /// </summary>
    public async Task StarteAsync()
    {
        if (_hub is not null)
        {
            // Repeat path: the connection already exists, so only the company group and the second
            // company's round are moved, and nothing is rebuilt.
            await WechsleGruppeAsync(_sitzung.User?.CompanyId);
            await FolgeZweiterFirmaAsync();
            // Raises the cached list right away, so new listeners have data before the throttled
            // fetch returns.
            FahrerGeaendert?.Invoke(_bekannt);
            await _fahrerabruf.FordereAn();
            return;
        }

        int? spedition = _sitzung.User?.CompanyId;
        string? sitzung = _sitzung.Sitzungsschluessel;
        // Without a session key no connection is built, and the method returns quietly.
        if (sitzung is null) return;
        // These flags belong to the previous connection and are cleared so the joins below are
        // actually sent again.
        _fahrerrunde = null;
        _karteDrin = false;
        _getrennt = false;
        lock (_abschiedsschloss) _abschied = null;
        _hub = new HubConnectionBuilder()
            .WithUrl(AppConfig.ApiBaseUrl.TrimEnd('/') + "/hubs/fahrt", einstellungen =>
            {
                // The key is captured once, so this connection keeps sending the same token until
                // a new one is built.
                einstellungen.AccessTokenProvider = () => Task.FromResult<string?>(sitzung);
            })
            .WithAutomaticReconnect(_wiederkehr)
            .Build();
        // Captured so that the Closed and Reconnected handlers and the reload act only on this
        // connection, even after _hub has been replaced.
        HubConnection leitung = _hub;

        // The server only signals a change and sends no data; the list is fetched again through
        // the gate.
        _hub.On("FahrerGeaendert",
            () => _fahrerabruf.FordereAn());

        _hub.On<string, string>("BewerbungEingegangen", (bewerber, nachricht) => BewerbungEingegangen?.Invoke(bewerber, nachricht));
        _hub.On("UpdateBereit", () => UpdateBereit?.Invoke());
        _hub.On("ZaehlerGeaendert", () => ZaehlerGeaendert?.Invoke());
        _hub.On("DispoGeaendert", () => DispoGeaendert?.Invoke());
        _hub.On("AnkuendigungGeaendert", () => AnkuendigungGeaendert?.Invoke());
        _hub.On("PostfachGeaendert", () => PostfachGeaendert?.Invoke());
        _hub.On<int>("Ticketantwort", id => Ticketantwort?.Invoke(id));
        // A ticket change also counts as an inbox change, so both events are raised.
        _hub.On("TicketGeaendert", () => { TicketGeaendert?.Invoke(); EingangGeaendert?.Invoke(); });
        _hub.On("EingangGeaendert", () => EingangGeaendert?.Invoke());
        _hub.On<string>("Rausgeworfen", grund => Rausgeworfen?.Invoke(grund));
        _hub.On<string>("HandyAbgemeldet", grund => HandyAbgemeldet?.Invoke(grund));
        _hub.On<string>("Entlassen", grund => Entlassen?.Invoke(grund));
        _hub.On("AuftragGeaendert", () => AuftragGeaendert?.Invoke());
        _hub.On("RechteGeaendert", () => RechteGeaendert?.Invoke());
        _hub.On<int>("BewerbungsgespraechGeaendert", bewerbung => BewerbungsgespraechGeaendert?.Invoke(bewerbung));
        _hub.On("BewerbungEntschieden", () => BewerbungEntschieden?.Invoke());
        _hub.On<int>("PartnergespraechGeaendert", partnerschaft => PartnergespraechGeaendert?.Invoke(partnerschaft));
        _hub.On("GeteiltGeaendert", () => GeteiltGeaendert?.Invoke());
        _hub.On("SpeditionskasseGeaendert", () => SpeditionskasseGeaendert?.Invoke());
        _hub.On("OverlaystandGeaendert", () => OverlaystandGeaendert?.Invoke());
        _hub.On("AnhaengerGeaendert", () => AnhaengerGeaendert?.Invoke());
        _hub.On("WerbungGeaendert", () => WerbungGeaendert?.Invoke());
        _hub.On<int, string, string>("LogoGeaendert", (firma, logo, alt) => LogoGeaendert?.Invoke(firma, logo, alt));
        _hub.On<int, double, double, float, float>("Lage", AufLage);
        _hub.On<int, double[], string>("Gespann", AufGespann);
        // Light and body values are normalized by the shared rules before listeners see them.
        _hub.On<int, int>("Licht", (userId, licht) => LichtGeaendert?.Invoke(userId, Livekartenregeln.Licht(licht)));
        _hub.On<int, string>("Aufbau", (userId, aufbau) => AufbauGeaendert?.Invoke(userId, Aufbauregeln.Liste(aufbau)));

        // Nur ein Abbruch mit Fehler führt zum Neuanlauf; ein gewolltes Schließen nicht.
        _hub.Closed += async fehler =>
        {
            if (fehler == null) return;
            await NeuVerbindenAsync(leitung);
        };
        _hub.Reconnected += async _ =>
        {
            // After a reconnect the groups are joined again. _fahrerrunde and _karteDrin are
            // cleared first so that FolgeZweiterFirmaAsync and TritteKarteBeiAsync do not skip the
            // join as already done.
            await TritteBeiAsync(_sitzung.User?.CompanyId);
            _fahrerrunde = null;
            await FolgeZweiterFirmaAsync();
            _karteDrin = false;
            if (_karten > 0) await TritteKarteBeiAsync();
            await LadeNachAsync(leitung);
        };

        try
        {
            // The order matters: every join needs a connected hub, and Verbunden is raised only
            // after presence has been reported and the list has been requested.
            await _hub.StartAsync();
            await TritteBeiAsync(spedition);
            await FolgeZweiterFirmaAsync();
            // Ein Neuanlauf in einer offenen Karte zählt mit.
            if (_karten > 0) await TritteKarteBeiAsync();
            await MeldeAnwesendAsync();
            await _fahrerabruf.FordereAn();
            Verbunden?.Invoke();
        }
        catch { _ = NeuVerbindenAsync(leitung); }
    }

    private async Task NeuVerbindenAsync(HubConnection leitung)
    {
        // Waits 10 seconds plus the policy's extra time before trying again.
        await Task.Delay(TimeSpan.FromSeconds(10) + _wiederkehr.Zusatz());
        // Clears _hub only if it still holds this connection. If TrenneAsync or another restart
        // has already taken it, nothing happens, and a torn-down service does not restart.
        if (Interlocked.CompareExchange(ref _hub, null, leitung) != leitung) return;
        try
        {
            await leitung.DisposeAsync();
            // With _hub now null, StarteAsync takes the full first-start path.
            await StarteAsync();
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException) { }
    }

    /// <summary>
    /// Lädt nach einer Wiederverbindung schrittweise nach, jeweils nach einer zufälligen Pause,
    /// damit nicht alle Rechner gleichzeitig abrufen.
    /// </summary>
    private async Task LadeNachAsync(HubConnection leitung)
    {
        // The steps run in this order: the fetch comes first, then the events that make listeners
        // reload their own data.
        Action[] schritte =
        {
            () => _fahrerabruf.FordereAn(),
            () => Verbunden?.Invoke(),
            () => UpdateBereit?.Invoke(),
            () => ZaehlerGeaendert?.Invoke(),
            () => AnkuendigungGeaendert?.Invoke(),
            () => PostfachGeaendert?.Invoke(),
            () => DispoGeaendert?.Invoke(),
        };
        foreach (Action schritt in schritte)
        {
            // Each step waits a random 0 to 2 seconds, so the seven steps take at most about 14
            // seconds in total.
            await Task.Delay(Nachladeschritt * Random.Shared.NextDouble());
            // Stops the reload as soon as the connection has been replaced or is no longer
            // connected.
            if (_hub != leitung || leitung.State != HubConnectionState.Connected) return;
            schritt();
        }
    }

    /// <summary>
    /// Presence is sent as a no-game state through MeldeAsync, so it goes through the same company,
    /// hold-back and gate checks as any other report.
    /// </summary>
    public Task MeldeAnwesendAsync()
        => MeldeAsync(new TelemetrieStand(TelemetrieZustand.KeinSpiel, null, 0));

    private async Task TritteBeiAsync(int? spedition)
    {
        // Without a company or a connected hub nothing is sent, and _gruppe keeps its old value.
        if (spedition is not { } firma
            || _hub is not { State: HubConnectionState.Connected }) return;
        try
        {
            await _hub.InvokeAsync("TritteBei", firma);
            // _gruppe is recorded only after the server has accepted the join. A failed join
            // leaves it unchanged.
            _gruppe = firma;
        }
        catch { }
    }

    /// <summary>
    /// Exists only for users who may switch. If the current company is not the Spedition, the
    /// second company is the Spedition, otherwise the Busunternehmen. Example: CompanyId 7 and
    /// SpeditionId 3 give 3, while CompanyId 3, SpeditionId 3 and BusunternehmenId 9 give 9.
    /// </summary>
    private int? ZweiteFirma
    {
        get
        {
            SessionUser? nutzer = _sitzung.User;
            if (nutzer is null || !nutzer.KannUmschalten) return null;
            return nutzer.CompanyId != nutzer.SpeditionId ? nutzer.SpeditionId : nutzer.BusunternehmenId;
        }
    }

    private async Task FolgeZweiterFirmaAsync()
    {
        int? zweite = ZweiteFirma;
        // Nothing to do if the current round already matches, including when both are null.
        if (_fahrerrunde == zweite
            || _hub is not { State: HubConnectionState.Connected }) return;
        try
        {
            if (_fahrerrunde is { } alt)
                await _hub.InvokeAsync("TritteFahrerrundeAus", alt);
            // Cleared between leaving and joining, so a failed join leaves null and the next call
            // tries again.
            _fahrerrunde = null;
            if (zweite is not { } neu) return;
            await _hub.InvokeAsync("TritteFahrerrundeBei", neu);
            _fahrerrunde = neu;
        }
        catch (Exception ex) when (ex is HubException or InvalidOperationException
            or HttpRequestException or TaskCanceledException)
        { _fahrerrunde = null; }
    }

    /// <summary>
    /// Moves group membership from the current company to the new one and reopens the map group if
    /// a map view is still open.
    /// </summary>
    private async Task WechsleGruppeAsync(int? neu)
    {
        if (_gruppe == neu
            || _hub is not { State: HubConnectionState.Connected }) return;
        if (_gruppe is { } alt)
        {
            try
            {
                await _hub.InvokeAsync("TritteAus", alt);
                // The map group of the old company is left too, since map joins always use the
                // current company.
                if (_karteDrin) await _hub.InvokeAsync("KarteZu", alt);
            }
            catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException)
            { return; }
        }
        _gruppe = null;
        _karteDrin = false;
        await TritteBeiAsync(neu);
        if (_karten > 0) await TritteKarteBeiAsync();
    }

    public async Task KarteOffenAsync()
    {
        if (Interlocked.Increment(ref _karten) == 1)
            await TritteKarteBeiAsync();
    }

    public async Task KarteZuAsync()
    {
        // Two opens bring the counter to 2. The first close drops it to 1 and returns; the second
        // drops it to 0 and goes on to leave.
        if (Interlocked.Decrement(ref _karten) > 0) return;
        // Der Zähler darf nicht unter null bleiben, sonst fällt das nächste Öffnen nicht auf die Eins.
        Interlocked.Exchange(ref _karten, 0);
        if (!_karteDrin) return;
        // KarteZu is sent for the current company, the same one TritteKarteBeiAsync joined.
        if (_sitzung.User?.CompanyId is not { } c
            || _hub is not { State: HubConnectionState.Connected }) return;
        try { await _hub.InvokeAsync("KarteZu", c); _karteDrin = false; }
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException)
        { _karteDrin = _hub is { State: HubConnectionState.Connected }; }
    }

    private async Task TritteKarteBeiAsync()
    {
        // Prevents a second KarteOffen for the same membership.
        if (_karteDrin) return;
        if (_sitzung.User?.CompanyId is not { } c
            || _hub is not { State: HubConnectionState.Connected }) return;
        try { await _hub.InvokeAsync("KarteOffen", c); _karteDrin = true; }
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException)
        { _karteDrin = false; }
    }

    private void AufLage(int userId, double x, double z, float richtung, float tempo)
    {
        // A linear search by user id. Updating the row in place keeps Bekannt current without a
        // new fetch, and the event is raised even for users not in the list.
        if (_bekannt.FirstOrDefault(eintrag => eintrag.UserId == userId) is { } zeile)
        {
            zeile.WeltX = x;
            zeile.WeltZ = z;
            zeile.Richtung = richtung;
            zeile.SpeedKmh = tempo;
        }
        LageGeaendert?.Invoke(userId, x, z, richtung, tempo);
    }

    private void AufGespann(int userId, double[] teile, string kette)
    {
        // Parts and chain are normalized once, then both stored and forwarded.
        double[] gespann = Livekartenregeln.Gespann(teile);
        string bereinigt = Livekartenregeln.Kette(kette);
        if (_bekannt.FirstOrDefault(eintrag => eintrag.UserId == userId) is { } zeile)
        {
            zeile.Anhaengerteile = gespann;
            zeile.Kette = bereinigt;
        }
        GespannGeaendert?.Invoke(userId, gespann, bereinigt);
    }

    private void SendeLage(double x, double z, float richtung, float tempo)
    {
        if (_getrennt || _sitzung.User?.CompanyId is null) return;

        HubConnection? leitung = _hub;
        if (leitung is not { State: HubConnectionState.Connected }) return;
        long jetzt = Environment.TickCount64;
        // Throttles on milliseconds from TickCount64. With a gap of 1000 ms and a last send at 10
        // 000, a position at 10 600 is dropped and one at 11 000 is sent.
        if (jetzt - _lageZeit < (long)Livekartenregeln.Lageabstand.TotalMilliseconds) return;
        // The time is taken before the send finishes, so positions arriving while a send is in
        // flight are dropped too.
        _lageZeit = jetzt;
        // The send is not awaited, so the Lageleser event handler never blocks on the network.
        _ = SendeLageAsync(leitung, x, z, richtung, tempo);
    }

    private async Task SendeLageAsync(HubConnection leitung, double x, double z, float richtung, float tempo)
    {
        try
        {
            // Trailer, chain, light and body are read from the Lageleser when the send starts, not
            // from the call's arguments.
            await leitung.SendAsync("LageMitAufbau", x, z, richtung, tempo, _lageleser.Gespann, _lageleser.Kette,
                _lageleser.Licht, _lageleser.Aufbau);
        }
        // Beim nächsten Stand erneut senden.
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException
            or TaskCanceledException or System.IO.IOException)
        { _lageZeit = 0; }
    }

    /// <summary>Mithören in einer gerade offenen Admin-Runde.</summary>
    public async Task TritteSpeditionsadminBeiAsync(int companyId)
    {
        // Failures are swallowed, and calling without a connection does nothing.
        if (_hub is not { State: HubConnectionState.Connected }) return;
        try { await _hub.InvokeAsync("TritteAdminBei", companyId); }
        catch { }
    }

    /// <summary>Das Mithören in dieser Runde verlassen.</summary>
    public async Task TritteSpeditionsadminAusAsync(int companyId)
    {
        if (_hub is not { State: HubConnectionState.Connected }) return;
        try { await _hub.InvokeAsync("TritteAdminAus", companyId); }
        catch { }
    }

    public async Task MeldeAsync(TelemetrieStand stand)
    {
        // Ohne Firma wird nichts gemeldet.
        if (_getrennt || _sitzung.User?.CompanyId is null) return;
        // Reports with no game are held back for 25 seconds after the last game report while the
        // game process still runs, so a short gap in telemetry does not reach the server as
        // leaving the game; when the game does not come back within them, the held-back report goes out.
        _zurueckgehalten = null;
        if (!string.IsNullOrEmpty(stand.Spiel)) _zuletztImSpiel = DateTime.UtcNow;
        else if (DateTime.UtcNow - _zuletztImSpiel < Spielnachlauf && Spielprozess.Laeuft())
        {
            _zurueckgehalten = stand;
            // When it runs, at least 25 seconds have passed since _zuletztImSpiel, so the repeated
            // call is not held back again.
            _ = Task.Delay(Spielnachlauf).ContinueWith(_ => _zurueckgehalten == stand ? MeldeAsync(stand) : Task.CompletedTask);
            return;
        }
        // Any game name containing "American" reports as ATS, every other name as ETS2; a null or
        // empty game reports as an empty string.
        string spiel = string.IsNullOrEmpty(stand.Spiel) ? "" : stand.Spiel.Contains("American") ? "ATS" : "ETS2";
        float kmh = stand.Tempo;
        bool auftragLaeuft = stand.AuftragLaeuft;
        string fracht = stand.Fracht;
        float gewicht = stand.FrachtKg;
        string von = stand.VonStadt;
        string vonFirma = stand.VonFirma;
        string nach = stand.NachStadt;
        string nachFirma = stand.NachFirma;
        float restKm = stand.RestKm;
        float geplantKm = stand.GeplantKm;
        float aergerNach = stand.VerschleissAerger;
        // Trailer wear counts only when the reader knows it, otherwise 0.
        float anhaengerVerschleiss = stand.AnhaengerVerschleissBekannt
            ? stand.VerschleissAnhaenger : 0f;
        float tankAnteil = stand.TankAnteil;
        // Ohne Auftrag kein Frachtschaden.
        float schaden = stand.AuftragLaeuft ? stand.FrachtSchaden : 0f;
        // Das Menü hält das Spiel an wie die Pause (der Leser gibt den Pausenschalter des Spiels als Menue).
        bool pausiert = stand.Zustand is TelemetrieZustand.Pausiert or TelemetrieZustand.Menue;
        bool hatLkw = stand.HatFahrzeug;
        string lkwMarke = stand.LkwMarke;
        string lkwName = stand.LkwName;
        // A trailer counts as attached only if its wear is also known.
        bool anhaenger = stand.AnhaengerDran && stand.AnhaengerVerschleissBekannt;
        // Außerhalb eines Spiels kein Spielmodus.
        string spielmodus = !string.IsNullOrEmpty(stand.Spiel) ? Spielmodus.Ermitteln(true) : "";
        // Both coordinates are sent together or both become null, depending on whether OrtTaugt
        // accepts the pair.
        double? x = Livekartenregeln.OrtTaugt(stand.WeltX, stand.WeltZ) ? stand.WeltX : null;
        double? z = Livekartenregeln.OrtTaugt(stand.WeltX, stand.WeltZ) ? stand.WeltZ : null;

        var meldung = new
        {
            Game = spiel,
            SpeedKmh = kmh,
            HasJob = auftragLaeuft,
            CargoName = fracht,
            CargoMass = gewicht,
            SourceCity = von,
            SourceCompany = vonFirma,
            DestCity = nach,
            DestCompany = nachFirma,
            RestKm = restKm,
            GeplantKm = geplantKm,
            Verschleiss = aergerNach,
            AnhaengerVerschleiss = anhaengerVerschleiss,
            Tank = tankAnteil,
            CargoDamage = schaden,
            IsPaused = pausiert,
            HasTruck = hatLkw,
            LkwMarke = lkwMarke,
            LkwName = lkwName,
            HasTrailer = anhaenger,
            Modus = spielmodus,
            X = x,
            Z = z,
            Richtung = stand.Richtung,
            Kette = _lageleser.Kette,
            Anhaengerteile = _lageleser.Gespann,
            Busfahrzeug = stand.Buslinie,
            ImBus = stand.ImBus,
            NaechsterHalt = stand.NaechsterHalt,
            Fahrgaeste = stand.FahrgaesteAnBord,
            Verspaetung = stand.LetzteVerspaetung,
        };
        // The key holds only the fields whose change should count as a new state. Speed and
        // position go to the gate separately, and wear, fuel and distance stay out of the key.
        string meldeschluessel = $"{meldung.Game}|{meldung.HasJob}|{meldung.CargoName}|{meldung.DestCity}|{meldung.NaechsterHalt}|{meldung.Fahrgaeste}|{meldung.Verspaetung}|{meldung.IsPaused}|{meldung.HasTruck}|{meldung.Modus}|{meldung.Kette}|{meldung.Anhaengerteile.Length}|{meldung.Busfahrzeug}|{meldung.LkwMarke}|{meldung.LkwName}";
        // Speed is cut to an int before the gate sees it, so 87.9 becomes 87.
        if (!_schranke.Melden(meldeschluessel, (int)meldung.SpeedKmh, DateTime.UtcNow, stand.WeltX, stand.WeltZ)) return;
        // A failed report is lost. Nothing retries it except the next report.
        try { await _api.MeldeFahrtAsync(meldung); }
        catch { }
    }

    private async Task HoleAsync()
    {
        // After a teardown or before the first start, no list is fetched.
        if (_hub is null) return;
        try
        {
            Fahrerzeile[] liste = await _api.FahrerAsync();
            // The whole list is replaced, so rows changed by AufLage give way to the server's
            // data.
            _bekannt = liste;
            FahrerGeaendert?.Invoke(liste);
        }
        catch { }
    }

    public Task TrenneAsync()
    {
        // The first call creates the teardown task, and every later call returns that same task,
        // even after it has finished. Only a new StarteAsync clears it.
        lock (_abschiedsschloss) return _abschied ??= TrenneWirklichAsync();
    }

    private async Task TrenneWirklichAsync()
    {
        // Set before anything is awaited, so reports and positions stop at once.
        _getrennt = true;
        // Taking the connection first makes the CompareExchange in NeuVerbindenAsync fail, so no
        // restart follows the teardown.
        HubConnection? hub = Interlocked.Exchange(ref _hub, null);
        // The sign-off is sent even when no connection exists, and its failure is ignored.
        try { await _api.MeldeAbAsync(); } catch { }
        if (hub is null) return;
        try
        {
            using CancellationTokenSource frist = new(TimeSpan.FromMilliseconds(600));
            // Stopping is bounded to 600 ms, and disposal below still runs after a timeout.
            await hub.StopAsync(frist.Token);
        }
        catch { }
        try { await hub.DisposeAsync(); } catch { }
    }

    /// <summary>
    /// The async path runs the full teardown, including the sign-off, and shares its task with
    /// TrenneAsync.
    /// </summary>
    public async ValueTask DisposeAsync() => await TrenneAsync();

    /// <summary>Synchroner Abbruch; wartet höchstens eine Sekunde auf das Schließen der Verbindung.</summary>
    public void Dispose()
    {
        // Disposes only the connection: it sends no sign-off to the server and does not set
        // _getrennt; a report held back in the Nachlauf no longer goes out.
        _zurueckgehalten = null;
        HubConnection? hub = Interlocked.Exchange(ref _hub, null);
        // Waits at most one second. A timeout does not throw, and failures during disposal are
        // swallowed.
        try { if (hub is not null) hub.DisposeAsync().AsTask().Wait(TimeSpan.FromSeconds(1)); }
        catch { }
    }
}
