/*
 * Exposes the server's dispatch, partnership, shared-tour, vehicle-breakdown, driver, access and
 * company endpoints as typed async calls on ApiClient. Most methods forward in one line to the
 * GetAsync and PostAsync helpers, passing a relative path, an optional request body and the
 * cancellation token, and return the deserialized reply. DELETE requests, bodiless POSTs and calls
 * that return nothing are written out by hand: each gets a client from Client(), hands the request
 * to Send as a lambda, then checks the response with PruefeAsync or deserializes it with
 * ReadAsync. Free-text query values go through Uri.EscapeDataString. The optional tonnage is
 * formatted with the invariant culture, so 12.5 is sent as tonnen=12.5 rather than 12,5 under a
 * German locale. Many dispatch calls append the shared Schlank query fragment after the question
 * mark.
 */
using System.Globalization;
using System.Net.Http.Json;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Contracts.Zugang;

namespace MibeNix.Services;

public sealed partial class ApiClient
{
    /// <summary>Übernahme eines Angebots. Ohne Tonnenangabe geht der
    /// Wunsch ohne Tonnen-Parameter an den Server.</summary>
    public Task<Dispoansicht> AngebotUebernehmenAsync(int id, decimal? tonnen = null,
        CancellationToken ct = default)
        => PostAsync<object, Dispoansicht>(tonnen is decimal t
            ? $"api/dispo/angebote/{id}/uebernehmen?{Schlank}" +
              $"&tonnen={t.ToString(CultureInfo.InvariantCulture)}"
            : $"api/dispo/angebote/{id}/uebernehmen?{Schlank}",
            new { }, ct);

