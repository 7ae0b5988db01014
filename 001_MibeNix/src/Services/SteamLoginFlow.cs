using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using MibeNix.Contracts.Auth;

namespace MibeNix.Services;

/// <summary>
/// Melde dich mit Steam an: die App lauscht lokal, öffnet eine kurze Zwischenseite im
/// Standardbrowser, die zu Steam weiterführt, und wartet auf die Rückkehr von Steam.
/// </summary>
public sealed class SteamLoginFlow
{
    private const string SteamOpenId = "https://steamcommunity.com/openid/login";
    private const string OpenIdNamespace = "http://specs.openid.net/auth/2.0";

    /// <summary>
    /// Wie lange du auf der Steam-Seite bleiben darfst, bevor wir aufgeben.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromMinutes(3);

    // Die Zwischenseite steht von Hand. Ihre Schrift lädt sie nicht von einem anderen Rechner:
    // eine Anmeldeseite einzusehen darf nichts verraten.
    private const string PageStyle = """
        *{box-sizing:border-box;margin:0;padding:0}
        body{background:#0A1A23;color:#EDF4F7;
             font:400 16px/1.6 "Segoe UI",system-ui,sans-serif;
             display:grid;place-items:center;min-height:100vh;padding:32px}
        main{max-width:34rem}
        .mark{color:#32C8C8;font-size:13px;font-weight:600;margin-bottom:28px}
        h1{font-size:clamp(1.6rem,4vw,2.2rem);font-weight:600;line-height:1.2;
           letter-spacing:-.02em;text-wrap:balance}
        .text{color:#C8C8C8;margin-top:14px;max-width:40ch}
        .btn{display:inline-block;margin-top:28px;background:#32C8C8;color:#0A1A23;
             text-decoration:none;border-radius:8px;padding:13px 28px;
             font-size:15px;font-weight:600}
        .btn:hover{background:#5AD6D6}
        """;

