/*
 * Wraps the backend's fleet, branch, workshop, admin, statistics, role, staff, application,
 * ownership and transfer endpoints as typed async methods of ApiClient. Most calls only build a
 * relative URL and hand it, with an optional request body, to the shared GetAsync, PostAsync or
 * HoleOptionalAsync helpers of the class. Calls that need PUT, DELETE or a POST without a body
 * follow a fixed sequence instead: open a client with Client(), pass the request to Send as a
 * delegate, then either deserialize the body with ReadAsync or only check the response with
 * PruefeAsync. Ids are put straight into paths. Free text in query strings goes through
 * Uri.EscapeDataString first. Many write calls return the refreshed list of rows, so callers can
 * redraw from the result without a second fetch.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using MibeNix.Contracts.Auth;

namespace MibeNix.Services;

/// <summary>Schmaler HTTP-Client für das Gemeinsam-Backend.</summary>
public sealed partial class ApiClient
{
    /// <summary>
    /// Fetches the fleet plates with a GET that has no parameters, deserialized as an array of
    /// Fuhrparkschild. Like the other wrappers it returns the helper's task directly instead of
    /// awaiting it, because nothing needs to be disposed here.
    /// </summary>
    public Task<MibeNix.Contracts.Niederlassungen.Fuhrparkschild[]> FuhrparkschilderAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Niederlassungen.Fuhrparkschild[]>("api/niederlassungen/schilder", ct);

    /// <summary>Fahrzeug aufnehmen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Kauffahrzeug> LkwAufnehmenAsync(
        MibeNix.Contracts.Niederlassungen.Fahrzeugaufnahme aufnahme, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Fahrzeugaufnahme, MibeNix.Contracts.Niederlassungen.Kauffahrzeug>(
            "api/niederlassungen/fahrzeug/aufnehmen", aufnahme, ct);

    /// <summary>Fahrzeug verschieben.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> FahrzeugVerschiebenAsync(
        MibeNix.Contracts.Niederlassungen.Fahrzeugumzug umzug, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Fahrzeugumzug, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/fahrzeug/verschieben", umzug, ct);

    /// <summary>Fahrzeug verkaufen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> FahrzeugVerkaufenAsync(
        MibeNix.Contracts.Niederlassungen.Fahrzeugverkauf verkauf, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Fahrzeugverkauf, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/fahrzeug/verkaufen", verkauf, ct);

    /// <summary>Miete eines Fahrzeugs ablösen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> MieteAbloesenAsync(
        MibeNix.Contracts.Niederlassungen.Mietabloese abloese, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Mietabloese, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/fahrzeug/abloesen", abloese, ct);

    /// <summary>Fahrzeug zuweisen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> FahrzeugZuweisenAsync(
        MibeNix.Contracts.Niederlassungen.Fahrzeugzuweisung zuweisung, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Fahrzeugzuweisung, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/fahrzeug/zuweisen", zuweisung, ct);

    /// <summary>Niederlassung ausbauen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> NiederlassungAusbauenAsync(
        MibeNix.Contracts.Niederlassungen.Ausbauwunsch wunsch, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Ausbauwunsch, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/ausbauen", wunsch, ct);

    /// <summary>Abgestellte Anhänger eines Spiels.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Kartenanhaenger[]> AbgestellteAnhaengerAsync(int spiel, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Niederlassungen.Kartenanhaenger[]>($"api/niederlassungen/abgestellt?spiel={spiel}", ct);

    /// <summary>Diesel bestellen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> DieselBestellenAsync(
        MibeNix.Contracts.Niederlassungen.Dieselbestellung bestellung, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Dieselbestellung, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/diesel", bestellung, ct);

    /// <summary>Fahrzeug in die Werkstatt geben.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> WerkstattAsync(
        MibeNix.Contracts.Niederlassungen.Werkstattwunsch wunsch, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Werkstattwunsch, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/fahrzeug/werkstatt", wunsch, ct);

    /// <summary>Fahrzeug reparieren.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> RepariereAsync(
        MibeNix.Contracts.Niederlassungen.Reparaturwunsch wunsch, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Reparaturwunsch, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/wartung/reparieren", wunsch, ct);

    /// <summary>Mehrere Fahrzeuge auf einmal reparieren.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> AlleReparierenAsync(
        MibeNix.Contracts.Niederlassungen.Sammelreparaturwunsch wunsch, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Sammelreparaturwunsch, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/wartung/alle-reparieren", wunsch, ct);

    /// <summary>Fahrzeug prüfen lassen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> PruefungAsync(
        MibeNix.Contracts.Wartung.Pruefwunsch wunsch, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Wartung.Pruefwunsch, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/wartung/pruefen", wunsch, ct);

    /// <summary>Die Werkstattaufträge.</summary>
    public Task<MibeNix.Contracts.Wartung.Werkstattauftrag[]> WerkstattauftraegeAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Wartung.Werkstattauftrag[]>("api/werkstatt/auftraege", ct);

    /// <summary>Einen Werkstattauftrag erteilen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> WerkstattauftragErteilenAsync(
        MibeNix.Contracts.Wartung.Werkstattauftragswunsch wunsch, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Wartung.Werkstattauftragswunsch, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/werkstatt/auftraege", wunsch, ct);

    /// <summary>Einen Auftrag übernehmen.</summary>
    public async Task<MibeNix.Contracts.Wartung.Werkstattauftrag[]> WerkstattauftragUebernehmenAsync(int id, CancellationToken ct = default)
    {
        // The client is declared with using var, so it is disposed only when the method ends. That
        // is after the awaited read below, so the captured client stays valid for as long as Send
        // may use it.
        using var http = Client();
        // The POST is sent with null content, so the whole action is carried by the path and the
        // interpolated id. For example, id 7 gives api/werkstatt/auftraege/7/uebernehmen. The
        // request is handed over as a lambda, so it starts only when Send invokes it.
        using var antwort = await Send(() => http.PostAsync($"api/werkstatt/auftraege/{id}/uebernehmen", null, ct));
        // The response is read as the full Werkstattauftrag array, so the caller gets the updated
        // order list. Awaiting here, instead of returning the task, keeps antwort and http
        // undisposed until deserialization has finished.
        return await ReadAsync<MibeNix.Contracts.Wartung.Werkstattauftrag[]>(antwort, ct);
    }

    /// <summary>Einen Auftrag abbrechen.</summary>
    public async Task<MibeNix.Contracts.Wartung.Werkstattauftrag[]> WerkstattauftragAbbrechenAsync(int id, CancellationToken ct = default)
    {
        // Same client-and-response sequence as taking over an order, but with a DELETE request.
        using var http = Client();
        // The DELETE targets the order's own resource path, api/werkstatt/auftraege/{id}. That
        // path has no action suffix, so the HTTP verb alone marks this as the cancel action.
        using var antwort = await Send(() => http.DeleteAsync($"api/werkstatt/auftraege/{id}", ct));
        // Returns the order list as it stands after the cancellation. The await keeps the response
        // alive until it has been read.
        return await ReadAsync<MibeNix.Contracts.Wartung.Werkstattauftrag[]>(antwort, ct);
    }

    /// <summary>Niederlassung kaufen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> NiederlassungKaufenAsync(int stadtId, string firma, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Niederlassungkauf, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen",
            new MibeNix.Contracts.Niederlassungen.Niederlassungkauf(stadtId, firma),
            ct);

    /// <summary>Lage des Systems.</summary>
    public Task<MibeNix.Contracts.Companies.Lagebild> LageAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.Lagebild>("api/admin/lage", ct);

    /// <summary>Alle Spieler mit ihrer Systemrolle.</summary>
    public Task<MibeNix.Contracts.Companies.Systemrollenzeile[]> SystemrollenAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.Systemrollenzeile[]>("api/admin/rollen", ct);

    /// <summary>Systemrollen durchsuchen.</summary>
    public Task<MibeNix.Contracts.Companies.Systemrollenzeile[]> SystemrollensucheAsync(string suche, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.Systemrollenzeile[]>("api/admin/suche?q=" + Uri.EscapeDataString(suche), ct);

    /// <summary>Einem Spieler eine Systemrolle geben.</summary>
    public async Task SystemrolleSetzenAsync(int userId, MibeNix.Contracts.Companies.Systemrolle rolle, CancellationToken ct = default)
    {
        // No value is returned here, but the client must still stay open until the response has
        // been checked.
        using var http = Client();
        // The body is built from userId and rolle as a Systemrollenwunsch and serialized with the
        // class's shared JsonOptions. This keeps its JSON shape consistent with the other calls
        // that use the same options.
        using var antwort = await Send(() =>
            http.PutAsJsonAsync("api/admin/rolle",
                new MibeNix.Contracts.Companies.Systemrollenwunsch(userId, rolle), JsonOptions, ct));
        // The endpoint returns nothing the caller uses, so only PruefeAsync runs on the response
        // and no body is deserialized.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Firma für eine ältere Niederlassung nachtragen.</summary>
    public Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> NiederlassungFirmaNachtragenAsync(int id, string firma, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Niederlassungen.Firmennachtrag, MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(
            "api/niederlassungen/firma", new MibeNix.Contracts.Niederlassungen.Firmennachtrag(id, firma), ct);

    /// <summary>Niederlassung auflösen.</summary>
    public async Task<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]> NiederlassungAufloesenAsync(int id, CancellationToken ct = default)
    {
        // Removing a branch uses the Client/Send/ReadAsync sequence because the GET and POST
        // helpers cannot issue a DELETE.
        using var http = Client();
        // The branch id goes into the path, for example api/niederlassungen/12 for id 12.
        using var antwort = await Send(() => http.DeleteAsync($"api/niederlassungen/{id}", ct));
        // Returns the remaining branch rows after the deletion, read while the response is still
        // undisposed.
        return await ReadAsync<MibeNix.Contracts.Niederlassungen.Niederlassungszeile[]>(antwort, ct);
    }

    /// <summary>
    /// Builds the optional season part of a statistics query. The property pattern is false for
    /// both null and the empty string, so either one yields "" and the parameter is left out.
    /// Otherwise the result starts with &amp; because it always follows ?spiel=…. For example,
    /// spiel 3 and "Winter" give ?spiel=3&amp;saison=Winter, and "A B" becomes &amp;saison=A%20B
    /// after escaping.
    /// </summary>
    static string Saisonteil(string saison) => saison is { Length: > 0 } ? "&saison=" + Uri.EscapeDataString(saison) : "";

    /// <summary>Die Speditionsstatistik einer Saison, ohne Saison die laufende.</summary>
    public Task<MibeNix.Contracts.Statistik.Speditionszeile[]> StatistikSpeditionenAsync(int spiel, string saison, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Statistik.Speditionszeile[]>(
            $"api/statistik/speditionen?spiel={spiel}{Saisonteil(saison)}", ct);

    /// <summary>Die Fahrerstatistik einer Saison.</summary>
    public Task<MibeNix.Contracts.Statistik.Spielerzeile[]> StatistikFahrerAsync(int spiel, string saison, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Statistik.Spielerzeile[]>(
            $"api/statistik/fahrer?spiel={spiel}{Saisonteil(saison)}", ct);

    /// <summary>Das Leistungsblatt der Spedition in einer Saison.</summary>
    public Task<MibeNix.Contracts.Statistik.Speditionsstatistik> StatistikSpeditionsblattAsync(int spiel, string saison, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Statistik.Speditionsstatistik>(
            $"api/statistik/speditionsblatt?spiel={spiel}{Saisonteil(saison)}", ct);

    /// <summary>Die Spielerstatistik einer Saison.</summary>
    public Task<MibeNix.Contracts.Statistik.Spielerzeile[]> StatistikSpielerAsync(int spiel, string saison, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Statistik.Spielerzeile[]>(
            $"api/statistik/spieler?spiel={spiel}{Saisonteil(saison)}", ct);

    /// <summary>Das Leistungsblatt eines Spielers in einer Saison.</summary>
    public Task<MibeNix.Contracts.Statistik.Spielerblatt> StatistikSpielerblattAsync(int id, int spiel, string saison, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Statistik.Spielerblatt>(
            $"api/statistik/spieler/{id}?spiel={spiel}{Saisonteil(saison)}", ct);

    /// <summary>Das Leistungsblatt eines Spielers.</summary>
    public Task<MibeNix.Contracts.Statistik.Spielerblatt> StatistikSpielerblattAsync(int id, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Statistik.Spielerblatt>($"api/statistik/spieler/{id}", ct);

    /// <summary>Alle Rollen des eigenen Unternehmens.</summary>
    public Task<MibeNix.Contracts.Companies.RolleRow[]> RollenAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.RolleRow[]>("api/rollen", ct);

    /// <summary>Eine weitere Rolle anlegen.</summary>
    public Task<MibeNix.Contracts.Companies.RolleRow[]> RolleAnlegenAsync(
        MibeNix.Contracts.Companies.RolleAnlegenRequest anfrage, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Companies.RolleAnlegenRequest, MibeNix.Contracts.Companies.RolleRow[]>("api/rollen", anfrage, ct);

    /// <summary>Die Rollen in eine neue Reihenfolge bringen.</summary>
    public async Task<MibeNix.Contracts.Companies.RolleRow[]> RollenSortierenAsync(int[] ids, CancellationToken ct = default)
    {
        // Reordering is a PUT with a JSON body, so it uses the explicit client sequence instead of
        // PostAsync.
        using var http = Client();
        // The ids array is wrapped unchanged in Rollenreihenfolge. Its order is sent exactly as
        // the caller supplied it, with no sorting, de-duplication or completeness check here, so
        // any such rules are left to the server.
        using var antwort = await Send(() =>
            http.PutAsJsonAsync("api/rollen/reihenfolge",
                new MibeNix.Contracts.Companies.Rollenreihenfolge(ids), JsonOptions, ct));
        // Returns the role list in the order it has after the reordering.
        return await ReadAsync<MibeNix.Contracts.Companies.RolleRow[]>(antwort, ct);
    }

    /// <summary>Eine Rolle ändern.</summary>
    public async Task<MibeNix.Contracts.Companies.RolleRow[]> RolleAendernAsync(
        int id, MibeNix.Contracts.Companies.RolleAendernRequest anfrage, CancellationToken ct = default)
    {
        // Editing a role needs a PUT, hence the explicit client sequence.
        using var http = Client();
        // The role id goes into the path, and the request object is serialized as it is with the
        // shared JsonOptions.
        using var antwort = await Send(() => http.PutAsJsonAsync($"api/rollen/{id}", anfrage, JsonOptions, ct));
        // Returns the complete role list rather than only the changed role.
        return await ReadAsync<MibeNix.Contracts.Companies.RolleRow[]>(antwort, ct);
    }

    /// <summary>Eine Rolle zur Startrolle machen.</summary>
    public async Task<MibeNix.Contracts.Companies.RolleRow[]> StartrolleSetzenAsync(int id, CancellationToken ct = default)
    {
        // The start-role change is a PUT without a body, so the explicit client sequence is used.
        using var http = Client();
        // PutAsync with null content: the role id and the startrolle suffix in the path are the
        // whole request.
        using var antwort = await Send(() => http.PutAsync($"api/rollen/{id}/startrolle", null, ct));
        // Returns the full role list.
        return await ReadAsync<MibeNix.Contracts.Companies.RolleRow[]>(antwort, ct);
    }

    /// <summary>Eine Rolle löschen.</summary>
    public async Task<MibeNix.Contracts.Companies.RolleRow[]> RolleLoeschenAsync(int id, CancellationToken ct = default)
    {
        // Deleting a role uses the DELETE variant of the client sequence.
        using var http = Client();
        // DELETE on api/rollen/{id}. Because the result is the whole list, a caller can tell the
        // role is gone from its absence there.
        using var antwort = await Send(() => http.DeleteAsync($"api/rollen/{id}", ct));
        // Returns the roles that remain after the deletion.
        return await ReadAsync<MibeNix.Contracts.Companies.RolleRow[]>(antwort, ct);
    }

    /// <summary>Die eigene Belegschaft.</summary>
    public Task<MibeNix.Contracts.Companies.MitgliedRow[]> MitgliederAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.MitgliedRow[]>("api/mitglieder", ct);

    /// <summary>Die Bewerbungen bei der eigenen Spedition.</summary>
    public Task<MibeNix.Contracts.Companies.IncomingApplication[]> EingegangeneBewerbungenAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.IncomingApplication[]>("api/companies/applications", ct);

    /// <summary>Eine Bewerbung annehmen.</summary>
    public Task<MibeNix.Contracts.Companies.IncomingApplication[]> BewerbungAnnehmenAsync(int id, CancellationToken ct = default) =>
        PostAsync<object, MibeNix.Contracts.Companies.IncomingApplication[]>($"api/applications/{id}/accept", new { }, ct);

    /// <summary>Eine Bewerbung ablehnen.</summary>
    public Task<MibeNix.Contracts.Companies.IncomingApplication[]> BewerbungAblehnenAsync(int id, CancellationToken ct = default) =>
        PostAsync<object, MibeNix.Contracts.Companies.IncomingApplication[]>($"api/applications/{id}/reject", new { }, ct);

    /// <summary>Steckbrief der eigenen Spedition.</summary>
    public Task<MibeNix.Contracts.Companies.SpeditionRow> SpeditionAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.SpeditionRow>("api/spedition", ct);

    /// <summary>Den Steckbrief ändern.</summary>
    public async Task<MibeNix.Contracts.Companies.SpeditionRow> SpeditionAendernAsync(
        MibeNix.Contracts.Companies.SpeditionAendernRequest anfrage, CancellationToken ct = default)
    {
        // Editing the company profile needs a PUT with a JSON body.
        using var http = Client();
        // PUT on the same api/spedition path that SpeditionAsync reads with GET, so the verb
        // decides between reading and changing the profile.
        using var antwort = await Send(() => http.PutAsJsonAsync("api/spedition", anfrage, JsonOptions, ct));
        // Returns the updated profile as a single SpeditionRow, not an array.
        return await ReadAsync<MibeNix.Contracts.Companies.SpeditionRow>(antwort, ct);
    }

    /// <summary>Eine Mitteilung an die eigene Belegschaft senden.</summary>
    public async Task SendeMitteilungAsync(MibeNix.Contracts.Companies.Speditionsmitteilung mitteilung, CancellationToken ct = default)
    {
        // A message is a POST with a body but no result, which PostAsync's typed result does not
        // cover. The explicit sequence is used for that reason.
        using var http = Client();
        // The message object is serialized with the shared JsonOptions and posted to the company's
        // message endpoint.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/spedition/mitteilung", mitteilung, JsonOptions, ct));
        // Only the response status is checked. Nothing from the body reaches the caller.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Der laufende Vorschlag zum Inhaberwechsel, fehlt er, kommt null.</summary>
    public Task<MibeNix.Contracts.Companies.Inhaberwechsel> InhaberwechselAsync(CancellationToken ct = default) =>
        HoleOptionalAsync<MibeNix.Contracts.Companies.Inhaberwechsel>("api/spedition/inhaberwechsel", ct);

    /// <summary>Den Inhaberwechsel vorschlagen.</summary>
    public Task<MibeNix.Contracts.Companies.Inhaberwechsel> InhaberwechselAnbietenAsync(int anUserId, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Companies.Inhaberwechselwunsch,
            MibeNix.Contracts.Companies.Inhaberwechsel>(
            "api/spedition/inhaberwechsel",
            new MibeNix.Contracts.Companies.Inhaberwechselwunsch(anUserId), ct);

    /// <summary>Den Inhaberwechsel annehmen – es kommt schon die neue Sitzung.</summary>
    public async Task<MibeNix.Contracts.Auth.SessionUser> InhaberwechselAnnehmenAsync(CancellationToken ct = default)
    {
        // The acceptance is sent as a POST without a body, so the explicit client sequence is
        // used.
        using var http = Client();
        // Sends the accept action on the annehmen sub-path of the ownership-change resource.
        using var antwort = await Send(() => http.PostAsync("api/spedition/inhaberwechsel/annehmen", null, ct));
        // The body is read as a SessionUser and not as an Inhaberwechsel. Accepting returns
        // session data directly, unlike fetching or proposing a change.
        return await ReadAsync<MibeNix.Contracts.Auth.SessionUser>(antwort, ct);
    }

    /// <summary>Den Inhaberwechsel ausschlagen.</summary>
    public async Task InhaberwechselAbsagenAsync(CancellationToken ct = default)
    {
        // Declining uses DELETE and returns nothing.
        using var http = Client();
        // The path is the same one that InhaberwechselAsync reads and InhaberwechselAnbietenAsync
        // posts to. Only the DELETE verb makes this the decline action.
        using var antwort = await Send(() => http.DeleteAsync("api/spedition/inhaberwechsel", ct));
        // Only the response status is checked on decline.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Das Übertragungsangebot des eigenen Unternehmens.</summary>
    public Task<MibeNix.Contracts.Companies.Uebertragungsangebot> UebertragungsangebotAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.Uebertragungsangebot>("api/spedition/uebertragung/angebot", ct);

    /// <summary>Mögliche Ziele einer Übertragung suchen.</summary>
    public Task<MibeNix.Contracts.Companies.Uebertragungsziel[]> UebertragungszieleAsync(
        string suche, CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.Uebertragungsziel[]>(
            "api/spedition/uebertragung/ziele?suche=" + Uri.EscapeDataString(suche), ct);

    /// <summary>Die Übertragungsanträge des eigenen Unternehmens.</summary>
    public Task<MibeNix.Contracts.Companies.Uebertragungsanfrage[]> UebertragungenAsync(CancellationToken ct = default) =>
        GetAsync<MibeNix.Contracts.Companies.Uebertragungsanfrage[]>("api/spedition/uebertragung", ct);

    /// <summary>Einen Übertragungsantrag stellen.</summary>
    public Task<MibeNix.Contracts.Companies.Uebertragungsanfrage> UebertragungAnfragenAsync(
        MibeNix.Contracts.Companies.Uebertragungswunsch wunsch, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Companies.Uebertragungswunsch,
            MibeNix.Contracts.Companies.Uebertragungsanfrage>("api/spedition/uebertragung", wunsch, ct);

    /// <summary>Der Anfrage zusagen.</summary>
    public Task<MibeNix.Contracts.Companies.Uebertragungsanfrage> UebertragungZusagenAsync(
        int id, MibeNix.Contracts.Companies.Uebertragungszusage zusage, CancellationToken ct = default) =>
        PostAsync<MibeNix.Contracts.Companies.Uebertragungszusage,
            MibeNix.Contracts.Companies.Uebertragungsanfrage>(
            $"api/spedition/uebertragung/{id}/zusage", zusage, ct);

    /// <summary>Die Anfrage ablehnen.</summary>
    public async Task UebertragungAblehnenAsync(int id, CancellationToken ct = default)
    {
        // Rejecting a transfer request needs a POST without a body or result.
        using var http = Client();
        // The request id and the ablehnen suffix in the path carry the whole action, and no
        // content is sent.
        using var antwort = await Send(() => http.PostAsync($"api/spedition/uebertragung/{id}/ablehnen", null, ct));
        // Only the response status is checked.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Die Anfrage zurückziehen.</summary>
    public async Task UebertragungZurueckziehenAsync(int id, CancellationToken ct = default)
    {
        // Withdrawing mirrors rejecting, with a different path suffix.
        using var http = Client();
        // POST with null content to the zurueckziehen sub-path of the given request id.
        using var antwort = await Send(() => http.PostAsync($"api/spedition/uebertragung/{id}/zurueckziehen", null, ct));
        // Only the response status is checked.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Das Unternehmen auflösen.</summary>
    public async Task<MibeNix.Contracts.Auth.SessionUser> SpeditionAufloesenAsync(string name, CancellationToken ct = default)
    {
        // Dissolving the company is a DELETE that still yields a result, so it uses the ReadAsync
        // variant of the sequence.
        using var http = Client();
        // The company name goes in the query string and is escaped first. For example, "Nord &
        // Süd" becomes Nord%20%26%20S%C3%BCd. Without the escaping, the & would split the name
        // into a second query parameter.
        using var antwort = await Send(() => http.DeleteAsync("api/spedition?name=" + Uri.EscapeDataString(name), ct));
        // The body is read as a SessionUser, the same result type that accepting an ownership
        // change returns, instead of a company or row list.
        return await ReadAsync<MibeNix.Contracts.Auth.SessionUser>(antwort, ct);
    }

    /// <summary>Tankkarte an- oder abdrehen.</summary>
    public async Task<MibeNix.Contracts.Companies.MitgliedRow[]> TankkarteSetzenAsync(int userId, bool an, CancellationToken ct = default)
    {
        // Switching the fuel card is a PUT with a small JSON body.
        using var http = Client();
        // The member id goes into the path, and the on/off flag is wrapped in Tankkartenwunsch as
        // the body. The same method therefore handles both switching on (true) and switching off
        // (false).
        using var antwort = await Send(() =>
            http.PutAsJsonAsync($"api/mitglieder/{userId}/tankkarte",
                new MibeNix.Contracts.Companies.Tankkartenwunsch(an), JsonOptions, ct));
        // Returns the full member list, so the caller can see the new card state for every member.
        return await ReadAsync<MibeNix.Contracts.Companies.MitgliedRow[]>(antwort, ct);
    }

    /// <summary>Die Rolle eines Mitarbeiters ändern.</summary>
    public async Task<MibeNix.Contracts.Companies.MitgliedRow[]> RolleZuweisenAsync(int userId, int rolleId, CancellationToken ct = default)
    {
        // Assigning a role is a PUT without a body.
        using var http = Client();
        // Both ids go into the path with nothing sent as content. For example, user 5 and role 2
        // give api/mitglieder/5/rolle/2.
        using var antwort = await Send(() => http.PutAsync($"api/mitglieder/{userId}/rolle/{rolleId}", null, ct));
        // Returns the member list as it stands after the role change.
        return await ReadAsync<MibeNix.Contracts.Companies.MitgliedRow[]>(antwort, ct);
    }
}
