/*
 * Maps client-side actions for admin user handling, name applications, support tickets, goals,
 * error reports, transfers, jobs and branches onto HTTP calls against relative api/ paths. Read
 * calls go to GetAsync, or to HoleOptionalAsync where a missing result comes back as null. Most
 * write calls open their own client through Client() and hand a lambda that issues the request to
 * Send, or to SendeGeduldig for calls on a running job. Both the client and the response are
 * disposed via using. The response then goes to PruefeAsync when nothing is returned, or to
 * ReadAsync when the body is the result, and request bodies share JsonOptions.
 */
using System.Net.Http.Json;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Diagnose;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Ziele;

namespace MibeNix.Services;

public sealed partial class ApiClient
{
    /// <summary>
    /// Fetches the profile of one user; the id goes straight into the path, e.g. 7 gives
    /// api/admin/benutzer/7.
    /// </summary>
    public Task<Benutzersteckbrief> AdminSteckbriefAsync(
        int id, CancellationToken ct = default)
        => GetAsync<Benutzersteckbrief>($"api/admin/benutzer/{id}", ct);

    /// <summary>
    /// Sets the lock state of a user with a PUT; the Sperrwunsch is serialized as the request body
    /// and no result is read.
    /// </summary>
    public async Task AdminSperreAsync(int id, Sperrwunsch wunsch, CancellationToken ct = default)
    {
        // A client is created per call and disposed when the method leaves, together with the
        // response declared below.
        using var http = Client();
        // The request is passed as a lambda, so Send decides when to start it instead of receiving
        // a request already in flight.
        using var antwort = await Send(() => http.PutAsJsonAsync(
            $"api/admin/benutzer/{id}/sperre", wunsch, JsonOptions, ct));
        // The response only goes through PruefeAsync; its body is not read, so the caller gets no
        // data back.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Same PUT pattern as the lock call, sending the requested new name to the name sub-path of
    /// the user.
    /// </summary>
    public async Task AdminUmbenennenAsync(int id, Namensaenderung wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PutAsJsonAsync(
            $"api/admin/benutzer/{id}/name", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Der Briefverkehr einer Bewerbung.</summary>
    public Task<Bewerbungsnachricht[]> BewerbungsverlaufAsync(
        int bewerbung, CancellationToken ct = default)
        => GetAsync<Bewerbungsnachricht[]>($"api/applications/{bewerbung}/nachrichten", ct);

    /// <summary>Schickt <paramref name="text"/> als Brief an der Bewerbung und gibt den
    /// ganzen Verlauf zurück — so erscheint die eigene Antwort, ohne dass sie erraten
    /// werden muss.</summary>
    public async Task<Bewerbungsnachricht[]> BewerbungSchreibenAsync(
        int bewerbung, string text, CancellationToken ct = default)
    {
        // The text is wrapped in a Bewerbungsnachrichtwunsch below, so the POST body is a JSON
        // object rather than a bare string.
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/applications/{bewerbung}/nachrichten",
            new Bewerbungsnachrichtwunsch(text), JsonOptions, ct));
        await PruefeAsync(antwort, ct);
        // A second round trip: the history is loaded fresh instead of appending the letter
        // locally, and if this GET fails the letter has already been sent.
        return await BewerbungsverlaufAsync(bewerbung, ct);
    }

    /// <summary>
    /// The bool is wrapped in a Zweitfensterwunsch record so the PUT body is a JSON object.
    /// </summary>
    public async Task AdminZweitfensterAsync(int id, bool an, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PutAsJsonAsync(
            $"api/admin/benutzer/{id}/zweitfenster", new Zweitfensterwunsch(an), JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Posts a message to the user's nachricht sub-path; nothing is read back.
    /// </summary>
    public async Task AdminNachrichtAsync(
        int id, Nachrichtenwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/admin/benutzer/{id}/nachricht", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Same POST pattern for a team note on the user.
    /// </summary>
    public async Task AdminTeamnotizAsync(
        int id, Teamnotizwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/admin/benutzer/{id}/teamnotiz", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Same POST pattern for a warning.
    /// </summary>
    public async Task AdminVerwarnenAsync(
        int id, Verwarnungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/admin/benutzer/{id}/verwarnung", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public Task<Namensantrag[]> AdminAntraegeAsync(
        bool? offen = null, CancellationToken ct = default)
    {
        // Null leaves out the query entirely; a value is spelled out as lowercase true or false
        // rather than interpolating the bool, which would give True or False, e.g. offen false
        // yields api/admin/antraege?offen=false.
        var pfad = offen is null ? "api/admin/antraege" : $"api/admin/antraege?offen={(offen.Value ? "true" : "false")}";
        return GetAsync<Namensantrag[]>(pfad, ct);
    }

    /// <summary>
    /// Sends the decision on one application via PUT to that application's own path.
    /// </summary>
    public async Task AdminAntragEntscheidenAsync(
        int id, Antragsentscheidung wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PutAsJsonAsync(
            $"api/admin/antraege/{id}", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Returns an array, so the history of one application can hold several entries.
    /// </summary>
    public Task<Namensantrag[]> AdminAntragsverlaufAsync(
        int id, CancellationToken ct = default)
        => GetAsync<Namensantrag[]>($"api/admin/antraege/{id}/verlauf", ct);

    /// <summary>Macht die letzte Entscheidung der Akte rückgängig.</summary>
    public async Task AdminAntragRueckgaengigAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Passing content null sends a POST without a body; the id in the path is all the request
        // carries.
        using var antwort = await Send(() => http.PostAsync(
            $"api/admin/antraege/{id}/rueckgaengig", content: null, ct));
        await PruefeAsync(antwort, ct);
    }

    public Task<Ticket[]> AdminTicketsAsync(
        bool? offen = null, CancellationToken ct = default)
    {
        // Same filter rule as for applications: null omits the parameter, otherwise offen=true or
        // offen=false is appended.
        var pfad = offen is null ? "api/admin/tickets" : $"api/admin/tickets?offen={(offen.Value ? "true" : "false")}";
        return GetAsync<Ticket[]>(pfad, ct);
    }

    /// <summary>
    /// Loads a single ticket by id.
    /// </summary>
    public Task<Ticket> AdminTicketAsync(int id, CancellationToken ct = default)
        => GetAsync<Ticket>($"api/admin/tickets/{id}", ct);

    public async Task AdminTicketAntwortAsync(
        int id, Ticketantwort antwort, CancellationToken ct = default)
    {
        using var http = Client();
        // Named antwortHttp because the parameter antwort already holds the Ticketantwort being
        // sent.
        using var antwortHttp = await Send(() => http.PostAsJsonAsync(
            $"api/admin/tickets/{id}/antwort", antwort, JsonOptions, ct));
        await PruefeAsync(antwortHttp, ct);
    }

    public async Task AdminTicketspalteAsync(
        int id, Ticketspaltenwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Moves the ticket by posting a Ticketspaltenwunsch to its spalte sub-path.
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/admin/tickets/{id}/spalte", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Die Ziele des Spielers.</summary>
    public Task<Zielansicht> ZielAsync(CancellationToken ct = default)
        => GetAsync<Zielansicht>("api/ziel", ct);

    /// <summary>Legt ein Ziel an und gibt die neue Zielansicht zurück.</summary>
    public async Task<Zielansicht> LegeZielAnAsync(
        Zielanlage anlage, CancellationToken ct = default)
    {
        using var http = Client();
        // POST to the collection path with the Zielanlage as body.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/ziel", anlage, JsonOptions, ct));
        // ReadAsync takes the place of PruefeAsync here and deserializes the updated Zielansicht
        // from the response.
        return await ReadAsync<Zielansicht>(antwort, ct);
    }

    /// <summary>Bricht das Ziel des Spiels <paramref name="spiel"/> ab.</summary>
    public async Task<Zielansicht> BrichZielAbAsync(string spiel, CancellationToken ct = default)
    {
        using var http = Client();
        // The game key is part of the path; the DELETE carries no body, but its response still
        // holds the new Zielansicht.
        using var antwort = await Send(() => http.DeleteAsync($"api/ziel/{spiel}", ct));
        return await ReadAsync<Zielansicht>(antwort, ct);
    }

    /// <summary>Erhöht das Ziel von <paramref name="spiel"/>.</summary>
    public async Task<Zielansicht> ErhoeheZielAsync(
        string spiel, Zielerhoehung erhoehung, CancellationToken ct = default)
    {
        using var http = Client();
        // PUT to the ziel sub-path of the game, returning the view after the increase.
        using var antwort = await Send(() => http.PutAsJsonAsync(
            $"api/ziel/{spiel}/ziel", erhoehung, JsonOptions, ct));
        return await ReadAsync<Zielansicht>(antwort, ct);
    }

    /// <summary>Meldet einen Fehler an den Server.</summary>
    public async Task MeldeFehlerAsync(Fehlermeldung meldung, CancellationToken ct = default)
    {
        using var http = Client();
        // Error reports are posted to api/protokoll; the response is only checked.
        using var antwort = await Send(() => http.PostAsJsonAsync(
            "api/protokoll", meldung, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Löscht den gemeldeten Fahrtstand.</summary>
    public async Task MeldeAbAsync(CancellationToken ct = default)
    {
        using var http = Client();
        // DELETE on a fixed path with no id and no body.
        using var antwort = await Send(() => http.DeleteAsync("api/fahrt/stand", ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// The query mitmir=1 is fixed, so this call has no variant without it.
    /// </summary>
    public Task<Empfaenger[]> EmpfaengerAsync(CancellationToken ct = default)
        => GetAsync<Empfaenger[]>("api/finanzen/empfaenger?mitmir=1", ct);

    public async Task<Ueberweisungsbeleg?> UeberweiseAsync(
        Ueberweisung anfrage, CancellationToken ct = default)
    {
        using var http = Client();
        // Posts the transfer; the response may or may not carry a receipt, see the 204 branch
        // below.
        using var antwort = await Send(() => http.PostAsJsonAsync(
            "api/finanzen/ueberweisung", anfrage, JsonOptions, ct));

        // Runs before the status code is inspected, so both a 204 and a response with a body pass
        // through PruefeAsync first.
        await PruefeAsync(antwort, ct);

        // 204 = kein Beleg, kein Fehler.
        return antwort.StatusCode == System.Net.HttpStatusCode.NoContent
            ? null
            : await antwort.Content.ReadFromJsonAsync<Ueberweisungsbeleg>(JsonOptions, ct);
    }

    /// <summary>Prüft eine Überweisung, ohne sie zu buchen.</summary>
    public Task<Ueberweisungspruefung> UeberweisungPruefenAsync(
        string iban, Kontoart quelle, string? spiel, CancellationToken ct = default)
        => GetAsync<Ueberweisungspruefung>(
            $"api/finanzen/ueberweisung/pruefen" +
            $"?iban={Uri.EscapeDataString(iban)}&quelle={quelle}" +
            (string.IsNullOrEmpty(spiel) ? "" : $"&spiel={Uri.EscapeDataString(spiel)}"), ct);

    /// <summary>Eine Seite Aufträge, bis zu vierzig. Der Zeitraum kommt als Datum und wird
    /// als Ortszeit ausgelegt.</summary>
    public Task<Auftragsseite> AuftraegeAsync(
        SpielArt spiel, DateTime von, DateTime bis, bool nurOffene, int ab,
        CancellationToken ct = default)
        => GetAsync<Auftragsseite>(
            $"api/jobs?spiel={(int)spiel}" +
            $"&von={Uri.EscapeDataString(DateTime.SpecifyKind(von.Date, DateTimeKind.Local).ToUniversalTime()
                .ToString("o", System.Globalization.CultureInfo.InvariantCulture))}" +
            $"&bis={Uri.EscapeDataString(DateTime.SpecifyKind(bis.Date.AddDays(1), DateTimeKind.Local).ToUniversalTime()
                .ToString("o", System.Globalization.CultureInfo.InvariantCulture))}" +
            $"&nurOffene={(nurOffene ? "true" : "false")}" +
            $"&ab={ab}&menge=40", ct);

    /// <summary>Rechnet einen geschafften Auftrag ab.</summary>
    public async Task AuftragAbrechnenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // POST with an empty body; the job id in the path is the only input to the settlement.
        using var antwort = await Send(() => http.PostAsync(
            $"api/jobs/{id}/abrechnen", content: null, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Verwirft einen Auftrag.</summary>
    public async Task AuftragLoeschenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // DELETE on the job itself; nothing is read back.
        using var antwort = await Send(() => http.DeleteAsync($"api/jobs/{id}", ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Der laufende Auftrag — oder <c>null</c>, wenn keiner läuft.</summary>
    public Task<LaufenderAuftrag?> LaufenderAuftragAsync(CancellationToken ct = default)
        => HoleOptionalAsync<LaufenderAuftrag>("api/jobs/laufend", ct);

    /// <summary>Ein Auftrag — und <c>null</c>, wenn es ihn nicht gibt.</summary>
    public Task<JobRow?> AuftragAsync(int id, CancellationToken ct = default)
        => HoleOptionalAsync<JobRow>($"api/jobs/{id}", ct);

    /// <summary>Startet einen angenommenen Auftrag und gibt ihn als laufenden zurück.</summary>
    public async Task<LaufenderAuftrag> AuftragStartenAsync(
        Auftragsstart start, CancellationToken ct = default)
    {
        using var http = Client();
        // SendeGeduldig replaces Send for this call and the other running-job calls below; its
        // second argument is a fixed label without the id.
        using var antwort = await SendeGeduldig(
            () => http.PostAsJsonAsync("api/jobs/start", start, JsonOptions, ct),
            "api/jobs/start");
        // The started job is read from the response body and returned as LaufenderAuftrag.
        return await ReadAsync<LaufenderAuftrag>(antwort, ct);
    }

    /// <summary>Setzt die Fracht eines laufenden Auftrags.</summary>
    public async Task AuftragsmasseAsync(int id, float frachtKg, CancellationToken ct = default)
    {
        using var http = Client();
        // The label is api/jobs/masse although the request path contains the id, e.g. job 12 is
        // sent to api/jobs/12/masse.
        using var antwort = await SendeGeduldig(
            () => http.PatchAsJsonAsync(
                $"api/jobs/{id}/masse", new Auftragsmasse(frachtKg), JsonOptions, ct),
            "api/jobs/masse");
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Hält einen laufenden Auftrag an oder gibt ihn wieder frei.</summary>
    public async Task AuftragPausierenAsync(int id, bool pausiert, CancellationToken ct = default)
    {
        using var http = Client();
        // PATCH with an Auftragspause record; the same call pauses or resumes depending on
        // pausiert.
        using var antwort = await SendeGeduldig(
            () => http.PatchAsJsonAsync(
                $"api/jobs/{id}/pause", new Auftragspause(pausiert), JsonOptions, ct),
            "api/jobs/pause");
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Meldet das Ende eines Auftrags und gibt das Ergebnis zurück — <c>null</c>,
    /// wenn der Server keines oder kein lesbares liefert.</summary>
    public async Task<Auftragsergebnis?> AuftragBeendenAsync(
        int id, Auftragsende ende, CancellationToken ct = default)
    {
        using var http = Client();
        // PUT of the Auftragsende; the response is checked first and then read in two steps below.
        using var antwort = await SendeGeduldig(
            () => http.PutAsJsonAsync($"api/jobs/{id}/ende", ende, JsonOptions, ct),
            "api/jobs/ende");
        await PruefeAsync(antwort, ct);

        // A 204 means the server sent no result, so null is returned without touching the body.
        if (antwort.StatusCode == System.Net.HttpStatusCode.NoContent)
            return null;

        // A body that is not valid JSON for Auftragsergebnis also yields null instead of an
        // exception; other exceptions, for instance from cancellation, still propagate.
        try
        {
            return await antwort.Content.ReadFromJsonAsync<Auftragsergebnis>(JsonOptions, ct);
        }
        catch (System.Text.Json.JsonException)
        {
            // Callers therefore cannot tell an empty answer from an unreadable one; both arrive as
            // null.
            return null;
        }
    }

    /// <summary>Setzt den Frachtschaden eines laufenden Auftrags in Prozent.</summary>
    public async Task AuftragsschadenAsync(int id, float frachtSchadenProzent, CancellationToken ct = default)
    {
        using var http = Client();
        // The percentage goes unchanged as a float into Auftragsschaden, e.g. 2.5 is sent as 2.5,
        // not as 0.025.
        using var antwort = await SendeGeduldig(
            () => http.PatchAsJsonAsync(
                $"api/jobs/{id}/frachtschaden", new Auftragsschaden(frachtSchadenProzent), JsonOptions, ct),
            "api/jobs/frachtschaden");
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Bricht einen laufenden Auftrag ab.</summary>
    public async Task AuftragAbbrechenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // PUT without a body; the job id in the path is all the abort request carries.
        using var antwort = await SendeGeduldig(
            () => http.PutAsync($"api/jobs/{id}/abbruch", content: null, ct),
            "api/jobs/abbruch");
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Meldet das Ablieferprotokoll eines Auftrags.</summary>
    public async Task AuftragProtokollAsync(
        int id, Ablieferbestaetigung protokoll, CancellationToken ct = default)
    {
        using var http = Client();
        // POST of the Ablieferbestaetigung to the protokoll sub-path; AuftragProtokollLesenAsync
        // reads the same path back via HoleOptionalAsync.
        using var antwort = await SendeGeduldig(
            () => http.PostAsJsonAsync($"api/jobs/{id}/protokoll", protokoll, JsonOptions, ct),
            "api/jobs/protokoll");
        // The response is only checked; the protocol is not returned to the caller.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Das Ablieferprotokoll eines Auftrags — <c>null</c> heißt, es liegt nichts vor.</summary>
    public Task<Ablieferprotokoll?> AuftragProtokollLesenAsync(
        int id, CancellationToken ct = default)
        => HoleOptionalAsync<Ablieferprotokoll>($"api/jobs/{id}/protokoll", ct);

    /// <summary>Die Niederlassungen eines Spiels.</summary>
    public Task<Niederlassungsblatt> NiederlassungenAsync(int spiel, CancellationToken ct = default)
        => GetAsync<Niederlassungsblatt>($"api/niederlassungen?spiel={spiel}", ct);

    /// <summary>Die Firmen einer Stadt.</summary>
    public Task<Kauffirma[]> NiederlassungsfirmenAsync(
        int spiel, string stadt, CancellationToken ct = default)
        => GetAsync<Kauffirma[]>(
            $"api/niederlassungen/firmen?spiel={spiel}&stadt={Uri.EscapeDataString(stadt)}", ct);

    /// <summary>Der Fahrzeugmarkt eines Spiels.</summary>
    public Task<Fahrzeugmarkt> FahrzeugmarktAsync(int spiel, CancellationToken ct = default)
        => GetAsync<Fahrzeugmarkt>($"api/niederlassungen/markt?spiel={spiel}", ct);

    /// <summary>Die Fahrer zur Auswahl.</summary>
    public Task<Fahrerwahl[]> FuhrparkfahrerAsync(CancellationToken ct = default)
        => GetAsync<Fahrerwahl[]>("api/niederlassungen/fahrer", ct);

    /// <summary>Kauft ein Fahrzeug auf dem Markt und gibt die Niederlassungen zurück.</summary>
    public Task<Niederlassungszeile[]> FahrzeugKaufenAsync(
        Fahrzeugkauf kauf, CancellationToken ct = default)
        => PostAsync<Fahrzeugkauf, Niederlassungszeile[]>("api/niederlassungen/fahrzeug", kauf, ct);
}
