/*
 * Wraps the API's money, tax, insurance, advertising, private shop, licence, academy, private
 * truck, parts store and dispatch endpoints in typed ApiClient calls. Most members pass a relative
 * path and, for writes, a request record to the shared GetAsync or PostAsync helpers. DELETEs,
 * multipart uploads and POSTs without a body are written out by hand with the same steps: create a
 * client with Client(), hand the request to Send as a delegate, dispose the response, then decode
 * it with ReadAsync or check it with PruefeAsync. Boolean query flags are written as literal
 * "true" or "false", because bool.ToString would produce "True".
 */
using System.Globalization;
using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Services;

/// <summary>
/// Der <see cref="ApiClient"/> spricht die API an. Die Methoden sind typsicher und verbergen die Details der
/// HTTP-Kommunikation.
/// </summary>
public sealed partial class ApiClient
{
    /// <summary>
    /// Entlässt ein Mitglied aus der Firma und gibt die geänderten Zeilen zurück.
    /// </summary>
    /// <param name="userId">Die Nummer des Mitglieds, das geht.</param>
    /// <param name="grund">Der Grund der Entlassung.</param>
    /// <param name="ct">Das <see cref="CancellationToken"/>, das den Aufruf abbricht.</param>
    public async Task<MitgliedRow[]> MitgliedEntlassenAsync(int userId, string grund, CancellationToken ct = default)
    {
        // A new client is created for this call and disposed when the method returns, the same
        // pattern every hand-written method here uses.
        using var http = Client();
        // The request goes to Send as a lambda, not as a started task, so the DELETE only starts
        // when Send invokes it. The reason is passed through Uri.EscapeDataString, so a reason
        // such as "a&b" goes out as "a%26b" and cannot split into a second query parameter. A null
        // reason throws inside the lambda, so no request is sent.
        var antwort = await Send(() => http.DeleteAsync(
            $"api/mitglieder/{userId}?grund={Uri.EscapeDataString(grund)}", ct));
        // The awaited response is bound to a using declaration here instead of on the assignment
        // line. It is still released only after ReadAsync below has finished with it.
        using var _ = antwort;
        // The decoded member rows are the method's result, so callers get the updated list from
        // the same round trip.
        return await ReadAsync<MitgliedRow[]>(antwort, ct);
    }

    /// <summary>Ruft die Bilder einer Fahrt ab.</summary>
    public Task<Fahrtbild[]> FahrtbilderAsync(int jobId, CancellationToken ct = default)
        => GetAsync<Fahrtbild[]>($"api/jobs/{jobId}/bilder", ct);

    /// <summary>
    /// Hängt ein Bild mit einer Bemerkung an eine Fahrt an und gibt die Bilder der Fahrt zurück.
    /// </summary>
    public async Task<Fahrtbild[]> FahrtbildAnhaengenAsync(int jobId, string dateipfad, string bemerkung, CancellationToken ct = default)
    {
        using var http = Client();
        using var inhalt = new MultipartFormDataContent();
        // The whole file is read into memory before any request is built. A missing or unreadable
        // path throws here, and nothing is uploaded.
        var bytes = await File.ReadAllBytesAsync(dateipfad, ct);
        // Only the file name goes into the form part named datei, not the local directory, so the
        // server never sees the client's folder layout.
        inhalt.Add(new ByteArrayContent(bytes), "datei", Path.GetFileName(dateipfad));
        // The remark is sent as a separate text part named bemerkung next to the file part.
        inhalt.Add(new StringContent(bemerkung), "bemerkung");
        // The multipart content is declared with using above, so it lives until the method ends
        // and stays available while Send runs the upload.
        using var antwort = await Send(() => http.PostAsync($"api/jobs/{jobId}/bilder", inhalt, ct));
        // The response is decoded as the fresh image list of the job, not as the single new image.
        return await ReadAsync<Fahrtbild[]>(antwort, ct);
    }