    /// <summary>
    /// Öffnet die Zwischenseite, die zu Steam weiterführt, und wartet auf die Rückkehr.
    /// Liefert die OpenID-Felder der Antwort von Steam, oder null bei Abbruch, Zeitablauf
    /// oder einer Antwort, die nicht zu dieser Anmeldung gehört.
    /// </summary>
    /// <param name="ct">bricht die Anmeldung ab</param>
    /// <param name="oeffne">öffnet die Zwischenadresse an Stelle des Standardbrowsers. Nur die
    /// Zwischenseite wird geöffnet, nie eine Zieladresse: die bestimmt diese Datei allein.</param>
    /// <param name="rueckkehr">wohin die Ergebnisseite am Ende weiterleitet</param>
    public async Task<Dictionary<string, string>> CaptureAsync(CancellationToken ct = default, Action<string>? oeffne = null,
        string? rueckkehr = null)
    {
        // 32 random bytes give a 64-character lowercase hex state. The state only travels inside
        // the return address, so a callback that does not carry it back was not started by this
        // window.
        var state = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        // The listener is created before the browser opens, so the intermediate page can always be
        // served. The port it picked goes into both the Steam address and the launch address.
        using var listener = Listen(out var port);
        try
        {
            // The Steam address is built once, before the loop. Every request to /auth/launch then
            // gets the same state.
            var steamUrl = BuildSteamUrl(port, state);
            if (oeffne is not null)
            {
                // Only the launch address is handed out. The Steam address is reached solely
                // through the link on that page.
                oeffne(SteamCallback.LaunchUrl(port));
            }
            else
            {
                Process.Start(new ProcessStartInfo { FileName = SteamCallback.LaunchUrl(port), UseShellExecute = true });
            }

            // Linking to ct means either the caller's cancel or the three-minute limit ends the
            // wait. Both arrive as the same OperationCanceledException below.
            using var patienz = CancellationTokenSource.CreateLinkedTokenSource(ct);
            patienz.CancelAfter(Patience);

            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    // WaitAsync stops only the waiting. The finally block's Stop ends the pending
                    // GetContextAsync.
                    ctx = await listener.GetContextAsync().WaitAsync(patienz.Token);
                }
                catch (OperationCanceledException)
                {
                    // Abbruch oder Zeit abgelaufen: keine Anmeldung.
                    return null!;
                }

                // A request without a URL gets an empty path and falls through to the 204 branch.
                var pfad = ctx.Request.Url?.AbsolutePath ?? "";

                if (pfad == "/auth/launch")
                {
                    await Respond(ctx, LaunchPage(steamUrl));
                    continue;
                }

                // Other requests under /auth/ get an empty 204 and the loop keeps waiting. A stray
                // request therefore neither ends nor spends the sign-in.
                if (pfad != "/auth/callback")
                {
                    await Respond(ctx, "", HttpStatusCode.NoContent);
                    continue;
                }

                var query = HttpUtility.ParseQueryString(ctx.Request.Url?.Query ?? "");

                // A callback with a missing or wrong state ends the sign-in at once with null
                // instead of waiting for another. A user who opened an old tab has to start again.
                if (!StateMatches(query["state"], state))
                {
                    await Respond(ctx, ResultPage(Uebersetzung.Text("Anmeldung abgebrochen"),
                        Uebersetzung.Text("Diese Anmeldung gehört nicht zu deinem Fenster. Bitte versuche es erneut."),
                        rueckkehr));
                    return null!;
                }

                // Only openid.* fields are passed on, so other query parameters cannot slip into
                // the returned proof.
                var beweis = ToDictionary(query);
                // The state is also checked inside openid.return_to. That is the value Steam's
                // answer refers to, not only the outer query parameter.
                if (!SteamCallback.IsExpectedCallback(beweis.GetValueOrDefault("openid.return_to"), out var rueckState) ||
                    !StateMatches(rueckState, state))
                {
                    await Respond(ctx, ResultPage(Uebersetzung.Text("Anmeldung abgebrochen"),
                        Uebersetzung.Text("Die Antwort von Steam passt nicht zu dieser Anmeldung."),
                        rueckkehr));
                    return null!;
                }

                await Respond(ctx, ResultPage(Uebersetzung.Text("Angemeldet"),
                    Uebersetzung.Text("Du kannst diesen Tab schließen und zur App zurückgehen."),
                    rueckkehr));
                return beweis;
            }
        }
        finally
        {
            // Stop runs on every exit, including cancel and failure, so the port is freed for the
            // next sign-in.
            listener.Stop();
        }
    }

    /// <summary>
    /// Sucht unter den festen Anschlüssen den ersten freien und lauscht dort unter /auth/.
    /// </summary>
    private static HttpListener Listen(out int port)
    {
        // At most ten ports are tried, 17432 through 17441. The chosen one must match the port
        // used in the return address and realm.
        for (var p = 17432; p <= 17441; p++)
        {
            var hoerer = new HttpListener();
            // The prefix ends in /auth/, so requests outside that path never reach this listener.
            hoerer.Prefixes.Add(SteamCallback.BaseUrl(p) + "/auth/");
            try
            {
                // A port that is busy fails here. The listener is closed and the next port is
                // tried. Any other exception leaves the loop.
                hoerer.Start();
                port = p;
                return hoerer;
            }
            catch (Exception e) when (e is HttpListenerException or System.Net.Sockets.SocketException)
            {
                // Anschluss belegt: den nächsten nehmen.
                hoerer.Close();
            }
        }

        // All ten ports are taken, for example by several running copies of the app.
        throw new ApiException("no_port", Uebersetzung.Text("Kein freier Anschluss für die Anmeldung. Läuft die App vielleicht doppelt?"));
    }

    // Der Vergleich läuft in fester Zeit, damit er nicht verrät, an welcher Stelle ein Versuch
    // danebenging.
    private static bool StateMatches(string? empfangen, string erwartet) =>
        !string.IsNullOrEmpty(empfangen) && empfangen.Length == erwartet.Length &&
        CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(empfangen), Encoding.ASCII.GetBytes(erwartet));

    /// <summary>
    /// Nur die OpenID-Felder zählen: sie tragen die Unterschrift von Steam.
    /// </summary>
    private static Dictionary<string, string> ToDictionary(NameValueCollection query)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var key in query.AllKeys)
        {
            // Keys are compared case-sensitively, so "OpenID.mode" is dropped. A null key, from a
            // bare value without "=", is skipped.
            if (key is not null && key.StartsWith("openid.", StringComparison.Ordinal))
            {
                // If a key appears more than once, NameValueCollection joins the values with
                // commas.
                result[key] = query[key] ?? "";
            }
        }

        return result;
    }

    /// <summary>
    /// Each value is escaped on its own. The return address carries its own query, the state, which
    /// must survive as a single parameter.
    /// </summary>
    private static string BuildSteamUrl(int port, string state) =>
        SteamOpenId + "?" +
        "openid.ns=" + Uri.EscapeDataString(OpenIdNamespace) + "&" +
        "openid.mode=checkid_setup&" +
        "openid.return_to=" + Uri.EscapeDataString(SteamCallback.CallbackUrl(port, state)) + "&" +
        "openid.realm=" + Uri.EscapeDataString(SteamCallback.Realm(port)) + "&" +
        "openid.identity=" + Uri.EscapeDataString("http://specs.openid.net/auth/2.0/identifier_select") + "&" +
        "openid.claimed_id=" + Uri.EscapeDataString("http://specs.openid.net/auth/2.0/identifier_select");

    private static async Task Respond(HttpListenerContext ctx, string html,
        HttpStatusCode status = HttpStatusCode.OK)
    {
        var bytes = Encoding.UTF8.GetBytes(html);
        ctx.Response.StatusCode = (int)status;
        ctx.Response.ContentType = "text/html; charset=utf-8";
        // The length is set before writing, so the response is sent with a fixed length instead of
        // chunked.
        ctx.Response.ContentLength64 = bytes.Length;

        // Der Browser soll die Anmeldenummer in der Adresse nicht weitergeben.
        ctx.Response.Headers["Referrer-Policy"] = "no-referrer";
        // no-store keeps the result page, and the address carrying the state, out of the browser
        // cache.
        ctx.Response.Headers["Cache-Control"] = "no-store";

        await ctx.Response.OutputStream.WriteAsync(bytes);
        ctx.Response.OutputStream.Close();
        ctx.Response.Close();
    }

    private static string LaunchPage(string steamUrl) => $"""
        <!doctype html>
        <html lang="de">
        <head>
        <meta charset="utf-8">
        <meta name="viewport" content="width=device-width,initial-scale=1">
        <title>{HttpUtility.HtmlEncode(Uebersetzung.Text("Anmelden"))} &middot; MibeNix</title>
        <style>{PageStyle}</style>
        </head>
        <body>
          <main>
            <p class="mark">MibeNix</p>
            <h1>{HttpUtility.HtmlEncode(Uebersetzung.Text("Bei MibeNix anmelden"))}</h1>
            <p class="text">{HttpUtility.HtmlEncode(Uebersetzung.Text("Du wirst zu Steam weitergeleitet. Dein Passwort siehst nur du und Steam."))}</p>
            <a class="btn" href="{HttpUtility.HtmlAttributeEncode(steamUrl)}">{HttpUtility.HtmlEncode(Uebersetzung.Text("Mit Steam anmelden"))}</a>
          </main>
        </body>
        </html>
        """;

    private static string ResultPage(string title, string text, string? rueckkehr = null) => $"""
        <!doctype html>
        <html lang="de">
        <head>
        <meta charset="utf-8">
        <meta name="viewport" content="width=device-width,initial-scale=1">
        <title>{HttpUtility.HtmlEncode(title)} &middot; MibeNix</title>
        <style>{PageStyle}</style>
        {Weiterleitung(rueckkehr)}
        </head>
        <body>
          <main>
            <p class="mark">MibeNix</p>
            <h1>{HttpUtility.HtmlEncode(title)}</h1>
            <p class="text">{HttpUtility.HtmlEncode(text)}</p>
          </main>
        </body>
        </html>
        """;

    /// <summary>
    /// Führt nach dem Ergebnis zur Oberfläche zurück: per Meta-Refresh und, schneller, per Skript.
    /// </summary>
    private static string Weiterleitung(string? rueckkehr)
    {
        // Without a return target the result page simply stays open.
        if (rueckkehr is null)
        {
            return "";
        }

        // The same target is encoded twice: once for the HTML attribute and once as a JSON string
        // literal for the script. Each form is safe only in its own context.
        var ziel = HttpUtility.HtmlAttributeEncode(rueckkehr);
        var fern = System.Text.Json.JsonSerializer.Serialize(rueckkehr);
        // The script jumps after 300 ms. The meta refresh after one second covers browsers with
        // scripts off. location.replace keeps the result page out of the history.
        return $"<meta http-equiv=\"refresh\" content=\"1;url={ziel}\"><script>setTimeout(function(){{location.replace({fern});}},300);</script>";
    }
}
