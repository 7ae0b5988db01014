/*
 * Wraps the service's REST endpoints for sign-in, finances, trip reports, tickets, requests,
 * logos, inbox, announcements and surveys in one instance that holds the current session and,
 * optionally, a company. The methods shown here that build their own request call Client() once
 * per request, and it stamps the session, company, version, language and platform headers onto a
 * fresh HttpClient. So whatever UseSession or Fuer set before a call is what that request carries.
 * Most of these methods pass the response from Send to PruefeAsync. HoleOptionalAsync instead
 * turns every failure into null.
 */
using System.IO;
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Contracts.Updates;

namespace MibeNix.Services;

public sealed partial class ApiClient
{
    /// <summary>
    /// Client() asks the factory for the named client "ApiClient" on every request. Disposing that
    /// client afterwards is the normal pattern with IHttpClientFactory, because the factory keeps
    /// its pooled handlers.
    /// </summary>
    private readonly IHttpClientFactory _factory;
    /// <summary>
    /// This is volatile so a session replaced by UseSession on one thread is seen by the next
    /// Client() call on another. Client() reads it once into a local, so UserId and SessionKey
    /// always come from the same object.
    /// </summary>
    private volatile StoredSession? _session;
    /// <summary>
    /// When this is null, no X-Firma header is sent. In the code shown, only Fuer sets it, through
    /// its object initializer.
    /// </summary>
    private Firmenart? _firma;
    private const string Schlank = "markt=nein";

    private const int Versuche = 3;

    /// <summary>
    /// A new instance has neither a session nor a company, so its requests go out without X-Session
    /// or X-Firma until UseSession is called.
    /// </summary>
    public ApiClient(IHttpClientFactory factory) => _factory = factory;

    // Eine eigene Sitzung derselben Verbindung für einen anderen Mandanten.
    public ApiClient Fuer(Firmenart firma) => new(_factory) { _session = _session, _firma = firma };

    /// <summary>
    /// Passing null clears the session, and every later request then omits X-Session.
    /// </summary>
    public void UseSession(StoredSession? session) => _session = session;
    public bool HasSession => _session is not null;

    /// <summary>
    /// Headers go into DefaultRequestHeaders of a client created just for this request, so repeated
    /// calls never add a header twice.
    /// </summary>
    private HttpClient Client()
    {
        var client = _factory.CreateClient("ApiClient");
        // The trailing slash matters for relative URIs. A base ending in /v1 becomes /v1/, so
        // api/tickets resolves to /v1/api/tickets. Without the slash, resolving the relative path
        // would replace the v1 segment.
        client.BaseAddress = new Uri(AppConfig.ApiBaseUrl.TrimEnd('/') + "/");
        client.Timeout = TimeSpan.FromSeconds(30);
        // The header value is UserId and SessionKey joined by a colon.
        if (_session is { } session)
            client.DefaultRequestHeaders.Add("X-Session", $"{session.UserId}:{session.SessionKey}");
        if (_firma is { } firma)
            client.DefaultRequestHeaders.Add("X-Firma", Firmenarten.Kopfwert(firma));
        client.DefaultRequestHeaders.Add("X-App-Version", EigeneFassung);
        // ParseAdd throws a FormatException if Uebersetzung.Aktuell is not a valid Accept-Language
        // value, which would fail the request before it is sent.
        client.DefaultRequestHeaders.AcceptLanguage.ParseAdd(Uebersetzung.Aktuell);
        client.DefaultRequestHeaders.Add("X-App-Plattform", EigenePlattform);
        return client;
    }

    private static string LiesFassung()
    {
        var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
        return version is null ? "0.0.0" : $"{version.Major}.{version.Minor}.{version.Build}";
    }

    public Task<AuthConfig> GetAuthConfigAsync(CancellationToken ct = default)
        => GetAsync<AuthConfig>("api/auth/config", ct);

    /// <summary>
    /// The flag goes into the query as the literal strings true or false.
    /// </summary>
    public Task<UpdateInfo?> NeuestesUpdateAsync(bool vorabversionen = false, CancellationToken ct = default)
        => HoleOptionalAsync<UpdateInfo>($"api/update/latest?beta={(vorabversionen ? "true" : "false")}", ct);