    /// <summary>Löscht ein Fahrtbild.</summary>
    public async Task FahrtbildLoeschenAsync(int bildId, CancellationToken ct = default)
    {
        using var http = Client();
        // Deleting an image uses a fixed path keyed only by the image id, without the job id.
        using var antwort = await Send(() => http.DeleteAsync($"api/jobs/bilder/{bildId}", ct));
        // Nothing is decoded from the response. PruefeAsync is the only thing that looks at it, so
        // the task completes without a value.
        await PruefeAsync(antwort, ct);
    }

    /// <summary>
    /// Lädt ein Fahrtbild herunter und legt es im temporären Ordner ab; liegt es dort schon, wird es nicht
    /// erneut geladen. Gibt <c>null</c> zurück, wenn die API das Bild nicht liefert oder das Netz oder der
    /// Ordner versagt.
    /// </summary>
    public async Task<string?> FahrtbildHolenAsync(int bildId, CancellationToken ct = default)
    {
        // Downloads are cached in a fixed subfolder of the user's temp path, one file per image
        // id. For example, image 42 is stored as 42.png whatever format the server actually sends.
        var ordner = Path.Combine(Path.GetTempPath(), "MibeNix", "fahrtbilder");
        // CreateDirectory leaves an existing folder as it is, so this step is harmless on every
        // call after the first.
        Directory.CreateDirectory(ordner);
        var ziel = Path.Combine(ordner, $"{bildId}.png");
        // A file already on disk is returned without contacting the server. A second call for the
        // same id costs no request, and an image changed on the server is not picked up while the
        // cached file exists.
        if (File.Exists(ziel))
        {
            return ziel;
        }

        // Only I/O and HTTP request failures are turned into null below. Exceptions of other types
        // raised by Client, Send or the reads, cancellation through ct among them, reach the
        // caller.
        try
        {
            using var http = Client();
            using var antwort = await Send(() => http.GetAsync($"api/jobs/bilder/{bildId}/datei", ct));
            // A non-success status returns null without writing anything, so the next call for the
            // same id tries the download again.
            if (!antwort.IsSuccessStatusCode)
            {
                return null;
            }

            // The body is read completely into memory first and then written to the cache path,
            // and that path is what the caller receives.
            var bytes = await antwort.Content.ReadAsByteArrayAsync(ct);
            await File.WriteAllBytesAsync(ziel, bytes, ct);
            return ziel;
        }
        catch (Exception ex) when (ex is IOException or HttpRequestException)
        {
            // I/O and request failures return null instead of a path, which callers have to
            // handle.
            return null;
        }
    }

    /// <summary>Holt den Kreditstand.</summary>
    public Task<Kreditzeile[]> KrediteAsync(CancellationToken ct = default)
        => GetAsync<Kreditzeile[]>("api/kredite", ct);

    /// <summary>Nimmt einen neuen Kredit auf.</summary>
    public Task<Kreditzeile[]> KreditAufnehmenAsync(Kreditwunsch wunsch, CancellationToken ct = default)
        => PostAsync<Kreditwunsch, Kreditzeile[]>("api/kredite", wunsch, ct);

    /// <summary>Tilgt einen bestehenden Kredit.</summary>
    public Task<Kreditzeile[]> KreditTilgenAsync(Kredittilgung tilgung, CancellationToken ct = default)
        => PostAsync<Kredittilgung, Kreditzeile[]>("api/kredite/tilgen", tilgung, ct);

    /// <summary>Holt den Steuerstand.</summary>
    public Task<Steuerstand> SteuerAsync(bool ats, CancellationToken ct = default)
        => GetAsync<Steuerstand>("api/steuer?ats=" + (ats ? "true" : "false"), ct);

    /// <summary>Gibt die Steuererklärung ab und erhält den neuen Steuerstand.</summary>
    public Task<Steuerstand> SteuerAbgebenAsync(Steuerangabe angabe, CancellationToken ct = default)
        => PostAsync<Steuerangabe, Steuerstand>("api/steuer/erklaerung", angabe, ct);

