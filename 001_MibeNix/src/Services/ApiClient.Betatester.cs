/*
 * Wraps the server's phone pairing, Apple purchase, beta tester, admin error and role change
 * endpoints as typed async calls on ApiClient. Calls that return data go through the shared
 * GetAsync or PostAsync helpers. Calls that return nothing, or only a count, take a client from
 * Client(), give Send a lambda that builds the request, and then pass the response to PruefeAsync
 * or ReadAsync. Every client and response opened this way is disposed by a using declaration when
 * its method returns. Query strings are built locally, and any optional filter that is unset is
 * left out, so the server then gets the bare path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Services;

#region ApiClient

public sealed partial class ApiClient
{
    #region Betriebe im Handy

    public Task<LoginResponse> HandyKoppelnAsync(Handykoppelwunsch wunsch, CancellationToken ct = default)
    {
        // PostAsync serializes the pairing request and deserializes the reply as a LoginResponse,
        // which is returned unchanged.
        return PostAsync<Handykoppelwunsch, LoginResponse>("api/handy/koppeln", wunsch, ct);
    }

    public Task<Handykopplung> HandykopplungAsync(CancellationToken ct = default)
    {
        // An empty anonymous object is sent because PostAsync needs a body type; it serializes to
        // {}, and the Handykopplung reply is the only result.
        return PostAsync<object, Handykopplung>("api/handy/kopplung", new { }, ct);
    }

    public async Task HandyAbmeldenAsync(CancellationToken ct = default)
    {
        using var http = Client();
        // Passing null as content sends a POST with no body; nothing is read from the response,
        // which is only handed to PruefeAsync.
        using var antwort = await Send(() => http.PostAsync("api/handy/abmelden", null, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Applekonto> AppleKontoAsync(CancellationToken ct = default)
    {
        return GetAsync<Applekonto>("api/handy/apple/konto", ct);
    }

    public async Task AppleKaufMeldenAsync(Applekaufwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Unlike the other JSON posts in this class, this one passes no JsonOptions, so the
        // purchase request is serialized with the library's default settings.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/handy/apple/kauf", wunsch, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Overlaykaufergebnis> HandyKaufStartenAsync(Handykaufwunsch wunsch, CancellationToken ct = default)
    {
        return PostAsync<Handykaufwunsch, Overlaykaufergebnis>("api/handy/kauf", wunsch, ct);
    }

    #endregion

    #region Betatester

    public async Task BetatesterBewerbenAsync(Betabewerbungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // The lambda builds the request only when Send invokes it; the client and the response are
        // disposed on return, after PruefeAsync has finished with the response.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/betatester/bewerben", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Discordanstoss> BetatesterDiscordStartAsync(CancellationToken ct = default)
    {
        return GetAsync<Discordanstoss>("api/betatester/discord-start", ct);
    }

    public async Task BetatesterSterneAsync(Sternebewertungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/betatester/sterne", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Betabewerbungszeile[]> BetatesterBewerbungenAsync(int? status = null, CancellationToken ct = default)
    {
        // A null status omits the query entirely, while a value is appended as is, e.g. status 2
        // gives api/admin/betatester/bewerbungen?status=2.
        var pfad = status is int wert
            ? $"api/admin/betatester/bewerbungen?status={wert}"
            : "api/admin/betatester/bewerbungen";
        return GetAsync<Betabewerbungszeile[]>(pfad, ct);
    }

    public async Task BetatesterAnnehmenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // The id is the application's id in the path, and no body is sent, so accepting carries no
        // extra data beyond that id.
        using var antwort = await Send(() => http.PostAsync($"api/admin/betatester/bewerbungen/{id}/annehmen", null, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task BetatesterAblehnenAsync(int id, Ablehnungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Unlike acceptance, rejection posts an Ablehnungswunsch body alongside the application
        // id.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/betatester/bewerbungen/{id}/ablehnen", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Betatesterzeile[]> BetatesterlisteAsync(CancellationToken ct = default)
    {
        return GetAsync<Betatesterzeile[]>("api/admin/betatester", ct);
    }

    public async Task BetatesterEntziehenAsync(int userId, Entzugswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Entziehen, Deaktivieren and Loeschen each post the same Entzugswunsch body to the user's
        // path and differ only in the last segment, so a change to that body type reaches all
        // three calls.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/betatester/{userId}/entziehen", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task BetatesterDeaktivierenAsync(int userId, Entzugswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/betatester/{userId}/deaktivieren", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task BetatesterLoeschenAsync(int userId, Entzugswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/betatester/{userId}/loeschen", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task BetatesterReaktivierenAsync(int userId, CancellationToken ct = default)
    {
        using var http = Client();
        // Reactivation takes only the user id and sends no body, unlike the three calls above that
        // need an Entzugswunsch.
        using var antwort = await Send(() => http.PostAsync($"api/admin/betatester/{userId}/reaktivieren", null, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Sternebewertungszeile[]> BetatesterFeedbacksAsync(CancellationToken ct = default)
    {
        return GetAsync<Sternebewertungszeile[]>("api/admin/betatester/feedbacks", ct);
    }

    public async Task BetatesterFeedbackGelesenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Here id is the feedback's id, not a user id as in the calls above.
        using var antwort = await Send(() => http.PostAsync($"api/admin/betatester/feedbacks/{id}/gelesen", null, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Betatesterprofil> BetatesterprofilAsync(int userId, CancellationToken ct = default)
    {
        return GetAsync<Betatesterprofil>($"api/admin/betatester/{userId}/profil", ct);
    }

    public async Task BetatesterNotizAsync(int userId, Betanotizwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/betatester/{userId}/notiz", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Betatesterstatistik> BetatesterstatistikAsync(CancellationToken ct = default)
    {
        return GetAsync<Betatesterstatistik>("api/admin/betatester/statistik", ct);
    }

    public Task<Betatestereinstellungen> BetatesterEinstellungenAsync(CancellationToken ct = default)
    {
        return GetAsync<Betatestereinstellungen>("api/admin/betatester/einstellungen", ct);
    }

    public Task<Betatestereinstellungen> BetatesterEinstellungenSetzenAsync(Betatestereinstellungenwunsch wunsch, CancellationToken ct = default)
    {
        return PostAsync<Betatestereinstellungenwunsch, Betatestereinstellungen>("api/admin/betatester/einstellungen", wunsch, ct);
    }

    public Task<Betaentzugsvorschauzeile[]> BetatesterEntzugsvorschauAsync(CancellationToken ct = default)
    {
        return GetAsync<Betaentzugsvorschauzeile[]>("api/admin/betatester/entzugsvorschau", ct);
    }

    public async Task<int> BetatesterErinnerungAsync(IReadOnlyList<int> userIds, CancellationToken ct = default)
    {
        using var http = Client();
        // The id list is wrapped in a Sammelerinnerungwunsch, and the response goes straight to
        // ReadAsync without a separate PruefeAsync call.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/betatester/erinnerung", new Sammelerinnerungwunsch(userIds), JsonOptions, ct), null);
        // Only the Versendet count is returned, e.g. three ids for which the server reports two
        // reminders sent give 2, so callers can compare it with userIds.Count.
        return (await ReadAsync<Versandergebnis>(antwort, ct)).Versendet;
    }

    public async Task<int> BetatesterBewerbungenSammelablehnenAsync(IReadOnlyList<int> bewerbungIds, string kategorie, string text, CancellationToken ct = default)
    {
        using var http = Client();
        // The ids, category and text are packed into one Sammelablehnungwunsch body.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/betatester/bewerbungen/sammelablehnen", new Sammelablehnungwunsch(bewerbungIds, kategorie, text), JsonOptions, ct), null);
        // Only the Abgelehnt count from the Ablehnungsergebnis is returned, which may be smaller
        // than the number of ids sent.
        return (await ReadAsync<Ablehnungsergebnis>(antwort, ct)).Abgelehnt;
    }

    public Task<Betarollenzeile[]> BetatesterRollenverlaufAsync(int userId, CancellationToken ct = default)
    {
        return GetAsync<Betarollenzeile[]>($"api/admin/betatester/{userId}/rollenverlauf", ct);
    }

    public async Task BetatesterRolleAnstossenAsync(int userId, bool sollRolle, CancellationToken ct = default)
    {
        using var http = Client();
        // The bool is wrapped in a Rolleanstosswunsch, so the server gets a JSON object rather
        // than a bare true or false.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/betatester/{userId}/rolle-anstossen", new Rolleanstosswunsch(sollRolle), JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task BetatesterFeedbackAntwortenAsync(int id, string text, CancellationToken ct = default)
    {
        using var http = Client();
        // The reply text is wrapped in a Sternantwortwunsch and posted to the feedback's path by
        // its id.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/betatester/feedbacks/{id}/antworten", new Sternantwortwunsch(text), JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    #endregion

    #region Admin

    public Task<Adminuebersicht> AdminUebersichtAsync(CancellationToken ct = default)
    {
        return GetAsync<Adminuebersicht>("api/admin/uebersicht", ct);
    }

    public Task<Eingang> AdminEingangAsync(CancellationToken ct = default)
    {
        return GetAsync<Eingang>("api/admin/eingang", ct);
    }

    public Task<Eingangsliste> AdminEingangslisteAsync(CancellationToken ct = default)
    {
        return GetAsync<Eingangsliste>("api/admin/eingang/posten", ct);
    }

    public async Task AdminEingangGesehenAsync(Eingangsquittung quittung, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/eingang/gelesen", quittung, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Fehlerbild> AdminFehlerAsync(int? userId = null, int? zustand = null, CancellationToken ct = default)
    {
        var teile = new List<string>();
        // Only positive user ids become a filter; null, zero and negative values are dropped
        // silently.
        if (userId is > 0)
        {
            teile.Add($"userId={userId.Value}");
        }
        // Only the states 0 and 1 are passed on; any other value, such as 2, is left out as if no
        // state filter had been given.
        if (zustand is 0 or 1)
        {
            teile.Add($"zustand={zustand.Value}");
        }
        // Parts are joined with &, e.g. userId 7 and zustand 1 give
        // api/admin/fehler?userId=7&zustand=1, while userId 0 and zustand 2 give the bare path.
        var pfad = teile.Count == 0 ? "api/admin/fehler" : "api/admin/fehler?" + string.Join("&", teile);
        return GetAsync<Fehlerbild>(pfad, ct);
    }

    public Task<Ereignislage> AdminEreignislageAsync(CancellationToken ct = default)
    {
        return GetAsync<Ereignislage>("api/admin/fehler/lage", ct);
    }

    public Task<Ereignisdetail> AdminEreignisgruppeAsync(Ereignisgruppe gruppe, CancellationToken ct = default)
    {
        // All four group fields are escaped so spaces, & or = inside a value cannot break the
        // query; Uri.EscapeDataString throws ArgumentNullException if any of them is null.
        return GetAsync<Ereignisdetail>(
            "api/admin/fehler/gruppe?regel=" + Uri.EscapeDataString(gruppe.Regel)
            + "&bereich=" + Uri.EscapeDataString(gruppe.Bereich)
            + "&aktion=" + Uri.EscapeDataString(gruppe.Aktion)
            + "&art=" + Uri.EscapeDataString(gruppe.Art), ct);
    }

    public async Task AdminEreignisZustandAsync(Ereignisgruppenwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // This group state change goes out as a PUT, while marking a group fixed below uses POST.
        using var antwort = await Send(() => http.PutAsJsonAsync("api/admin/fehler/gruppe/zustand", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task AdminEreignisGefixtAsync(Ereignisgruppenwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/fehler/gruppe/gefixt", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Kontoauszug> AdminBenutzerFinanzenAsync(int id, CancellationToken ct = default)
    {
        return GetAsync<Kontoauszug>($"api/admin/benutzer/{id}/finanzen", ct);
    }

    public Task<Fehlerzeile[]> AdminBenutzerFehlerAsync(int id, CancellationToken ct = default)
    {
        return GetAsync<Fehlerzeile[]>($"api/admin/benutzer/{id}/fehler", ct);
    }

    public async Task AdminFehlerZustandAsync(int id, Fehlerzustandswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Like the group call above, a single error's state is changed by PUT, with its id in the
        // path.
        using var antwort = await Send(() => http.PutAsJsonAsync($"api/admin/fehler/{id}/zustand", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task AdminFehlerAlleGefixtAsync(Fehlerbuendel buendel, CancellationToken ct = default)
    {
        using var http = Client();
        // A Fehlerbuendel marks several errors in one request, whereas AdminFehlerGefixtAsync
        // below handles a single id.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/fehler/gefixt", buendel, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public async Task AdminFehlerGefixtAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // A DELETE on the error's own path is sent here, with no body, in place of a POST.
        using var antwort = await Send(() => http.DeleteAsync($"api/admin/fehler/{id}", ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Benutzerzeile[]> AdminBenutzerAsync(string q = null, bool? gesperrt = null, CancellationToken ct = default)
    {
        var teile = new List<string>();
        // A null, empty or whitespace-only search is left out; anything else is trimmed before
        // escaping.
        if (!string.IsNullOrWhiteSpace(q))
        {
            teile.Add("q=" + Uri.EscapeDataString(q.Trim()));
        }
        if (gesperrt is bool wert)
        {
            // The flag is written in lower case by hand, since bool.ToString would produce True or
            // False.
            teile.Add("gesperrt=" + (wert ? "true" : "false"));
        }
        // E.g. q " Max " and gesperrt false give api/admin/benutzer?q=Max&gesperrt=false; with
        // neither given the bare path is requested.
        var pfad = teile.Count == 0 ? "api/admin/benutzer" : "api/admin/benutzer?" + string.Join("&", teile);
        return GetAsync<Benutzerzeile[]>(pfad, ct);
    }

    #endregion

    #region Rollen

    public Task<Rollenwahl[]> AdminRollenAsync(int id, CancellationToken ct = default)
    {
        // The id is the user's id in the path, the same one AdminRollenwechselAsync posts to.
        return GetAsync<Rollenwahl[]>($"api/admin/benutzer/{id}/rollen", ct);
    }

    public async Task AdminRollenwechselAsync(int id, Rollenwechselwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/benutzer/{id}/rollenwechsel", wunsch, JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    public Task<Rollenwechselanfrage[]> RollenwechselAsync(CancellationToken ct = default)
    {
        return GetAsync<Rollenwechselanfrage[]>("api/rollenwechsel", ct);
    }

    public async Task RollenwechselEntscheidenAsync(int id, bool annehmen, CancellationToken ct = default)
    {
        using var http = Client();
        // The decision is wrapped in a Rollenwechselentscheid body and posted for the request id,
        // so accepting and rejecting share one endpoint.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/rollenwechsel/{id}/entscheiden", new Rollenwechselentscheid(annehmen), JsonOptions, ct), null);
        await PruefeAsync(antwort, ct);
    }

    #endregion
}

#endregion
