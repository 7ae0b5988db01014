// Stand-in for the program's web service: the frame the route groups share (errors, the caller, list routes).
using System.Reflection;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Stubs.Dienst.Routen;

namespace MibeNix.Stubs.Dienst;

/// <summary>
/// Ein Fehler, wie ApiClient ihn liest: Status und {"error": Code, "message": Meldung}. Überall werfbar;
/// die Mitte in <see cref="Rahmen.Fange"/> schreibt ihn.
/// </summary>
public sealed class Fehler(int status, string code, string? meldung = null) : Exception(meldung ?? code)
{
    public int Status { get; } = status;
    public string Code { get; } = code;
    public string? Meldung { get; } = meldung;

    public static Fehler Abgemeldet() => new(StatusCodes.Status401Unauthorized, "unauthorized");
    public static Fehler NichtDa() => new(StatusCodes.Status404NotFound, "nicht_gefunden");
    public static Fehler Verboten(string code = "forbidden") => new(StatusCodes.Status403Forbidden, code);
    public static Fehler Ungueltig(string code, string? meldung = null) => new(StatusCodes.Status400BadRequest, code, meldung);
}

/// <summary>
/// Der Anrufer aus X-Session ("UserId:SessionKey"); die Firma folgt X-Firma, sonst seiner aktiven Art.
/// Ein Handler, der <c>Ich</c> nimmt, antwortet ohne gültige Sitzung mit 401.
/// </summary>
public sealed class Ich
{
    public required Lager Lager { get; init; }
    public required Sitzung Sitzung { get; init; }
    public required Nutzer Nutzer { get; init; }
    public Firmenart? Art { get; init; }

    public Firma? Firma => Lager.AktiveFirma(Nutzer, Art);
    public int? FirmaId => Firma?.Id;
    /// <summary>Die eigene Firma; ohne Firma 403.</summary>
    public Firma MeineFirma => Firma ?? throw Fehler.Verboten();
    public SessionUser SessionUser => Lager.Sitzungsnutzer(Nutzer, Art);

    public static ValueTask<Ich?> BindAsync(HttpContext http)
    {
        var lager = http.RequestServices.GetRequiredService<Lager>();
        var sitzung = lager.Sitzung(http.Request.Headers["X-Session"]) ?? throw Fehler.Abgemeldet();
        // Welche Fassung der Nutzer fährt (X-App-Version) und wann er zuletzt da war, für die Updateübersicht.
        lager.Akte(sitzung.NutzerId).Setze(new { fassung = http.Request.Headers["X-App-Version"].ToString(), zuletztDa = DateTime.UtcNow });
        // Was inzwischen fällig ist (der Lohn am Zahltag, Versicherungsbeiträge, Erstattungen), bucht die erste Anfrage danach.
        Geld.Faellig(lager, http.RequestServices.GetRequiredService<Melder>());
        return ValueTask.FromResult<Ich?>(new Ich
        {
            Lager = lager,
            Sitzung = sitzung,
            Nutzer = lager.NutzerMit(sitzung.NutzerId),
            Art = Firmenarten.AusKopf(http.Request.Headers[Firmenarten.Kopfzeile]),
        });
    }
}

public static class Rahmen
{
    /// <summary>
    /// Ruft jede Routengruppe: jede statische Klasse im Namensraum MibeNix.Stubs.Dienst.Routen mit
    /// <c>public static void Melde(WebApplication app)</c>. Eine neue Gruppe ist eine neue Datei in Routen/.
    /// </summary>
    public static void MeldeRouten(WebApplication app)
    {
        foreach (var gruppe in typeof(Rahmen).Assembly.GetTypes()
                     .Where(t => t.Namespace == typeof(Rahmen).Namespace + ".Routen").OrderBy(t => t.Name))
            gruppe.GetMethod("Melde", BindingFlags.Public | BindingFlags.Static, [typeof(WebApplication)])
                ?.Invoke(null, [app]);
    }

    /// <summary>Die Anfragen unter api/ laufen nacheinander; ein <see cref="Fehler"/> wird zur Antwort.</summary>
    public static async Task Fange(HttpContext http, RequestDelegate weiter)
    {
        var lager = http.RequestServices.GetRequiredService<Lager>();
        var api = http.Request.Path.StartsWithSegments("/api");
        if (api) await lager.Schranke.WaitAsync();
        try
        {
            if (http.Request.Path.StartsWithSegments("/hubs")
                && lager.Unter(() => lager.Sitzung(Hubtoken(http))) is null) throw Fehler.Abgemeldet();
            await weiter(http);
        }
        catch (Fehler fehler) when (!http.Response.HasStarted)
        {
            http.Response.StatusCode = fehler.Status;
            await http.Response.WriteAsJsonAsync(new { error = fehler.Code, message = fehler.Meldung }, Lager.Json);
        }
        finally
        {
            if (api) lager.Schranke.Release();
        }
    }

    /// <summary>Das Token, das AccessTokenProvider schickt: als access_token (WebSockets) oder als Bearer-Kopf.</summary>
    public static string? Hubtoken(HttpContext http)
    {
        string? kopf = http.Request.Headers.Authorization;
        return kopf is not null && kopf.StartsWith("Bearer ", StringComparison.Ordinal)
            ? kopf["Bearer ".Length..]
            : http.Request.Query["access_token"];
    }

    /// <summary>Wo ApiClient "nichts da" liest (HoleOptionalAsync): 204 statt eines leeren Körpers.</summary>
    public static IResult Optional(object? wert) => wert is null ? Results.NoContent() : Results.Json(wert, Lager.Json);

    // — Listenrouten über eine Sammlung des Lagers (Einträge der eigenen Firma) —

    /// <summary>GET pfad: die Einträge der Sammlung als T[].</summary>
    public static RouteHandlerBuilder Liste<T>(this IEndpointRouteBuilder app, string pfad, string sammlung) =>
        app.MapGet(pfad, (Ich ich) => ich.Lager.Liste<T>(sammlung, ich.FirmaId));

    /// <summary>GET pfad mit {id}: ein Eintrag als T, sonst 404.</summary>
    public static RouteHandlerBuilder Eintrag<T>(this IEndpointRouteBuilder app, string pfad, string sammlung) =>
        app.MapGet(pfad, (int id, Ich ich) => ich.Lager.Eintrag<T>(sammlung, id, ich.FirmaId) ?? throw Fehler.NichtDa());

    /// <summary>GET pfad mit {id}: ein Eintrag als T, sonst 204.</summary>
    public static RouteHandlerBuilder Optional<T>(this IEndpointRouteBuilder app, string pfad, string sammlung) =>
        app.MapGet(pfad, (int id, Ich ich) => Optional(ich.Lager.Eintrag<T>(sammlung, id, ich.FirmaId)));

    /// <summary>DELETE pfad mit {id}: entfernt den Eintrag und gibt die Liste als T[] zurück.</summary>
    public static RouteHandlerBuilder Entfernen<T>(this IEndpointRouteBuilder app, string pfad, string sammlung) =>
        app.MapDelete(pfad, (int id, Ich ich) =>
        {
            ich.Lager.Entferne(sammlung, id, ich.FirmaId);
            return ich.Lager.Liste<T>(sammlung, ich.FirmaId);
        });
}