    /// <summary>Gibt die Steuererklärung übungshalber ab und erhält den Bescheid.</summary>
    public Task<Steuerbescheidzeile> SteuerUebenAsync(Steuerangabe angabe, CancellationToken ct = default)
        => PostAsync<Steuerangabe, Steuerbescheidzeile>("api/steuer/uebung", angabe, ct);

    /// <summary>Lädt die Steuerzahlungen eines Monats.</summary>
    public Task<Steuerzahlen> SteuerzahlenAsync(bool ats, DateTime monat, CancellationToken ct = default)
        => GetAsync<Steuerzahlen>($"api/steuer/zahlen?ats={(ats ? "true" : "false")}&monat={monat:yyyy-MM-dd}", ct);

    /// <summary>Zahlt die fälligen Steuerraten.</summary>
    public Task<Steuerstand> SteuerratenZahlenAsync(bool ats, CancellationToken ct = default)
        => PostAsync<Steuerruecklagewunsch, Steuerstand>(
            "api/steuer/raten", new Steuerruecklagewunsch(ats, 0), ct);

    /// <summary>Legt eine Steuerrückstellung zur Seite oder löst sie wieder auf.</summary>
    public Task<Steuerstand> SteuerruecklageAsync(Steuerruecklagewunsch wunsch, CancellationToken ct = default)
        => PostAsync<Steuerruecklagewunsch, Steuerstand>("api/steuer/ruecklage", wunsch, ct);

    /// <summary>Holt den Versicherungsstand des Fuhrunternehmens oder AT.</summary>
    public Task<Versicherungsstand> VersicherungAsync(bool ats, CancellationToken ct = default)
        => GetAsync<Versicherungsstand>("api/versicherung?ats=" + (ats ? "true" : "false"), ct);

    /// <summary>Schließt eine Versicherung ab.</summary>
    public Task<Versicherungsstand> VersicherungAbschliessenAsync(Versicherungswunsch wunsch, CancellationToken ct = default)
        => PostAsync<Versicherungswunsch, Versicherungsstand>("api/versicherung/abschluss", wunsch, ct);

    /// <summary>Meldet einen Schaden.</summary>
    public Task<Versicherungsstand> SchadenMeldenAsync(Schadenmeldung meldung, CancellationToken ct = default)
        => PostAsync<Schadenmeldung, Versicherungsstand>("api/versicherung/antrag", meldung, ct);

    /// <summary>Meldet alle versicherten Schäden für eine Firma.</summary>
    public Task<Versicherungsstand> AlleSchaedenMeldenAsync(bool ats, CancellationToken ct = default)
        => PostAsync<Versicherungswunsch, Versicherungsstand>(
            "api/versicherung/alle", new Versicherungswunsch(ats, Versicherungsart.Lkw, Versicherungsstufe.Basis), ct);

    /// <summary>Holt den Werbungsstand der Firma oder AT.</summary>
    public Task<Werbestand> WerbungAsync(bool ats, CancellationToken ct = default)
        => GetAsync<Werbestand>("api/werbung?ats=" + (ats ? "true" : "false"), ct);

    /// <summary>Bucht Werbung.</summary>
    public Task<Werbestand> WerbungBuchenAsync(Werbewunsch wunsch, CancellationToken ct = default)
        => PostAsync<Werbewunsch, Werbestand>("api/werbung", wunsch, ct);

    /// <summary>Holt die aktiven Werbebanner.</summary>
    public Task<Werbebanner[]> WerbebannerAsync(CancellationToken ct = default)
        => GetAsync<Werbebanner[]>("api/werbung/banner", ct);

    /// <summary>Lädt die Schmuck-Vitrine des eigenen Privatshops.</summary>
    public Task<Privatshopstand> PrivatshopAsync(CancellationToken ct = default)
        => GetAsync<Privatshopstand>("api/privatshop", ct);