    // Leer, solange der Dienst keine Zeile hat.
    public Task<TelemetrieInfo?> AktuelleTelemetrieAsync(CancellationToken ct = default)
        => HoleOptionalAsync<TelemetrieInfo>("api/telemetrie/aktuell?fassung=2", ct);

    /// <summary>
    /// Returns null in four cases: a status outside 2xx, a 204, a JSON body of null, or any
    /// exception, including cancellation and timeouts. Callers therefore cannot tell "nothing
    /// there" from a failed or cancelled request. This path calls the client directly, not through
    /// Send.
    /// </summary>
    private async Task<T?> HoleOptionalAsync<T>(string pfad, CancellationToken ct)
        where T : class
    {
        try
        {
            using var http = Client();
            using var antwort = await http.GetAsync(pfad, ct);
            if (!antwort.IsSuccessStatusCode) return null;
            // This is needed because 204 counts as a success, so the status check above does not
            // catch it, and reading JSON from the empty body would throw.
            if (antwort.StatusCode == HttpStatusCode.NoContent) return null;
            return await antwort.Content.ReadFromJsonAsync<T>(JsonOptions, ct);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// This is the desktop form: no device and false for the last field. HandySteamLoginAsync posts
    /// to the same endpoint with both filled in.
    /// </summary>
    public Task<LoginResponse?> SteamLoginAsync(Dictionary<string, string> openIdParams, CancellationToken ct = default)
        => PostAsync<SteamLoginRequest, LoginResponse?>("api/auth/steam-login",
            new SteamLoginRequest(openIdParams, null, false), ct);

    public Task<LoginResponse?> HandySteamLoginAsync(Dictionary<string, string> openIdParams, string geraet,
                                                     bool apple = false, CancellationToken ct = default)
        => PostAsync<SteamLoginRequest, LoginResponse?>("api/auth/steam-login",
            new SteamLoginRequest(openIdParams, geraet, apple), ct);

    /// <summary>
    /// The third constructor argument is fixed to true for every Apple sign-in.
    /// </summary>
    public Task<LoginResponse?> AppleAnmeldenAsync(string token, string nonce, string geraet,
                                                   CancellationToken ct = default)
        => PostAsync<Appleanmeldewunsch, LoginResponse?>("api/handy/apple/anmelden",
            new Appleanmeldewunsch(token, geraet, true, nonce), ct);

    // Die Apple-Kennung an der eigenen Sitzung.
    public async Task AppleVerknuepfenAsync(string token, string nonce, CancellationToken ct = default)
    {
        using var http = Client();
        // The request is handed to Send as a delegate, not as a started task, so it starts only
        // when Send invokes it.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/handy/apple/verknuepfen",
            new Appleverknuepfwunsch(token, nonce), JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public async Task AppleLoesenAsync(CancellationToken ct = default)
    {
        using var http = Client();
        // The POST has no body, so only the path and the session header carry the request.
        using var antwort = await Send(() => http.PostAsync("api/handy/apple/loesen", null, ct));
        await PruefeAsync(antwort, ct);
    }

    // Ob das eigene Konto eine Apple-Kennung hat — für die Einstellungen.
    public Task<Applestand?> AppleStandAsync(CancellationToken ct = default)
        => GetAsync<Applestand?>("api/handy/apple/stand", ct);

    /// <summary>
    /// The body is an empty JSON object, so the session being resumed is identified only by the
    /// X-Session header, and UseSession must have been called first.
    /// </summary>
    public Task<SessionUser?> ResumeSessionAsync(CancellationToken ct = default)
        => PostAsync<object, SessionUser?>("api/auth/session", new { }, ct);

    public Task<SessionUser?> CompleteOnboardingAsync(OnboardingRequest request, CancellationToken ct = default)
        => PostAsync<OnboardingRequest, SessionUser?>("api/auth/onboarding", request, ct);

    public Task<SessionUser?> SpeichereEinstellungenAsync(EinstellungenRequest request, CancellationToken ct = default)
        => PostAsync<EinstellungenRequest, SessionUser?>("api/auth/einstellungen", request, ct);

    // — Finanzen —

    public Task<Kontoauszug> EigenesKontoAsync(CancellationToken ct = default)
        => GetAsync<Kontoauszug>("api/finanzen/eigenes", ct);

    public Task<Kontoauszug> SpeditionskontoAsync(CancellationToken ct = default)
        => GetAsync<Kontoauszug>("api/finanzen/spedition", ct);

    /// <summary>
    /// Only Year and Month of the value are sent, unpadded, so every day of a month gives the same
    /// query, and month 3 goes out as monat=3.
    /// </summary>
    public Task<Buchung[]> SpeditionsmonatAsync(DateTime monat, string spiel, CancellationToken ct = default)
        => GetAsync<Buchung[]>($"api/finanzen/spedition/monat?jahr={monat.Year}&monat={monat.Month}&spiel={spiel}", ct);

    /// <summary>
    /// vor is optional. For example, vor 40 appends "&amp;vor=40", and null appends nothing, which
    /// requests the first page.
    /// </summary>
    public Task<Verlaufseite> UebertragenerVerlaufAsync(string spiel, int? vor = null, CancellationToken ct = default)
        => GetAsync<Verlaufseite>("api/finanzen/spedition/verlauf?spiel=" + spiel + (vor is { } v ? $"&vor={v}" : ""), ct);

    // — Telemetrie —

    public Task<Fahrerzeile[]> FahrerAsync(CancellationToken ct = default)
        => GetAsync<Fahrerzeile[]>("api/fahrt/spedition", ct);

    public Task<LetzterOrt[]> LetzteOrteAsync(CancellationToken ct = default)
        => GetAsync<LetzterOrt[]>("api/fahrt/letzte-orte", ct);

    /// <summary>
    /// meldung is declared as object. System.Text.Json serializes a root value of type object by
    /// its runtime type, so records and anonymous objects keep all their properties.
    /// </summary>
    public async Task MeldeFahrtAsync(object meldung, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/fahrt/stand", meldung, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    // — Firma —

    public Task<Nachrichtenstand> ZaehlerAsync(CancellationToken ct = default)
        => GetAsync<Nachrichtenstand>("api/zaehler", ct);

    public Task<Ticket[]> TicketsAsync(CancellationToken ct = default)
        => GetAsync<Ticket[]>("api/tickets", ct);

    public Task<Ticket> TicketAsync(int id, CancellationToken ct = default)
        => GetAsync<Ticket>($"api/tickets/{id}", ct);

    public async Task TicketAnlegenAsync(Ticketwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/tickets", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public async Task TicketNachschiebenAsync(int id, Ticketnachschub nachschub, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/tickets/{id}/nachricht", nachschub, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public async Task<string?> TicketBildHolenAsync(string name, CancellationToken ct = default)
    {
        // Downloaded images live in one fixed folder under the system temp directory. The folder
        // is created on each call if it is missing.
        var ordner = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "MibeNix", "ticketbilder"));
        Directory.CreateDirectory(ordner);
        var ziel = Path.GetFullPath(Path.Combine(ordner, name));
        // Requires the resolved path to lie inside that folder. A name containing ".." that leaves
        // it, or an absolute path, makes the method return null before any request. The separator
        // is appended so that a sibling folder such as ticketbilder2 does not pass the prefix
        // test.
        if (!ziel.StartsWith(Path.TrimEndingDirectorySeparator(ordner) + Path.DirectorySeparatorChar,
                             StringComparison.Ordinal))
            return null;
        // Ein Bild, das hier liegt, wird nicht neu geholt.
        if (File.Exists(ziel)) return ziel;
        // Only I/O and HTTP request errors become null. Cancellation and timeouts raise other
        // exception types and propagate to the caller.
        try
        {
            using var http = Client();
            using var antwort = await Send(() => http.GetAsync("api/tickets/bild/" + name, ct));
            // A status outside 2xx returns null and writes no file.
            if (!antwort.IsSuccessStatusCode) return null;
            // The whole body is read into memory and then written to the file, which later calls
            // return from the cache check above.
            await File.WriteAllBytesAsync(ziel, await antwort.Content.ReadAsByteArrayAsync(ct), ct);
            return ziel;
        }
        catch (Exception exception) when (exception is IOException or HttpRequestException) { return null; }
    }

    // Der Teilnehmer legt mit dem Bild das Wort nach (Ticketbild)
    public async Task TicketBildAsync(int id, string dateipfad, string text, CancellationToken ct = default)
    {
        // The image is read completely into memory. The multipart content owns the parts added to
        // it and disposes them when it is disposed.
        using var http = Client();
        using var inhalt = new MultipartFormDataContent();
        var datei = new ByteArrayContent(await File.ReadAllBytesAsync(dateipfad, ct));
        // The part name "datei" and the file name taken from the local path are what the service
        // receives for the upload.
        inhalt.Add(datei, "datei", Path.GetFileName(dateipfad));
        inhalt.Add(new StringContent(text), "text");
        using var antwort = await Send(() => http.PostAsync($"api/tickets/{id}/bild", inhalt, ct));
        await PruefeAsync(antwort, ct);
    }

    public async Task TicketSchliessenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsync($"api/tickets/{id}/schliessen", null, ct));
        await PruefeAsync(antwort, ct);
    }

    // — Anträge —

    public Task<Antragsstand> EigeneAntraegeAsync(CancellationToken ct = default)
        => GetAsync<Antragsstand>("api/antraege/eigene", ct);

    public async Task BeantrageBenutzernameAsync(Antragswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/antraege/benutzername", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public async Task BeantrageSpeditionsnameAsync(Antragswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/antraege/spedition", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    // — Logo —

    public Task<Logostand> LogostandAsync(CancellationToken ct = default)
        => GetAsync<Logostand>("api/antraege/logo", ct);

    // Rückgabe ist der neue Stand: dieselbe Antwort, wie ihn die Maske sonst selbst holt,
    // hier aber sofort verwendbar, statt noch eine Anfrage hinterherzuschieben.
    public async Task<Logostand> LogoHochladenAsync(string dateipfad, CancellationToken ct = default)
    {
        using var http = Client();
        using var inhalt = new MultipartFormDataContent();
        // The reply is read only after PruefeAsync has seen the response. A JSON body of null
        // becomes an empty Logostand with both values null.
        inhalt.Add(new ByteArrayContent(await File.ReadAllBytesAsync(dateipfad, ct)), "datei", Path.GetFileName(dateipfad));
        using var antwort = await Send(() => http.PostAsync("api/antraege/logo", inhalt, ct));
        await PruefeAsync(antwort, ct);
        return await antwort.Content.ReadFromJsonAsync<Logostand>(JsonOptions, ct) ?? new Logostand(null, null);
    }

    public async Task<Logostand> LogoEntfernenAsync(CancellationToken ct = default)
    {
        using var http = Client();
        // This route uses the spedition prefix, not antraege, but the reply is handled exactly
        // like the upload's.
        using var antwort = await Send(() => http.PostAsync("api/spedition/logo/entfernen", null, ct));
        await PruefeAsync(antwort, ct);
        return await antwort.Content.ReadFromJsonAsync<Logostand>(JsonOptions, ct) ?? new Logostand(null, null);
    }

    // Werte und Aussehen einer Spedition
    public Task<Xpstand> SpeditionsxpAsync(CancellationToken ct = default)
        => GetAsync<Xpstand>("api/spedition/xp", ct);

    public Task<Xpstand> SpeditionsaussehenSpeichernAsync(Aussehenwunsch wunsch, CancellationToken ct = default)
        => PostAsync<Aussehenwunsch, Xpstand>("api/spedition/aussehen", wunsch, ct);

    /// <summary>
    /// This is the admin variant, which addresses a company by its id instead of the company in the
    /// session.
    /// </summary>
    public Task<Xpstand> SpeditionXpAsync(int id, CancellationToken ct = default)
        => GetAsync<Xpstand>($"api/admin/speditionen/{id}/xp", ct);

    public Task<Xpstand> SpeditionXpEingreifenAsync(int id, Xpeingriff wunsch, CancellationToken ct = default)
        => PostAsync<Xpeingriff, Xpstand>($"api/admin/speditionen/{id}/xp", wunsch, ct);

    // — Postfach —

    public Task<Postfachzeile[]> PostfachAsync(CancellationToken ct = default)
        => GetAsync<Postfachzeile[]>("api/postfach", ct);

    public Task<Postfachstand> PostfachstandAsync(CancellationToken ct = default)
        => GetAsync<Postfachstand>("api/postfach/stand", ct);

    /// <summary>
    /// This posts with no body, so only the path and the session header carry the request.
    /// </summary>
    public async Task PostfachGelesenAsync(CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsync("api/postfach/gelesen", null, ct));
        await PruefeAsync(antwort, ct);
    }

    // — Schlagbrett —

    public Task<Ankuendigung[]> AnkuendigungenAsync(CancellationToken ct = default)
        => GetAsync<Ankuendigung[]>("api/ankuendigungen", ct);

    public async Task AnkuendigungAusgeblendetAsync(CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsync("api/ankuendigungen/ausgeblendet", null, ct));
        await PruefeAsync(antwort, ct);
    }

