/*
 * Wraps calls to the server's company and application endpoints and turns each HTTP response into
 * a typed result or an ApiException. Most calls run as Client() → Send → ReadAsync: Send turns
 * timeouts and connection errors into ApiException codes, and ReadAsync either reads the JSON body
 * or maps the status code and the server's error code to a translated message. PruefeAsync does
 * the same error mapping for calls that return no body. Every request and response shares one
 * JsonOptions instance. The nested types are data shapes for subscription and overlay results.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Diagnose;

namespace MibeNix.Services;

public sealed partial class ApiClient
{
  /// <summary>
  /// Web defaults give camelCase names, but turning off case-insensitive matching means JSON
  /// property names must match the camelCase form exactly when reading.
  /// </summary>
  private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { PropertyNameCaseInsensitive = false };

  /// <summary>
  /// Set once when the type is first used, so every ApiClient instance shares the same value.
  /// </summary>
  public static readonly string EigeneFassung = LiesFassung();

  /// <summary>Diese Installation, festgestellt im selben Sinn wie die Fahrts-App.</summary>
  private static readonly string EigenePlattform = Plattform.Jetzt();

  /// <summary>Die Pause vor dem zweiten und dem dritten Versuch.</summary>
  private static readonly TimeSpan[] Wartezeiten =
  [
    TimeSpan.FromMilliseconds(400),
    TimeSpan.FromMilliseconds(1200)
  ];

  public Task<SessionUser> FirmaWechselnAsync(Firmenwechsel wunsch, CancellationToken ct = default)
    => PostAsync<Firmenwechsel, SessionUser>("api/companies/wechsel", wunsch, ct);

  public Task<SessionUser> SpeditionVerlassenAsync(LeaveCompanyRequest request, CancellationToken ct = default)
    => PostAsync<LeaveCompanyRequest, SessionUser>("api/companies/leave", request, ct);

  public Task<MyApplication[]> MyApplicationsAsync(CancellationToken ct = default)
    => GetAsync<MyApplication[]>("api/applications/mine", ct);

  public Task<MyApplication[]> ApplyAsync(ApplyRequest request, CancellationToken ct = default)
    => PostAsync<ApplyRequest, MyApplication[]>("api/applications", request, ct);

  /// <summary>
  /// The anonymous empty object is sent as the JSON body "{}".
  /// </summary>
  public Task<SessionUser> ConfirmJoinAsync(int applicationId, CancellationToken ct = default)
    => PostAsync<object, SessionUser>($"api/applications/{applicationId}/confirm", new { }, ct);

  /// <summary>Zieht eine Bewerbung wieder zurück.</summary>
  public async Task<MyApplication[]> WithdrawApplicationAsync(int applicationId, CancellationToken ct = default)
  {
    using var http = Client();
    // The DELETE goes through Send so timeouts and connection errors become ApiException like the
    // other calls. The response stays alive until ReadAsync has finished reading it.
    using var response = await Send(() => http.DeleteAsync($"api/applications/{applicationId}", ct));
    return await ReadAsync<MyApplication[]>(response, ct);
  }

  /// <summary>
  /// Any failure, including cancellation, is caught and dropped, so the returned task always
  /// completes without an exception. This call does not go through Send or ReadAsync, so the status
  /// code is never checked.
  /// </summary>
  public async Task LogoutAsync(CancellationToken ct = default)
  {
    try
    {
      using var http = Client();
      using var response = await http.PostAsync("api/auth/logout", null, ct);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Only 502, 503 and 504 count here. Every other status code, including 500, returns false.
  /// </summary>
  private static bool Vergaenglich(HttpStatusCode stand)
    => stand is HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout;

  private async Task<TResult> PostAsync<TBody, TResult>(string path, TBody body, CancellationToken ct)
  {
    using var http = Client();
    using var response = await Send(() => http.PostAsJsonAsync(path, body, JsonOptions, ct));
    return await ReadAsync<TResult>(response, ct);
  }

  /// <summary>
  /// If wo is given and the response failed, a missing RequestMessage is filled with a GET request
  /// to wo. Stelle can then still report a path. A response that already carries its request is
  /// left unchanged.
  /// </summary>
  private static async Task<HttpResponseMessage> Send(Func<Task<HttpResponseMessage>> call, string? wo = null)
  {
    try
    {
      var antwort = await call();
      if (!string.IsNullOrEmpty(wo) && !antwort.IsSuccessStatusCode)
      {
        antwort.RequestMessage ??= new HttpRequestMessage(HttpMethod.Get, wo);
      }
      return antwort;
    }
    catch (TaskCanceledException)
    {
      // Any TaskCanceledException, whatever its source, is reported with the code "timeout".
      throw new ApiException("timeout", Uebersetzung.Text("Der Server hat nicht rechtzeitig geantwortet."));
    }
    catch (HttpRequestException ex)
    {
      Trace.TraceWarning("Keine Verbindung zum Server: " + ex.Message);
      throw new ApiException("offline", Uebersetzung.Text("Keine Verbindung zum Server. Prüf deine Internetverbindung und versuch es gleich noch einmal."));
    }
  }

  /// <summary>
  /// The result starts with a space so it can be added straight after a message. Example: status
  /// 500 with path "/api/applications" formats " ({0} bei {1})" with 500 and "api/applications".
  /// With no path the result is just " (500)".
  /// </summary>
  private static string Stelle(HttpResponseMessage antwort)
  {
    var pfad = antwort.RequestMessage?.RequestUri?.AbsolutePath ?? "";
    if (pfad.Length <= 0)
    {
      return $" ({(int)antwort.StatusCode})";
    }
    return Uebersetzung.Text(" ({0} bei {1})", (int)antwort.StatusCode, pfad.TrimStart('/'));
  }

  private static async Task<TResult> ReadAsync<TResult>(HttpResponseMessage response, CancellationToken ct)
  {
    // On success the body must be JSON that can be read as TResult. Malformed JSON gives
    // "antwort_unlesbar", and a body that reads as null gives "empty".
    if (response.IsSuccessStatusCode)
    {
      TResult? result;
      try
      {
        result = await response.Content.ReadFromJsonAsync<TResult>(JsonOptions, ct);
      }
      catch (JsonException)
      {
        throw new ApiException("antwort_unlesbar", Uebersetzung.Text("Die Antwort des Servers ließ sich nicht lesen."));
      }
      if (result is null)
      {
        throw new ApiException("empty", Uebersetzung.Text("Der Server hat nichts zurückgegeben."));
      }
      return result;
    }

    // The code from ReadErrorAsync is used with .Length below, so it is expected to be non-null.
    // An empty code means the server sent no error code.
    var (code, message) = await ReadErrorAsync(response, ct);
    // 401 always uses the fixed text and ignores the server's message. A 404 with an empty code is
    // read as an endpoint the server does not have; a 404 that does carry a code falls through to
    // the default case. In the default case ?? binds more loosely than +, so the location from
    // Stelle is added only to the fallback text, never to a message from the server.
    throw response.StatusCode switch
    {
      HttpStatusCode.Unauthorized => new ApiException("unauthorized", Uebersetzung.Text("Die Anmeldung ist nicht mehr gültig.")),
      HttpStatusCode.Forbidden => new ApiException(Sperrkennung(code), message ?? Uebersetzung.Text("Dafür fehlt dir die Berechtigung.")),
      HttpStatusCode.TooManyRequests => new ApiException("rate_limited", Uebersetzung.Text("Zu viele Versuche. Bitte kurz warten.")),
      HttpStatusCode.NotFound when code.Length == 0 => new ApiException("nicht_vorhanden", Uebersetzung.Text("Diese Funktion kennt der Server noch nicht. Die API muss dafür aktualisiert werden.")),
      _ => new ApiException(code, message ?? MessageFor(code) + Stelle(response))
    };
  }

  /// <summary>
  /// Uses the same mapping as ReadAsync but has no 429 or 404 cases. Those statuses reach the
  /// default case with whatever code the server sent.
  /// </summary>
  private static async Task PruefeAsync(HttpResponseMessage response, CancellationToken ct)
  {
    if (response.IsSuccessStatusCode)
    {
      return;
    }

    var (code, message) = await ReadErrorAsync(response, ct);
    throw response.StatusCode switch
    {
      HttpStatusCode.Unauthorized => new ApiException("unauthorized", Uebersetzung.Text("Die Anmeldung ist nicht mehr gültig.")),
      HttpStatusCode.Forbidden => new ApiException(Sperrkennung(code), message ?? Uebersetzung.Text("Dafür fehlt dir die Berechtigung.")),
      _ => new ApiException(code, message ?? MessageFor(code) + Stelle(response))
    };
  }

  /// <summary>
  /// Only these four 403 codes reach the caller unchanged. For example, "lkw_passt_nicht" stays as
  /// it is, while any other code, including an empty one, becomes "forbidden".
  /// </summary>
  private static string Sperrkennung(string code)
    => code is "fuehrerschein" or "privatlkw_gesperrt" or "lkw_passt_nicht" or "kein_lkw_zugewiesen"
      ? code
      : "forbidden";

  /// <summary>
  /// An unknown or empty code gets the generic text. "werte_ungueltig" and "aenderung_ungueltig"
  /// share one message.
  /// </summary>
  private static string MessageFor(string code) => code switch
  {
    "invalid_name" => Uebersetzung.Text("Der Name wird nicht akzeptiert."),
    "unknown_language" => Uebersetzung.Text("Diese Sprache gibt es nicht."),
    "terms_outdated" => Uebersetzung.Text("Die Regeln haben sich geändert. Bitte starte die Anmeldung neu."),
    "already_onboarded" => Uebersetzung.Text("Dieser Schritt wurde bereits abgeschlossen."),
    "forbidden" => Uebersetzung.Text("Dafür fehlt dir die Berechtigung."),
    "motivation_fehlt" => Uebersetzung.Text("Bitte schreib kurz, warum du Beta-Tester werden willst."),
    "schon_beta_tester" => Uebersetzung.Text("Du bist schon Beta-Tester."),
    "discord_fehlt" => Uebersetzung.Text("Verknüpfe zuerst dein Discord-Konto."),
    "bewerbung_laeuft" => Uebersetzung.Text("Deine Bewerbung läuft schon, wir melden uns."),
    "gesperrt" => Uebersetzung.Text("Nach einer Ablehnung ist eine erneute Bewerbung erst nach einer Wartezeit möglich."),
    "voraussetzung_fehlt" => Uebersetzung.Text("Du erfüllst die nötigen Aufträge und Kontotage noch nicht."),
    "pausiert" => Uebersetzung.Text("Dein Beta-Tester-Status ist pausiert. Ein Team-Mitglied muss dich reaktivieren."),
    "sterne_ungueltig" => Uebersetzung.Text("Die Bewertung muss zwischen 1 und 5 Sternen liegen."),
    "werte_ungueltig" => Uebersetzung.Text("Die eingegebenen Werte sind ungültig."),
    "text_fehlt" => Uebersetzung.Text("Bitte einen Text eingeben."),
    "aenderung_ungueltig" => Uebersetzung.Text("Die eingegebenen Werte sind ungültig."),
    "abgerechnet_gesperrt" => Uebersetzung.Text("Bei einer abgerechneten Fahrt bleiben Zustand und Schaden gesperrt."),
    "nichts_geaendert" => Uebersetzung.Text("Es wurde nichts geändert."),
    "grund_fehlt" => Uebersetzung.Text("Bitte eine Begründung eingeben."),
    "laeuft_noch" => Uebersetzung.Text("Die Fahrt läuft noch. Setze sie zuerst auf abgebrochen."),
    "nummer_belegt" => Uebersetzung.Text("Diese Fahrtnummer ist schon wieder vergeben."),
    "erklaerung_nicht_geoeffnet" => Uebersetzung.Text("Bitte zuerst die Bedingungen öffnen und lesen."),
    "textversion_veraltet" => Uebersetzung.Text("Die Bedingungen wurden aktualisiert, bitte die App neu laden."),
    "probezeit_nicht_moeglich" => Uebersetzung.Text("Die Probezeit wurde schon gestartet oder ist nicht mehr nötig."),
    "schluessel_unbekannt" => Uebersetzung.Text("Dieser Produktschlüssel ist nicht bekannt oder gehört nicht zu deinem Konto."),
    "schluessel_eingeloest" => Uebersetzung.Text("Dieser Produktschlüssel wurde schon eingelöst."),
    _ => Uebersetzung.Text("Der Server konnte die Anfrage nicht verarbeiten.")
  };

  public sealed class Abozeile
  {
    public int UserId { get; init; }
    public int OverlayStatus { get; init; }
    public DateTime? OverlayProbeBisAm { get; init; }
    public DateTime? OverlayGueltigBisAm { get; init; }
    public DateTime? HandyGekauftAm { get; init; }
    public DateTime? HandyProbeBisAm { get; init; }
    public int? HandyZahlstatus { get; init; }
    public DateTime? Zuletzt { get; init; }
    /// <summary>
    /// The string properties default to "", so a field missing from the JSON reads as empty rather
    /// than null.
    /// </summary>
    public string Wer { get; init; } = "";
    public string HandyWeg { get; init; } = "";
    public string Zahlungsids { get; init; } = "";
  }

  public sealed class Aboereignis
  {
    public DateTime Zeitpunkt { get; init; }
    public string? Zahlungsid { get; init; }
    public string? IpMaske { get; init; }
    public string? IpQuelle { get; init; }
    public int? IpId { get; init; }
    public string Art { get; init; } = "";
    public string Text { get; init; } = "";
  }

  public sealed class Aboakte
  {
    /// <summary>
    /// Both defaults keep Zeile and Ereignisse non-null when the JSON leaves them out.
    /// </summary>
    public Abozeile Zeile { get; init; } = new();
    public Aboereignis[] Ereignisse { get; init; } = [];
  }

  public sealed class Overlayschluesselpruefergebnis
  {
    /// <summary>
    /// When Gefunden is false, Daten may be null.
    /// </summary>
    public bool Gefunden { get; init; }
    public Produktschluesselzeile? Daten { get; init; }
  }

  /// <summary>
  /// A positional record, so the JSON property names must match the camelCase form of these
  /// parameter names.
  /// </summary>
  public sealed record Overlaykaufergebnis(int KaufId, string CheckoutUrl, string Message);

  public sealed record Overlayeinloeseergebnis(DateTime GueltigBisAm);

  private sealed record Versandergebnis(int Versendet);

  private sealed record Ablehnungsergebnis(int Abgelehnt);
}