    /// <summary>Kauft ein Schmuckstück für den eigenen Privatshop.</summary>
    public Task<Privatshopstand> SchmuckKaufenAsync(Schmuckkauf kauf, CancellationToken ct = default)
        => PostAsync<Schmuckkauf, Privatshopstand>("api/privatshop/kauf", kauf, ct);

    /// <summary>Legt ein gekauftes Schmuckstück an oder ab.</summary>
    public Task<Privatshopstand> SchmuckTragenAsync(Schmucktragen wunsch, CancellationToken ct = default)
        => PostAsync<Schmucktragen, Privatshopstand>("api/privatshop/tragen", wunsch, ct);

    /// <summary>Holt den Gehaltsstand.</summary>
    public Task<Gehaltstand> GehaltAsync(CancellationToken ct = default)
        => GetAsync<Gehaltstand>("api/kilometergeld/gehalt", ct);

    /// <summary>Holt den Fahrzeuggeldstand.</summary>
    public Task<Fahrzeuggeldstand> FahrzeuggeldAsync(CancellationToken ct = default)
        => GetAsync<Fahrzeuggeldstand>("api/kilometergeld/fahrzeuggeld", ct);

    /// <summary>Holt den eigenen Lohntag.</summary>
    public Task<Lohntagstand> LohntagAsync(CancellationToken ct = default)
        => GetAsync<Lohntagstand>("api/kilometergeld/lohntag", ct);

    /// <summary>Setzt den eigenen Lohntag.</summary>
    public Task<Lohntagstand> LohntagSetzenAsync(int tag, CancellationToken ct = default)
        => PostAsync<Lohntagwunsch, Lohntagstand>("api/kilometergeld/lohntag", new Lohntagwunsch(tag), ct);

    /// <summary>Holt den Lebenskostenstand.</summary>
    public Task<Lebenskostenstand> LebenskostenAsync(CancellationToken ct = default)
        => GetAsync<Lebenskostenstand>("api/lebenskosten", ct);

    /// <summary>Holt den Führerscheinstand.</summary>
    public Task<Fuehrerscheinstand> FuehrerscheinAsync(CancellationToken ct = default)
        => GetAsync<Fuehrerscheinstand>("api/fuehrerschein", ct);

    /// <summary>Verlängert den eigenen Führerschein für ein Spiel.</summary>
    public Task<Fuehrerscheinstand> FuehrerscheinVerlaengernAsync(string spiel, CancellationToken ct = default)
        => PostAsync<Fuehrerscheinwunsch, Fuehrerscheinstand>(
            "api/fuehrerschein/verlaengern", new Fuehrerscheinwunsch(spiel), ct);

    /// <summary>
    /// Lässt die Spedition den Führerschein eines ihrer Mitglieder für ein Spiel bezahlen.
    /// </summary>
    public Task<Fuehrerschein> FuehrerscheinSpeditionZahltAsync(int userId, string spiel, CancellationToken ct = default)
        => PostAsync<Fuehrerscheinwunsch, Fuehrerschein>(
            $"api/fuehrerschein/{userId}/spedition", new Fuehrerscheinwunsch(spiel), ct);

    /// <summary>Holt den Academy-Stand.</summary>
    public Task<Academystand> AcademyAsync(CancellationToken ct = default)
        => GetAsync<Academystand>("api/academy", ct);

    /// <summary>
    /// Lässt die Qualifikationen prüfen und gibt den neuen Academy-Stand zurück.
    /// </summary>
    public async Task<Academystand> AcademyPruefenAsync(CancellationToken ct = default)
    {
        // The qualification check sends no request record, so it is written out as a POST with
        // null content instead of going through PostAsync.
        using var http = Client();
        // The response carries the whole updated academy state, not just the outcome of the check.
        using var antwort = await Send(() => http.PostAsync("api/academy/pruefen", null, ct));
        return await ReadAsync<Academystand>(antwort, ct);
    }