    /// <summary>DLC-Kartenkauf: ein freier eigener Slot der
    /// eingeplanten Karte/Serie; kostet eine Firmenbörsenbuchung.</summary>
    public Task<Dispoansicht> DispodlcSchaltenAsync(Kartendlcwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Kartendlcwunsch, Dispoansicht>(
            $"api/dispo/dlcs?{Schlank}", wunsch, ct);

    /// <summary>Spielstreckenmeldung: eigene Spielstrecken, als
    /// Dispoplan-Punkte erkannt; der Dispoplan der Antwort ist der eigene.</summary>
    public Task<Spielstreckenantwort> SpielstreckenMeldenAsync(
        Spielstreckenmeldung meldung, CancellationToken ct = default)
        => PostAsync<Spielstreckenmeldung, Spielstreckenantwort>(
            "api/dispo/spielstrecken", meldung, ct);

    /// <summary>
    /// Plain GET of the caller's own plan (the meinplan path), with no Schlank fragment, unlike the
    /// dispatch changes that return a Dispoansicht.
    /// </summary>
    public Task<Dispoplan> DispoplanAsync(CancellationToken ct = default)
        => GetAsync<Dispoplan>("api/dispo/meinplan", ct);

    /// <summary>Suchliste der Firmen an einem Spielstadtort (Firmenliste des
    /// gewählten Spiels mit seinem Standort).</summary>
    public Task<string[]> DispofirmenAsync(int spiel, string stadt,
        CancellationToken ct = default)
        => GetAsync<string[]>($"api/dispo/firmen?spiel={spiel}" +
            $"&stadt={Uri.EscapeDataString(stadt)}", ct);

    /// <summary>Standorte der eingeplanten Spiele je Spielvariante.</summary>
    public Task<string[]> DispostaedteAsync(int spiel,
        CancellationToken ct = default)
        => GetAsync<string[]>($"api/dispo/staedte?spiel={spiel}", ct);

    /// <summary>
    /// Takes no game-variant argument, unlike DispostaedteAsync and StadtkuerzelAsync, so the
    /// request path never changes.
    /// </summary>
    public Task<string[]> BusstaedteAsync(CancellationToken ct = default)
        => GetAsync<string[]>("api/dispo/busstaedte", ct);

    /// <summary>Stadt-Kürzel-Paare je Spielvariante (Startort-Beschriftung).</summary>
    public Task<Stadtkuerzel[]> StadtkuerzelAsync(int spiel,
        CancellationToken ct = default)
        => GetAsync<Stadtkuerzel[]>($"api/dispo/stadtkuerzel?spiel={spiel}", ct);

    /// <summary>Spielstands-Auftrag einer Etappe.</summary>
    public Task<Spielstandauftrag> EtappeSpielstandAsync(int id,
        CancellationToken ct = default)
        => GetAsync<Spielstandauftrag>($"api/dispo/etappen/{id}/spielstand", ct);

    /// <summary>Spielstand-Paket alles Anstehenden.</summary>
    public Task<Spielstandpaket> MeinSpielstandAsync(CancellationToken ct = default)
        => GetAsync<Spielstandpaket>("api/dispo/meinplan/spielstand", ct);

    /// <summary>Etappenbeginn als eigenständige Meldung.</summary>
    public async Task EtappeBeginnenAsync(int id, Etappenbeginn beginn,
        CancellationToken ct = default)
    {
        // Each hand-written call gets its own client from Client(), and using var disposes both
        // the client and the response when the method returns.
        using var http = Client();
        // The request is wrapped in a lambda, so it starts only when Send invokes it; the body is
        // serialized with the shared JsonOptions.
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/dispo/etappen/{id}/beginn", beginn, JsonOptions, ct));
        // No reply body is read, so callers get no value back, only whatever outcome PruefeAsync
        // produces for the response.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Ankunftsmeldung.</summary>
    public Task<Ankunftsergebnis> AnkunftMeldenAsync(int id,
        Ankunftsmeldung meldung, CancellationToken ct = default)
        => PostAsync<Ankunftsmeldung, Ankunftsergebnis>(
            $"api/dispo/etappen/{id}/ankunft", meldung, ct);

    /// <summary>„Fracht ab hier".</summary>
    public Task<Frachtabhier> FrachtAbHierAsync(int anhaengerId,
        CancellationToken ct = default)
        => GetAsync<Frachtabhier>($"api/dispo/eigenfracht/{anhaengerId}", ct);

    /// <summary>Eigenfracht anlegen;
    /// markt=nein für Mitspieler.</summary>
    public Task<Dispoansicht> EigenfrachtAnlegenAsync(Frachtabhierwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Frachtabhierwunsch, Dispoansicht>(
            $"api/dispo/eigenfracht?{Schlank}", wunsch, ct);

    // --- Leerfahrten --------------------------

    /// <summary>Rückfracht-Auswahl nach Etappenende.</summary>
    public Task<Rueckfrachtauswahl> RueckfrachtauswahlAsync(int id, int anhaengerId,
        CancellationToken ct = default)
        => GetAsync<Rueckfrachtauswahl>(
            $"api/dispo/{id}/rueckfracht/{anhaengerId}", ct);

    /// <summary>Rückfracht annehmen oder Ausweichen.</summary>
    public Task<Dispoansicht> RueckfrachtAnlegenAsync(int id, Rueckfrachtwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Rueckfrachtwunsch, Dispoansicht>(
            $"api/dispo/{id}/rueckfracht?{Schlank}", wunsch, ct);

    /// <summary>Leerfahrt anlegen.
    /// markt=nein für Mitspieler.</summary>
    public Task<Dispoansicht> LeerfahrtAnlegenAsync(Leerfahrtwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Leerfahrtwunsch, Dispoansicht>(
            "api/dispo/leerfahrten?markt=nein", wunsch, ct);

    // --- Buslinien -------------------

    public Task<Buslinienplan[]> BuslinienAsync(CancellationToken ct = default)
        => GetAsync<Buslinienplan[]>("api/dispo/buslinien", ct);

    /// <summary>
    /// The server answers with an array of bus line plans rather than the single line that was
    /// created.
    /// </summary>
    public Task<Buslinienplan[]> BuslinieAnlegenAsync(Buslinienwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Buslinienwunsch, Buslinienplan[]>(
            "api/dispo/buslinien", wunsch, ct);

    /// <summary>
    /// Like BuslinieAnlegenAsync, this answers with a Buslinienplan array, so the caller can
    /// refresh its list straight from the delete response.
    /// </summary>
    public async Task<Buslinienplan[]> BuslinieLoeschenAsync(int id,
        CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.DeleteAsync(
            $"api/dispo/buslinien/{id}", ct));
        // ReadAsync alone turns the response into the array; no separate PruefeAsync step runs
        // first here.
        return await ReadAsync<Buslinienplan[]>(antwort, ct);
    }

    // --- Leerfahrten --------------------------------------

    /// <summary>Leerfahrt löschen. markt=nein für Mitspieler.</summary>
    public async Task<Dispoansicht> LeerfahrtLoeschenAsync(int id,
        CancellationToken ct = default)
    {
        using var http = Client();
        // LeerfahrtAnlegenAsync sends a literal markt=nein query, while deletion appends the
        // shared Schlank fragment instead.
        using var antwort = await Send(() => http.DeleteAsync(
            $"api/dispo/leerfahrten/{id}?{Schlank}", ct));
        // The reply is a Dispoansicht, the same view that the abort and postpone calls return.
        return await ReadAsync<Dispoansicht>(antwort, ct);
    }

    /// <summary>Leerfahrt-Gegenstück von EtappeBeginnenAsync.</summary>
    public async Task LeerfahrtBeginnenAsync(int id, Etappenbeginn beginn,
        CancellationToken ct = default)
    {
        using var http = Client();
        // Uses the same Etappenbeginn payload and JsonOptions as EtappeBeginnenAsync; only the
        // leerfahrten path segment differs.
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/dispo/leerfahrten/{id}/beginn", beginn, JsonOptions, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>Leerfahrt-Gegenstück von AnkunftMeldenAsync.</summary>
    public Task<Ankunftsergebnis> LeerfahrtAnkunftAsync(int id,
        Ankunftsmeldung meldung, CancellationToken ct = default)
        => PostAsync<Ankunftsmeldung, Ankunftsergebnis>(
            $"api/dispo/leerfahrten/{id}/ankunft", meldung, ct);

    // --- Fahraufträge -----------------------------------------------------

    public Task<Dispoansicht> FahrauftragAufschiebenAsync(int id, int tage,
        CancellationToken ct = default)
        => PostAsync<object, Dispoansicht>(
            $"api/dispo/{id}/aufschub/{tage}?{Schlank}", new { }, ct);

    /// <summary>
    /// Abort is a DELETE on the bare order path api/dispo/{id}, while the aufschub and rueckfracht
    /// calls add sub-paths to the same id.
    /// </summary>
    public async Task<Dispoansicht> FahrauftragAbbrechenAsync(int id,
        CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.DeleteAsync(
            $"api/dispo/{id}?{Schlank}", ct));
        return await ReadAsync<Dispoansicht>(antwort, ct);
    }

    // --- Partnerschaften --------------------------------------------------

    public Task<Partnerlage> PartnerlageAsync(CancellationToken ct = default)
        => GetAsync<Partnerlage>("api/partnerschaften", ct);

    /// <summary>
    /// The search text is escaped so that spaces and reserved characters survive. For example, "A
    /// &amp; B" is sent as q=A%20%26%20B, where an unescaped ampersand would split the query.
    /// </summary>
    public Task<CompanySummary[]> PartnersucheAsync(string suche,
        CancellationToken ct = default)
        => GetAsync<CompanySummary[]>(
            "api/partnerschaften/suche?q=" + Uri.EscapeDataString(suche), ct);

    /// <summary>
    /// No JsonOptions is passed here, unlike EtappeBeginnenAsync and PartnerSchreibenAsync, so the
    /// default serializer settings of System.Net.Http.Json apply.
    /// </summary>
    public async Task PartnerAnfragenAsync(Partnerwunsch wunsch,
        CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(
            "api/partnerschaften", wunsch, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// The bool is wrapped in a Kartenfreigabe record, so the server receives an object rather than
    /// a bare true or false. The same endpoint serves both values of frei.
    /// </summary>
    public async Task PartnerkarteAsync(int id, bool frei,
        CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/partnerschaften/{id}/karte", new Kartenfreigabe(frei), ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// The map branch list comes from the niederlassungen path, not from the partnerschaften paths
    /// around it.
    /// </summary>
    public Task<Kartenniederlassung[]> KartenniederlassungenAsync(
        CancellationToken ct = default)
        => GetAsync<Kartenniederlassung[]>("api/niederlassungen/karte", ct);

    public async Task PartnerAnnehmenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Passing null content sends a POST with no body, so the partnership id in the path is all
        // the server receives.
        using var antwort = await Send(() => http.PostAsync(
            $"api/partnerschaften/{id}/annehmen", null, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// The five Partneranteil wrappers differ only in the step name used as the last path segment.
    /// Only vorschlagen and annehmen carry a percentage, wrapped in an Anteilwunsch.
    /// </summary>
    public Task PartneranteilVorschlagenAsync(int id, int prozent,
        CancellationToken ct = default)
        => PartneranteilAsync(id, "vorschlagen", new Anteilwunsch(prozent), ct);

    /// <summary>
    /// Accepting repeats the percentage. For example, id 7 with 30 posts an Anteilwunsch holding 30
    /// to api/spedition/partner/7/annehmen.
    /// </summary>
    public Task PartneranteilAnnehmenAsync(int id, int prozent,
        CancellationToken ct = default)
        => PartneranteilAsync(id, "annehmen", new Anteilwunsch(prozent), ct);

    /// <summary>
    /// Steps without a figure pass null, which makes PartneranteilAsync send an empty POST.
    /// </summary>
    public Task PartneranteilAblehnenAsync(int id, CancellationToken ct = default)
        => PartneranteilAsync(id, "ablehnen", null, ct);

    public Task PartneranteilZurueckziehenAsync(int id, CancellationToken ct = default)
        => PartneranteilAsync(id, "zurueckziehen", null, ct);

    /// <summary>
    /// Uses the same step route with beenden. PartnerLoesenAsync, by contrast, sends a DELETE to
    /// the partnerschaften path.
    /// </summary>
    public Task PartneranteilBeendenAsync(int id, CancellationToken ct = default)
        => PartneranteilAsync(id, "beenden", null, ct);

    /// <summary>Ein Schritt der Anteilsverhandlung; ohne Wunsch geht die
    /// Anfrage ohne Inhalt.</summary>
    private async Task PartneranteilAsync(int id, string schritt,
        Anteilwunsch? wunsch, CancellationToken ct)
    {
        using var http = Client();
        // Both branches target api/spedition/partner, not api/partnerschaften like the other
        // partner calls. Choosing the branch inside the lambda keeps a single Send call for both
        // body shapes.
        using var antwort = await Send(() => wunsch is not null
            ? http.PostAsJsonAsync($"api/spedition/partner/{id}/{schritt}", wunsch, ct)
            : http.PostAsync($"api/spedition/partner/{id}/{schritt}", null, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Declining an invitation is a bodiless POST; it differs from PartnerAnnehmenAsync only in the
    /// last path segment.
    /// </summary>
    public async Task PartnerAblehnenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsync(
            $"api/partnerschaften/{id}/ablehnen", null, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Dissolving a partnership is a DELETE on the partnership resource itself.
    /// </summary>
    public async Task PartnerLoesenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.DeleteAsync(
            $"api/partnerschaften/{id}", ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Returns the message history for one partnership id, the same array type that
    /// PartnerSchreibenAsync returns.
    /// </summary>
    public Task<Partnernachricht[]> PartnerverlaufAsync(int id,
        CancellationToken ct = default)
        => GetAsync<Partnernachricht[]>($"api/partnerschaften/{id}/nachrichten", ct);

    /// <summary>
    /// The message text is wrapped in a Partnernachrichtwunsch, and the reply is a Partnernachricht
    /// array, the same type that PartnerverlaufAsync returns.
    /// </summary>
    public async Task<Partnernachricht[]> PartnerSchreibenAsync(int id, string text,
        CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/partnerschaften/{id}/nachrichten",
            new Partnernachrichtwunsch(text), JsonOptions, ct));
        // PruefeAsync examines the response before ReadAsync consumes its body. Both use the same
        // antwort, which stays undisposed until the method returns.
        await PruefeAsync(antwort, ct);
        return await ReadAsync<Partnernachricht[]>(antwort, ct);
    }

    // --- Geteilte Touren --------------------------------------------------

    public Task<Teilenlage> GeteiltLageAsync(CancellationToken ct = default)
        => GetAsync<Teilenlage>("api/partnerschaften/geteilt", ct);

    public Task<Teilquelle[]> TeilbarAsync(CancellationToken ct = default)
        => GetAsync<Teilquelle[]>("api/partnerschaften/teilbar", ct);

    public Task<GeteilterFahrer[]> PartnerfahrerAsync(int partnerschaftId,
        CancellationToken ct = default)
        => GetAsync<GeteilterFahrer[]>(
            $"api/partnerschaften/{partnerschaftId}/fahrer", ct);

    /// <summary>
    /// The follow-up calls below address a shared tour by its int id under
    /// api/partnerschaften/geteilt/{id}.
    /// </summary>
    public Task<GeteilteTour> TeileAsync(Teilanfrage anfrage,
        CancellationToken ct = default)
        => PostAsync<Teilanfrage, GeteilteTour>(
            "api/partnerschaften/geteilt", anfrage, ct);

    /// <summary>
    /// Accepting sends a Teilantwort body, while declining and withdrawing are bodiless POSTs.
    /// </summary>
    public Task<GeteilteTour> NimmGeteiltAnAsync(int id, Teilantwort antwort,
        CancellationToken ct = default)
        => PostAsync<Teilantwort, GeteilteTour>(
            $"api/partnerschaften/geteilt/{id}/annehmen", antwort, ct);

    public async Task LehneGeteiltAbAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsync(
            $"api/partnerschaften/geteilt/{id}/ablehnen", null, ct));
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Withdrawing uses the same bodiless POST as LehneGeteiltAbAsync and differs only in the last
    /// path segment.
    /// </summary>
    public async Task ZieheGeteiltZurueckAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.PostAsync(
            $"api/partnerschaften/geteilt/{id}/zurueckziehen", null, ct));
        await PruefeAsync(antwort, ct);
    }

    // --- Fahrzeuglage und Pannen ------------------------------------------

    public Task<Fahrzeuglage> FahrzeuglageAsync(int spiel, string marke, string modell,
        CancellationToken ct = default)
        => GetAsync<Fahrzeuglage>($"api/fahrzeuglage?spiel={spiel}" +
            $"&marke={Uri.EscapeDataString(marke)}" +
            $"&modell={Uri.EscapeDataString(modell)}", ct);

    /// <summary>
    /// Each breakdown call posts and receives a new Fahrzeuglage, so the caller can replace its
    /// vehicle state with the reply.
    /// </summary>
    public Task<Fahrzeuglage> PanneMeldenAsync(Pannenmeldung meldung,
        CancellationToken ct = default)
        => PostAsync<Pannenmeldung, Fahrzeuglage>(
            "api/fahrzeuglage/panne", meldung, ct);

    /// <summary>
    /// The pannendienst, geholfen, getankt and abgeschleppt calls share the Pannenwunsch body type
    /// and differ only in endpoint, so the path alone tells the server which action is meant.
    /// </summary>
    public Task<Fahrzeuglage> PannendienstRufenAsync(Pannenwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Pannenwunsch, Fahrzeuglage>(
            "api/fahrzeuglage/pannendienst", wunsch, ct);

    public Task<Fahrzeuglage> PanneGeholfenAsync(Pannenwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Pannenwunsch, Fahrzeuglage>(
            "api/fahrzeuglage/geholfen", wunsch, ct);

    public Task<Fahrzeuglage> SelbstGetanktAsync(Pannenwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Pannenwunsch, Fahrzeuglage>(
            "api/fahrzeuglage/getankt", wunsch, ct);

    public Task<Fahrzeuglage> AbgeschlepptAsync(Pannenwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Pannenwunsch, Fahrzeuglage>(
            "api/fahrzeuglage/abgeschleppt", wunsch, ct);

    // --- Fahrer und Jobagentur --------------------------------------------

    public Task<Fahrerbewertung> FahrerbewertungAsync(CancellationToken ct = default)
        => GetAsync<Fahrerbewertung>("api/fahrerbewertung", ct);

    /// <summary>
    /// Posts a driving event and returns the server's Fahrtereignisantwort, separately from the
    /// rating that FahrerbewertungAsync reads.
    /// </summary>
    public Task<Fahrtereignisantwort> MeldeFahrtereignisAsync(
        Fahrtereignismeldung meldung, CancellationToken ct = default)
        => PostAsync<Fahrtereignismeldung, Fahrtereignisantwort>(
            "api/fahrtereignisse", meldung, ct);

    public Task<Jobagenturblatt> JobagenturAsync(CancellationToken ct = default)
        => GetAsync<Jobagenturblatt>("api/jobagentur", ct);

    /// <summary>
    /// Hiring answers with a Jobagenturblatt, the same type that JobagenturAsync fetches.
    /// </summary>
    public Task<Jobagenturblatt> KiFahrerEinstellenAsync(Einstellungswunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Einstellungswunsch, Jobagenturblatt>(
            "api/jobagentur/einstellen", wunsch, ct);

    /// <summary>
    /// Dismissal addresses the driver by user id and returns nothing, so callers must call
    /// JobagenturAsync again to see the sheet.
    /// </summary>
    public async Task KiFahrerKuendigenAsync(int userId, CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.DeleteAsync(
            $"api/jobagentur/fahrer/{userId}", ct));
        await PruefeAsync(antwort, ct);
    }

    // --- Zugang -------------------------------------------------------------

    public Task<Zugangsstand> ZugangsstandAsync(CancellationToken ct = default)
        => GetAsync<Zugangsstand>("api/zugang", ct);

    /// <summary>
    /// Returns a Zugangsschluessel, a different type from the Zugangsstand that ZugangsstandAsync
    /// reads.
    /// </summary>
    public Task<Zugangsschluessel> ZugangErzeugenAsync(Zugangswunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<Zugangswunsch, Zugangsschluessel>("api/zugang", wunsch, ct);

    /// <summary>
    /// Reading, creating and revoking access all share the api/zugang path; only the HTTP verb
    /// picks the action.
    /// </summary>
    public async Task ZugangWiderrufenAsync(CancellationToken ct = default)
    {
        using var http = Client();
        using var antwort = await Send(() => http.DeleteAsync("api/zugang", ct));
        await PruefeAsync(antwort, ct);
    }

    // --- Firmen -------------------------------------------------------------

    public Task<CompanySummary[]> SearchCompaniesAsync(string query,
        CancellationToken ct = default)
        => GetAsync<CompanySummary[]>(
            "api/companies/search?q=" + Uri.EscapeDataString(query), ct);

    /// <summary>
    /// Founding a company answers with a SessionUser rather than a company summary.
    /// </summary>
    public Task<SessionUser> FoundCompanyAsync(CreateCompanyRequest request,
        CancellationToken ct = default)
        => PostAsync<CreateCompanyRequest, SessionUser>("api/companies", request, ct);
}