    public Task<Ankuendigung[]> AnkuendigungsverwaltungAsync(CancellationToken ct = default)
        => GetAsync<Ankuendigung[]>("api/admin/ankuendigungen", ct);

    public Task<Ankuendigungsempfaenger> AnkuendigungsempfaengerAsync(CancellationToken ct = default)
        => GetAsync<Ankuendigungsempfaenger>("api/admin/ankuendigungen/empfaenger", ct);

    /// <summary>
    /// The search text is escaped before it goes into the query, so "a b&amp;c" is sent as
    /// a%20b%26c and cannot add parameters.
    /// </summary>
    public Task<CompanySummary[]> AnkuendigungsspeditionssucheAsync(string suche,
        CancellationToken ct = default)
        => GetAsync<CompanySummary[]>("api/admin/ankuendigungen/speditionen?q="
                                      + Uri.EscapeDataString(suche), ct);

    public async Task AnkuendigungErstellenAsync(Ankuendigungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/ankuendigungen", wunsch, JsonOptions,
                                                                  ct));
        await PruefeAsync(antwort, ct);
    }

    // Nur die zugelassenen Felder einer vorhandenen Ankündigung ändern.
    public async Task AnkuendigungBearbeitenAsync(int id, Ankuendigungsaenderung aenderung,
                                                  CancellationToken ct = default)
    {
        using var http = Client();
        // This is sent as PATCH with only the change object as its body, so the announcement is
        // addressed by the id in the path.
        using var antwort = await Send(() => http.PatchAsJsonAsync($"api/admin/ankuendigungen/{id}", aenderung,
                                                                   JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Switching off is an ordinary edit with a fixed change object: two empty strings, a default
    /// value, three nulls and false as the last argument.
    /// </summary>
    public Task AnkuendigungAbschaltenAsync(int id, CancellationToken ct = default)
        => AnkuendigungBearbeitenAsync(id, new Ankuendigungsaenderung("", "",
            default, null, null, null, false), ct);

    // Die offenen Umfragen des Empfängers.
    public Task<Umfrage[]> OffeneUmfragenAsync(CancellationToken ct = default)
        => GetAsync<Umfrage[]>("api/umfragen/offen", ct);

    /// <summary>
    /// The parameter is already named antwort, so the response is held in ergebnis.
    /// </summary>
    public async Task UmfrageBeantwortenAsync(int id, Umfrageantwortwunsch antwort, CancellationToken ct = default)
    {
        using var http = Client();
        using var ergebnis = await Send(() => http.PostAsJsonAsync($"api/umfragen/{id}/antwort", antwort,
                                                                   JsonOptions, ct));
        await PruefeAsync(ergebnis, ct);
    }

    public Task<Umfragezeile[]> UmfrageverwaltungAsync(CancellationToken ct = default)
        => GetAsync<Umfragezeile[]>("api/admin/umfragen", ct);

    public async Task UmfrageErstellenAsync(Umfragewunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // The survey is sent as JSON, and the result is only checked by PruefeAsync. Nothing is
        // read back, so callers must reload UmfrageverwaltungAsync to see the new survey.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/umfragen", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }
}