    /// <summary>Reicht einen Antrag auf eine höhere Qualifikation ein — das Zertifikat als Anhang.</summary>
    public async Task<Academystand> AcademyAntragAsync(string dateipfad, Academyantrag antrag, CancellationToken ct = default)
    {
        using var http = Client();
        using var inhalt = new MultipartFormDataContent();
        // As with job images, the certificate is read fully into memory first, and a bad path
        // throws before anything is sent.
        var bytes = await File.ReadAllBytesAsync(dateipfad, ct);
        inhalt.Add(new ByteArrayContent(bytes), "datei", Path.GetFileName(dateipfad));
        // Spiel and Kategorie are formatted with the invariant culture, so the form values the
        // server parses do not depend on the regional settings of the client machine.
        inhalt.Add(new StringContent(antrag.Spiel.ToString(CultureInfo.InvariantCulture)), "spiel");
        inhalt.Add(new StringContent(antrag.Kategorie.ToString(CultureInfo.InvariantCulture)), "kategorie");
        // The file part is named datei, like the image upload, with the two text parts spiel and
        // kategorie next to it.
        using var antwort = await Send(() => http.PostAsync("api/academy/antrag", inhalt, ct));
        // The application returns the new academy state, so the caller can show the pending
        // request right away.
        return await ReadAsync<Academystand>(antwort, ct);
    }

    /// <summary>Holt den Fahrersteuerstand.</summary>
    public Task<Fahrersteuerstand> FahrersteuerAsync(CancellationToken ct = default)
        => GetAsync<Fahrersteuerstand>("api/fahrersteuer", ct);

    /// <summary>Gibt die Fahrersteuerangabe ab.</summary>
    public Task<Fahrersteuerstand> FahrersteuerAbgebenAsync(Fahrersteuerangabe angabe, CancellationToken ct = default)
        => PostAsync<Fahrersteuerangabe, Fahrersteuerstand>("api/fahrersteuer", angabe, ct);

    /// <summary>Holt den privaten Fuhrpark des angemeldeten Benutzers.</summary>
    public Task<Privatlkwstand> PrivatlkwAsync(CancellationToken ct = default)
        => GetAsync<Privatlkwstand>("api/privatlkw", ct);

    /// <summary>Kauft einen privaten LKW der angegebenen Definition.</summary>
    public Task<Privatlkwstand> PrivatlkwKaufenAsync(int definitionId, CancellationToken ct = default, bool mitDarlehen = false)
        => PostAsync<Privatlkwkauf, Privatlkwstand>(
            "api/privatlkw/kauf", new Privatlkwkauf(definitionId, mitDarlehen), ct);

    /// <summary>Schaltet den privaten LKW ein oder aus.</summary>
    public Task<Privatlkwstand> PrivatlkwSchaltenAsync(int id, bool aktiv, CancellationToken ct = default)
        => PostAsync<Privatlkwschalter, Privatlkwstand>(
            $"api/privatlkw/{id}/schalter", new Privatlkwschalter(aktiv), ct);

    /// <summary>Versichert den privaten LKW.</summary>
    public Task<Privatlkwstand> PrivatlkwVersichernAsync(int id, CancellationToken ct = default)
        => PostAsync<Privatlkwschalter, Privatlkwstand>(
            $"api/privatlkw/{id}/versichern", new Privatlkwschalter(true), ct);

    /// <summary>Verkauft den privaten LKW.</summary>
    public Task<Privatlkwstand> PrivatlkwVerkaufenAsync(int id, CancellationToken ct = default)
        => PostAsync<Privatlkwschalter, Privatlkwstand>(
            $"api/privatlkw/{id}/verkaufen", new Privatlkwschalter(false), ct);

    /// <summary>Repariert den privaten LKW.</summary>
    public Task<Privatlkwstand> PrivatlkwReparierenAsync(int id, CancellationToken ct = default)
        => PostAsync<Privatlkwschalter, Privatlkwstand>(
            $"api/privatlkw/{id}/reparieren", new Privatlkwschalter(false), ct);

