/*
 * Wraps the admin HTTP endpoints for surveys, carriers (Speditionen), subscriptions, overlay
 * product keys, trips, the database view, the protocol, updates, maintenance and Steam bans. Reads
 * and calls with a typed answer go through the shared GetAsync and PostAsync helpers. Calls
 * without an answer follow one pattern: create a client with Client(), pass the request as a
 * delegate to Send, and hand the response to PruefeAsync. Every one of these calls creates its own
 * client and response and disposes both when it returns. Request bodies are serialized with the
 * shared JsonOptions.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using MibeNix.Contracts;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Niederlassungen;

namespace MibeNix.Services;

public sealed partial class ApiClient
{
    // --- Umfragen --------------------------------------------------------
    public async Task UmfrageSchliessenAsync(int id, CancellationToken ct = default)
    {
        // The client is disposed when the method returns, so nothing here keeps a connection or
        // state between calls.
        using var http = Client();
        // Send receives a lambda rather than a started task, so the POST begins only when Send
        // invokes it. The content is null, so the survey id in the path is the only input.
        using var antwort = await Send(() => http.PostAsync($"api/admin/umfragen/{id}/schliessen", null, ct));
        // The response goes to PruefeAsync before the method finishes, and the using above
        // disposes it afterwards.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// A read-only GET through the shared helper; the survey id goes straight into the path.
    /// </summary>
    public Task<Umfrageauswertung> UmfrageauswertungAsync(int id, CancellationToken ct = default) =>
        GetAsync<Umfrageauswertung>($"api/admin/umfragen/{id}/auswertung", ct);

    /// <summary>
    /// Here id addresses a single survey value under umfragen/werte, not a survey. The
    /// classification request is sent as a JSON body using JsonOptions.
    /// </summary>
    public async Task UmfragewertEinordnenAsync(int id, Umfrageeinordnungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/umfragen/werte/{id}/einordnung", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// This also addresses a survey value by its own id; the reply to it travels as a
    /// Nachrichtenwunsch body.
    /// </summary>
    public async Task UmfragewertBeantwortenAsync(int id, Nachrichtenwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/umfragen/werte/{id}/antwort", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// This is the only survey action in this file that reads a typed answer back after the
    /// bodiless POST.
    /// </summary>
    public async Task<Umfrageticketergebnis> UmfragewertTicketAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsync($"api/admin/umfragen/werte/{id}/ticket", null, ct));
        await PruefeAsync(antwort, ct);
        // The body is read only after PruefeAsync and before the using disposes the response. A
        // JSON body of null yields a null result despite the non-nullable return type.
        return await antwort.Content.ReadFromJsonAsync<Umfrageticketergebnis>(JsonOptions, ct);
    }

    // --- Speditionen -----------------------------------------------------
    public Task<Speditionsadminzeile[]> SpeditionsverwaltungAsync(string suche = "", string sortierung = "name", CancellationToken ct = default) =>
        GetAsync<Speditionsadminzeile[]>("api/admin/speditionen?q=" + Uri.EscapeDataString(suche)
            + "&sortierung=" + Uri.EscapeDataString(sortierung), ct);

    /// <summary>
    /// Carrier key figures as a whole; this call takes no id or filters.
    /// </summary>
    public Task<Speditionskennzahlen> SpeditionskennzahlenAsync(CancellationToken ct = default) =>
        GetAsync<Speditionskennzahlen>("api/admin/speditionen/kennzahlen", ct);

    /// <summary>Admin: Spedition sperren.</summary>
    public async Task SpeditionSperrenAsync(int id, string grund, CancellationToken ct = default)
    {
        using var http = Client();
        // Only the reason string is wrapped into a Speditionssperrwunsch. Unlocking, further down,
        // sends no body at all.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/speditionen/{id}/sperren", new Speditionssperrwunsch(grund), JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Admin: Spedition entsperren.</summary>
    public async Task SpeditionEntsperrenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // A bodiless POST, mirroring the lock call without a reason.
        using var antwort = await Send(() => http.PostAsync($"api/admin/speditionen/{id}/entsperren", null, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// The same path that SpeditionVerwaltenAsync patches. The HTTP verb decides between reading
    /// the details and changing them.
    /// </summary>
    public Task<Speditionsdetails> SpeditionsdetailsAsync(int id, CancellationToken ct = default) =>
        GetAsync<Speditionsdetails>($"api/admin/speditionen/{id}", ct);

    /// <summary>Admin: Daten einer Spedition ändern.</summary>
    public async Task SpeditionVerwaltenAsync(int id, Speditionsverwaltungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // PATCH on the carrier's own path carries the change request, where the other carrier
        // actions use POST on sub-paths.
        using var antwort = await Send(() => http.PatchAsJsonAsync($"api/admin/speditionen/{id}", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// This GET and the ones below differ only in path segment and result type, and all are keyed
    /// by the carrier id.
    /// </summary>
    public Task<MitgliedRow[]> SpeditionMitarbeiterAsync(int id, CancellationToken ct = default) =>
        GetAsync<MitgliedRow[]>($"api/admin/speditionen/{id}/mitarbeiter", ct);

    public Task<Speditionsbuchungszeile[]> SpeditionFinanzenAsync(int id, CancellationToken ct = default) =>
        GetAsync<Speditionsbuchungszeile[]>($"api/admin/speditionen/{id}/finanzen", ct);

    /// <summary>
    /// The fleet endpoint answers with branch rows, the same Niederlassungszeile type the fleet and
    /// branch actions below return.
    /// </summary>
    public Task<Niederlassungszeile[]> SpeditionFuhrparkAsync(int id, CancellationToken ct = default) =>
        GetAsync<Niederlassungszeile[]>($"api/admin/speditionen/{id}/fuhrpark", ct);

    /// <summary>
    /// Both the carrier and branch ids sit in the path, e.g. spedition 4 and niederlassung 9 give
    /// api/admin/speditionen/4/niederlassungen/9/firmen.
    /// </summary>
    public Task<Kauffirma[]> AdminNiederlassungsfirmenAsync(int spedition, int niederlassung, CancellationToken ct = default) =>
        GetAsync<Kauffirma[]>($"api/admin/speditionen/{spedition}/niederlassungen/{niederlassung}/firmen", ct);

    /// <summary>
    /// Unlike the read above, the branch id is not in the path. It travels in the Firmennachtrag
    /// body together with the company string, and the server's updated branch rows come back.
    /// </summary>
    public Task<Niederlassungszeile[]> AdminFirmaAendernAsync(int spedition, int niederlassung, string firma, CancellationToken ct = default) =>
        PostAsync<Firmennachtrag, Niederlassungszeile[]>($"api/admin/speditionen/{spedition}/niederlassungen/firma",
            new Firmennachtrag(niederlassung, firma), ct);

    public Task<Partnerzeile[]> SpeditionPartnerschaftenAsync(int id, CancellationToken ct = default) =>
        GetAsync<Partnerzeile[]>($"api/admin/speditionen/{id}/partnerschaften", ct);

    public Task<IncomingApplication[]> SpeditionBewerbungenAsync(int id, CancellationToken ct = default) =>
        GetAsync<IncomingApplication[]>($"api/admin/speditionen/{id}/bewerbungen", ct);

    public Task<Speditionsprotokollzeile[]> SpeditionVerlaufAsync(int id, CancellationToken ct = default) =>
        GetAsync<Speditionsprotokollzeile[]>($"api/admin/speditionen/{id}/verlauf", ct);

    /// <summary>
    /// The workshop request is posted under the fleet path and no answer body is read.
    /// </summary>
    public async Task SpeditionWerkstattAsync(int id, Werkstattwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/speditionen/{id}/fuhrpark/werkstatt", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Posts a booking under finanzen. The cash-desk actions further down use kasse paths instead.
    /// </summary>
    public async Task SpeditionBuchenAsync(int id, Speditionsbuchungswunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/speditionen/{id}/finanzen/buchung", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public Task<Speditionsseite> SpeditionsseiteAsync(int id, CancellationToken ct = default) =>
        GetAsync<Speditionsseite>($"api/admin/speditionen/{id}/seite", ct);

    /// <summary>
    /// The flag is written out as lowercase true or false rather than through bool.ToString, which
    /// would give True. For example, id 3, tage 30 and ats true build
    /// api/admin/speditionen/3/kasse?tage=30&amp;ats=true.
    /// </summary>
    public Task<Speditionskasse> SpeditionskasseAsync(int id, int tage, bool ats, CancellationToken ct = default) =>
        GetAsync<Speditionskasse>($"api/admin/speditionen/{id}/kasse?tage={tage}&ats={(ats ? "true" : "false")}", ct);

    /// <summary>
    /// This private helper holds the pattern of the inline actions for any JSON body type T without
    /// reading an answer. Seven methods in this file route through it.
    /// </summary>
    async Task SpeditionseingriffAsync<T>(string pfad, T wunsch, CancellationToken ct)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(pfad, wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public Task SpeditionTeambuchenAsync(int id, Teambuchung wunsch, CancellationToken ct = default) =>
        SpeditionseingriffAsync($"api/admin/speditionen/{id}/kasse/teambuchung", wunsch, ct);

    /// <summary>
    /// Two ids are involved: id selects the carrier and buchung the entry to reverse, while the
    /// reason goes in the Speditionsgrund body.
    /// </summary>
    public Task SpeditionZurueckbuchenAsync(int id, int buchung, Speditionsgrund wunsch, CancellationToken ct = default) =>
        SpeditionseingriffAsync($"api/admin/speditionen/{id}/kasse/{buchung}/zurueckbuchen", wunsch, ct);

    public Task SpeditionRegelnAsync(int id, Speditionsregelwunsch wunsch, CancellationToken ct = default) =>
        SpeditionseingriffAsync($"api/admin/speditionen/{id}/regeln", wunsch, ct);

    /// <summary>
    /// Unlike the helper-based actions, this one reads an answer and returns the branch rows from
    /// the response.
    /// </summary>
    public Task<Niederlassungszeile[]> SpeditionAusbautenAsync(int id, int niederlassung, Ausbaukorrektur wunsch, CancellationToken ct = default) =>
        PostAsync<Ausbaukorrektur, Niederlassungszeile[]>($"api/admin/speditionen/{id}/niederlassungen/{niederlassung}/ausbauten", wunsch, ct);

    /// <summary>
    /// The assignment goes to the fleet path; the branch rows from the response are returned.
    /// </summary>
    public Task<Niederlassungszeile[]> SpeditionFahrerZuweisenAsync(int id, Fahrerzuweisung wunsch, CancellationToken ct = default) =>
        PostAsync<Fahrerzuweisung, Niederlassungszeile[]>($"api/admin/speditionen/{id}/fuhrpark/zuweisen", wunsch, ct);

    public Task<Niederlassungszeile[]> SpeditionPanneBehebenAsync(int id, Pannenbehebung wunsch, CancellationToken ct = default) =>
        PostAsync<Pannenbehebung, Niederlassungszeile[]>($"api/admin/speditionen/{id}/fuhrpark/panne", wunsch, ct);

    /// <summary>
    /// The member's user id is in the path, and the chosen role is in the body.
    /// </summary>
    public Task SpeditionRolleAsync(int id, int userId, Adminrollenwahl wunsch, CancellationToken ct = default) =>
        SpeditionseingriffAsync($"api/admin/speditionen/{id}/mitglieder/{userId}/rolle", wunsch, ct);

    /// <summary>
    /// Removal reuses Speditionsgrund, the same reason body as the booking reversal.
    /// </summary>
    public Task SpeditionMitgliedEntfernenAsync(int id, int userId, Speditionsgrund wunsch, CancellationToken ct = default) =>
        SpeditionseingriffAsync($"api/admin/speditionen/{id}/mitglieder/{userId}/entfernen", wunsch, ct);

    /// <summary>Admin: Inhaber einer Spedition wählen.</summary>
    public Task SpeditionInhaberAsync(int id, Inhaberwahl wunsch, CancellationToken ct = default) =>
        SpeditionseingriffAsync($"api/admin/speditionen/{id}/inhaber", wunsch, ct);

    /// <summary>Admin: Spedition auflösen.</summary>
    public Task SpeditionAufloesenAsync(int id, Aufloesewunsch wunsch, CancellationToken ct = default) =>
        SpeditionseingriffAsync($"api/admin/speditionen/{id}/aufloesen", wunsch, ct);

    /// <summary>Der Stand der Telemetrie-Betatester: Anmeldungsstand, Ziel, Zugang.</summary>
    public Task<Betatesterstand> BetatesterstandAsync(CancellationToken ct = default) =>
        GetAsync<Betatesterstand>("api/betatester", ct);

    // --- Abos ------------------------------------------------------------
    public Task<Abozeile[]> AbolisteAsync(CancellationToken ct = default) =>
        GetAsync<Abozeile[]>("api/admin/abos", ct);

    /// <summary>
    /// Subscription records are addressed by user id, not by a subscription id of their own.
    /// </summary>
    public Task<Aboakte> AboakteAsync(int userId, CancellationToken ct = default) =>
        GetAsync<Aboakte>($"api/admin/abos/{userId}", ct);

    /// <summary>
    /// An anonymous object supplies the body, so its property names tage and grund become the JSON
    /// field names, subject to the naming policy in JsonOptions.
    /// </summary>
    public async Task AboVerlaengernAsync(int userId, int tage, string grund, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/abos/{userId}/verlaengern", new { tage, grund }, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    public async Task AboZuruecksetzenAsync(int userId, string grund, CancellationToken ct = default)
    {
        using var http = Client();
        // The reset sends only the reason; the user id in the path selects the record.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/abos/{userId}/zuruecksetzen", new { grund }, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Sperrt oder löst die IP, die ein Abo-Schlüssel zuletzt benutzt hat; liefert die IP.</summary>
    public async Task<string> AboIpAsync(int userId, string quelle, int id, CancellationToken ct = default)
    {
        using var http = Client();
        // quelle and id are passed through unchanged in an anonymous body next to the user id in
        // the path.
        using var antwort = await Send(() => http.PostAsJsonAsync($"api/admin/abos/{userId}/ip", new { quelle, id }, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
        // The answer is read as a raw JsonElement instead of a contract type, and only its ip
        // field is used.
        var body = await antwort.Content.ReadFromJsonAsync<JsonElement>(JsonOptions, ct);
        // GetProperty throws if the body has no ip property. A JSON null there turns into an empty
        // string through the null-coalescing operator.
        return body.GetProperty("ip").GetString() ?? "";
    }

    // --- Produktschlüssel (Overlay) ---------------------------------------
    public Task<Produktschluesselzeile[]> AdminProduktschluesselAsync(string suche, CancellationToken ct = default) =>
        GetAsync<Produktschluesselzeile[]>("api/admin/overlay/schluessel?suche=" + Uri.EscapeDataString(suche), ct);

    /// <summary>Schlägt einen Schlüssel claim-genau nach (alle Felder zurück).</summary>
    public Task<Overlayschluesselpruefergebnis> OverlaySchluesselPruefenAsync(string schluessel, CancellationToken ct = default) =>
        GetAsync<Overlayschluesselpruefergebnis>("api/admin/overlay/schluessel/" + Uri.EscapeDataString(schluessel), ct);

    /// <summary>Die bereits erzeugten Geschenkschlüssel (reine Anzeige).</summary>
    public Task<Produktschluesselzeile[]> GeschenkschluesselAsync(CancellationToken ct = default) =>
        GetAsync<Produktschluesselzeile[]>("api/admin/overlay/geschenke", ct);

    /// <summary>Erzeugt einen frischen Geschenkschlüssel.</summary>
    public Task<Produktschluesselzeile> GeschenkschluesselErzeugenAsync(Geschenkwunsch wunsch, CancellationToken ct = default) =>
        PostAsync<Geschenkwunsch, Produktschluesselzeile>("api/admin/overlay/geschenke", wunsch, ct);

    // --- Fahrten -----------------------------------------------------------
    /// <summary>Fahrten nach Zustand (null = alle) und Freitext.</summary>
    public Task<Adminfahrt[]> AdminFahrtenAsync(string suche, int? zustand, CancellationToken ct = default) =>
        GetAsync<Adminfahrt[]>("api/admin/fahrten?suche=" + Uri.EscapeDataString(suche)
            + (zustand is { } z ? $"&zustand={z}" : ""), ct);

    /// <summary>Der Papierkorb.</summary>
    public Task<Adminfahrt[]> AdminFahrtenPapierkorbAsync(CancellationToken ct = default) =>
        GetAsync<Adminfahrt[]>("api/admin/fahrten/papierkorb", ct);

    /// <summary>Die Fahrten nach Register: Freitext und Filter. Alle/Aktiv/
    /// Offen/Abgeschlossen/Storniert/Abgebrochen über die Fahrtenregeln; der
    /// Papierkorb schaut in den Papierkorb.</summary>
    public Task<Adminfahrt[]> AdminFahrtenAsync(string suche, Fahrtenfilter filter, CancellationToken ct = default)
    {
        // Der Papierkorb ist eine Liste für sich und darf den Rest nicht verdecken
        // (Fahrtenregeln).
        if (filter == Fahrtenfilter.Papierkorb)
            return GetAsync<Adminfahrt[]>("api/admin/fahrten/papierkorb?suche=" + Uri.EscapeDataString(suche), ct);
        // Fahrtenregeln turns the register into an optional state number and an optional filter
        // word. Each is added to the query only when it is not null, so if both are null the URL
        // carries just suche.
        var zustand = Fahrtenregeln.Zustand(filter);
        var wort = Fahrtenregeln.Filterwort(filter);
        // suche is percent-encoded so characters such as & or spaces cannot split the query, e.g.
        // "A & B" becomes A%20%26%20B. The filter word is appended as returned.
        return GetAsync<Adminfahrt[]>("api/admin/fahrten?suche=" + Uri.EscapeDataString(suche)
            + (zustand is { } z ? $"&zustand={z}" : "")
            + (wort is { } w ? "&filter=" + w : ""), ct);
    }

    /// <summary>Je Fahrtzustand, was zu ihm alles zählt, und was nirgends.</summary>
    public Task<Fahrtenzahlen> AdminFahrtenzahlenAsync(string suche, CancellationToken ct = default) =>
        GetAsync<Fahrtenzahlen>("api/admin/fahrten/zahlen?suche=" + Uri.EscapeDataString(suche), ct);

    /// <summary>Die Lebensgeschichte einer Fahrt.</summary>
    public Task<Fahrtereigniszeile[]> AdminFahrtereignisseAsync(int id, CancellationToken ct = default) =>
        GetAsync<Fahrtereigniszeile[]>($"api/admin/fahrten/{id}/ereignisse", ct);

    // --- Datenbank ---------------------------------------------------------
    public Task<Datenbankueberblick> DatenbankueberblickAsync(CancellationToken ct = default)
        => GetAsync<Datenbankueberblick>("api/admin/datenbank", ct);

    /// <summary>
    /// The table name is escaped as a path segment, so a name containing / stays one segment, e.g.
    /// a/b becomes a%2Fb.
    /// </summary>
    public Task<Datenblatt> DatenblattAsync(string tabelle, string suche, CancellationToken ct = default)
        => GetAsync<Datenblatt>("api/admin/datenbank/" + Uri.EscapeDataString(tabelle)
            + "?suche=" + Uri.EscapeDataString(suche), ct);

    // --- Protokoll -------------------------------------------------------
    public Task<Protokollseite> AdminprotokollAsync(
        Protokollbereich bereich, Protokollzeitraum zeitraum, int person,
        string suche, int vor, CancellationToken ct = default)
        => GetAsync<Protokollseite>(
            $"api/admin/protokoll?bereich={bereich}&zeitraum={zeitraum}"
            + $"&person={person}&suche={Uri.EscapeDataString(suche)}&vor={vor}", ct);

    // --- Updates -----------------------------------------------------------
    public Task<Updateuebersicht> UpdateuebersichtAsync(CancellationToken ct = default)
        => GetAsync<Updateuebersicht>("api/admin/updates", ct);

    // --- Wartung -----------------------------------------------------------
    /// <summary>Der Wartungsstand: blockt die API die Anmeldungen?</summary>
    public Task<Wartungsstand> WartungsstandAsync(CancellationToken ct = default)
        => GetAsync<Wartungsstand>("api/admin/betrieb/wartung", ct);

    /// <summary>Die Wartung eintragen oder aufheben; liefert den Stand danach.</summary>
    public Task<Wartungsstand> WartungSetzenAsync(Wartungswunsch wunsch, CancellationToken ct = default)
        => PostAsync<Wartungswunsch, Wartungsstand>("api/admin/betrieb/wartung", wunsch, ct);

    /// <summary>Einen Wartungsplan setzen; liefert den Stand danach.</summary>
    public Task<Wartungsstand> WartungPlanenAsync(Wartungsplanwunsch wunsch, CancellationToken ct = default)
        => PostAsync<Wartungsplanwunsch, Wartungsstand>("api/admin/betrieb/wartung/plan", wunsch, ct);

    /// <summary>Plant die nächste Wartung ab.</summary>
    public Task<Wartungsstand> WartungAbsagenAsync(CancellationToken ct = default)
        => PostAsync<object, Wartungsstand>("api/admin/betrieb/wartung/plan/absagen", new { }, ct);

    // --- Steam (Sperren und zurückgetretene Konten) -------------------------
    /// <summary>Der aktuelle Steam-Name (und der Käufer dahinter, wenn es einer ist).</summary>
    public Task<Steamvorschau> SteamvorschauAsync(string steamId, CancellationToken ct = default) =>
        GetAsync<Steamvorschau>("api/admin/betrieb/steamname/" + Uri.EscapeDataString(steamId), ct);

    /// <summary>
    /// The same path as SteamSperrenAsync. GET lists the bans there, while POST adds one.
    /// </summary>
    public Task<Steamsperre[]> SteamsperrenAsync(CancellationToken ct = default) =>
        GetAsync<Steamsperre[]>("api/admin/betrieb/steamsperren", ct);

    public async Task SteamSperrenAsync(Steamsperrwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // The ban request goes as a JSON body, and no answer is read beyond PruefeAsync.
        using var antwort = await Send(() => http.PostAsJsonAsync("api/admin/betrieb/steamsperren", wunsch, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }
}