    /// <summary>Holt einen Authentifizierungscode.</summary>
    public async Task<Authcode> AuthcodeAsync(CancellationToken ct = default)
    {
        using var http = Client();
        // Requesting an auth code is a POST without a body, written by hand for the same reason as
        // the academy check.
        using var antwort = await Send(() => http.PostAsync("api/auth/authcode", null, ct));
        // The decoded Authcode is returned as-is; this method neither stores nor caches it.
        return await ReadAsync<Authcode>(antwort, ct);
    }

    /// <summary>Bringt den privaten LKW in die Werkstatt einer Niederlassung.</summary>
    public Task<Privatlkwstand> PrivatlkwHauswerkstattAsync(int id, int niederlassungId, CancellationToken ct = default)
        => PostAsync<Privatlkwschalter, Privatlkwstand>(
            $"api/privatlkw/{id}/werkstatt/{niederlassungId}", new Privatlkwschalter(false), ct);

    /// <summary>Holt das Teilelager einer Niederlassung.</summary>
    public Task<Lagerkarte[]> LagerbestandAsync(int niederlassung, CancellationToken ct = default)
        => GetAsync<Lagerkarte[]>($"api/lager/{niederlassung}", ct);

    /// <summary>Holt alle offenen Teilebestellungen.</summary>
    public Task<Teilebestellung[]> TeilebestellungenAsync(CancellationToken ct = default)
        => GetAsync<Teilebestellung[]>("api/lager/bestellungen", ct);

    /// <summary>Bestellt Teile und gibt die Bestellungen zurück.</summary>
    public Task<Teilebestellung[]> TeileBestellenAsync(Bestellwunsch wunsch, CancellationToken ct = default)
        => PostAsync<Bestellwunsch, Teilebestellung[]>("api/lager/bestellen", wunsch, ct);

    /// <summary>Verschiebt Teile zwischen den eigenen Niederlassungen.</summary>
    public Task<Teilebestellung[]> TeileUmlagernAsync(Umlagerwunsch wunsch, CancellationToken ct = default)
        => PostAsync<Umlagerwunsch, Teilebestellung[]>("api/lager/umlagern", wunsch, ct);

    /// <summary>Bricht eine offene Bestellung ab und gibt die Liste zurück.</summary>
    public async Task<Teilebestellung[]> BestellungAbbrechenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Cancelling is a DELETE whose body is decoded as the remaining order list.
        // FahrtbildLoeschenAsync, by contrast, only checks the status.
        using var antwort = await Send(() => http.DeleteAsync($"api/lager/bestellungen/{id}", ct));
        // Callers get the refreshed orders from this one request and don't have to call
        // TeilebestellungenAsync afterwards.
        return await ReadAsync<Teilebestellung[]>(antwort, ct);
    }

    /// <summary>
    /// Lädt die Dispo-Ansicht schlank, also ohne die Frachtbörse.
    /// </summary>
    public Task<Dispoansicht> DispoAsync(CancellationToken ct = default)
        => GetAsync<Dispoansicht>($"api/dispo?{Schlank}", ct);

    /// <summary>
    /// Lädt eine Seite der Frachtbörse nach den Filtern, der Sortierung und der Suche der Anfrage.
    /// </summary>
    public Task<Marktseite> FrachtangeboteAsync(Marktanfrage anfrage, CancellationToken ct = default)
        => GetAsync<Marktseite>("api/dispo/angebote?" + Marktabfrage(anfrage), ct);

    /// <summary>
    /// Builds the query string for one page of the freight market. The six fixed parameters always
    /// come first and in the same order, and the optional filters follow. Enum values such as
    /// Spalte, Ladung and the Passend entries are sent as their numeric values. For example, a
    /// search of 100 characters after trimming sends only its first 80, and Passend with entries of
    /// values 1 and 3 adds nurPassende=true&amp;passend=1&amp;passend=3.
    /// </summary>
    private static string Marktabfrage(Marktanfrage anfrage)
    {
        // These six parameters are included on every request, even when they hold default values.
        // Only absteigend is spelled out explicitly in lower case.
        var teile = new List<string>
        {
            $"spiel={anfrage.Spiel}",
            $"spalte={(int)anfrage.Spalte}",
            "absteigend=" + (anfrage.Absteigend ? "true" : "false"),
            $"heute={anfrage.Heute}",
            $"gross={anfrage.Gross}",
            $"weitere={anfrage.Weitere}",
        };
        // Suche must not be null, because Trim is called on it. Spaces are stripped before the
        // length check, so the 80-character limit counts only the trimmed text.
        var suche = anfrage.Suche.Trim();
        // The range slice keeps characters 0 to 79, and a shorter search is passed on unchanged.
        Hinzu("suche", suche.Length > 80 ? suche[..80] : suche, teile);
        // The place and freight filters all go through Hinzu with their parameter names, in the
        // order they appear here.
        Hinzu("von", anfrage.Von, teile);
        Hinzu("vonFirma", anfrage.VonFirma, teile);
        Hinzu("nach", anfrage.Nach, teile);
        Hinzu("fracht", anfrage.Fracht, teile);
        // Ladung is sent only when it has a value, so null means no cargo filter.
        if (anfrage.Ladung is { } ladung)
        {
            teile.Add($"ladung={(int)ladung}");
        }

        // A non-null Passend always adds nurPassende=true, even when the collection is empty. Each
        // entry then becomes its own repeated passend key.
        if (anfrage.Passend is { } passend)
        {
            teile.Add("nurPassende=true");
            teile.AddRange(passend.Select(art => $"passend={(int)art}"));
        }

        // The parts are joined with '&' in the order they were added. The caller puts the path and
        // '?' in front.
        return string.Join('&', teile);
    }

    /// <summary>Legt einen Fahrauftrag an — schlank, ohne die Frachtbörse.</summary>
    public Task<Dispoansicht> FahrauftragAnlegenAsync(Fahrauftragswunsch wunsch, CancellationToken ct = default)
        => PostAsync<Fahrauftragswunsch, Dispoansicht>($"api/dispo?{Schlank}", wunsch, ct);

    /// <summary>Teilt dem Fahrer einen Fahrauftrag zu.</summary>
    public Task<Dispoansicht> FahrauftragZuteilenAsync(int id, int fahrerId, int anhaengerId, CancellationToken ct = default)
        => PostAsync<object, Dispoansicht>($"api/dispo/{id}/zuteilen/{fahrerId}/{anhaengerId}?{Schlank}", new { }, ct);

    /// <summary>Nimmt dem Fahrer einen Fahrauftrag wieder ab.</summary>
    public async Task<Dispoansicht> FahrauftragZuteilungEntfernenAsync(int id, int fahrerId, CancellationToken ct = default)
    {
        using var http = Client();
        // Removing an assignment needs a DELETE, so it cannot go through PostAsync. Schlank is
        // appended like in the other dispatch calls, so the answer has the same shape as theirs.
        using var antwort = await Send(() => http.DeleteAsync($"api/dispo/{id}/zuteilung/{fahrerId}?{Schlank}", ct));
        // The response is decoded as the full dispatch view, so callers refresh from it instead of
        // reloading.
        return await ReadAsync<Dispoansicht>(antwort, ct);
    }

    /// <summary>Nimmt eine Frachtbörsenetappe zu einem bestehenden Fahrauftrag hinzu.</summary>
    public Task<Dispoansicht> FrachtZuladenAsync(int id, int etappeId, CancellationToken ct = default)
        => PostAsync<object, Dispoansicht>($"api/dispo/{id}/zuladen/{etappeId}?{Schlank}", new { }, ct);

    /// <summary>Legt die Etappenfolge eines Fahrauftrags für den Fahrer fest.</summary>
    public Task<Dispoansicht> FahrauftragEtappenAsync(int id, int fahrerId, Etappenplanwunsch plan, CancellationToken ct = default)
        => PostAsync<Etappenplanwunsch, Dispoansicht>($"api/dispo/{id}/etappen/{fahrerId}?{Schlank}", plan, ct);
}
