/*
 * Wraps the server's admin and client routes for operations, cases, bot checks, fleet, trips,
 * feature switches, overlay, advent calendar, shop and phone into one call per route. Read calls
 * and calls with a typed result go through the generic GetAsync and PostAsync helpers. Commands
 * without a result all follow one pattern: each creates its own client with Client(), passes a
 * request factory to Send, awaits PruefeAsync on the response, and disposes the response in a
 * finally block. No method here keeps state between calls beyond what Client, Send and JsonOptions
 * provide.
 */
using System;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MibeNix.Contracts.Companies;

namespace MibeNix.Services;

/// <summary>Aufträge-API (Handy+PC): Betriebs-, Overlay-, Shop- und Handystellen.</summary>
public sealed partial class ApiClient
{
    /// <summary>
    /// Lifts the block for one Steam id with a POST that has no body. The id is escaped, so spaces
    /// and slashes stay inside one path segment: "a b/c" becomes "a%20b%2Fc". A null id makes
    /// EscapeDataString throw ArgumentNullException once Send runs the factory.
    /// </summary>
    public async Task SteamsperreAufhebenAsync(string steamId, CancellationToken ct = default)
    {
        // The client belongs to this call only. The using declaration disposes it when the method
        // ends, which comes after the finally block below has already disposed the response.
        using var http = Client();
        // Send receives a lambda, not a started task, so no request exists until Send invokes it.
        // The null content makes this a POST without a body.
        var antwort = await Send(() => http.PostAsync("api/admin/betrieb/steamsperren/" + Uri.EscapeDataString(steamId) + "/aufheben", null, ct));
        // If Send throws, antwort is never assigned and this try is never entered. In that case
        // only the client is disposed, by its using declaration.
        try
        {
            // PruefeAsync runs while the response is still undisposed, because disposal happens
            // only in the finally below. It is given the caller's token, the same one the request
            // used.
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            // This runs whether PruefeAsync returns or throws, so the response is released on both
            // paths. Any exception still propagates to the caller after disposal.
            antwort.Dispose();
        }
    }

    /// <summary>Die Betriebsfilterwörter.</summary>
    public Task<MibeNix.Contracts.Companies.Filterwort[]> FilterwoerterAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Filterwort[]>("api/admin/betrieb/filter", ct);

    /// <summary>Ein Betriebsfilterwort anlegen.</summary>
    public Task<MibeNix.Contracts.Companies.Filterergebnis> FilterwortDazuAsync(
        MibeNix.Contracts.Companies.Filterwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Filterwunsch,
                     MibeNix.Contracts.Companies.Filterergebnis>(
            "api/admin/betrieb/filter", wunsch, ct);

    /// <summary>Ein Betriebsfilterwort entfernen.</summary>
    public async Task FilterwortWegAsync(MibeNix.Contracts.Companies.Filterwunsch wunsch,
        CancellationToken ct = default)
    {
        // Removal is a POST to a separate entfernen route rather than a DELETE. It sends the same
        // Filterwunsch shape that FilterwortDazuAsync posts to the base filter route.
        using var http = Client();
        // The request is serialized with the shared JsonOptions, the same settings every JSON
        // command in this class uses. This keeps property naming the same across requests.
        var antwort = await Send(() =>
            http.PostAsJsonAsync("api/admin/betrieb/filter/entfernen", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Die offenen Auffälligkeiten.</summary>
    public Task<MibeNix.Contracts.Companies.Auffaellig[]> AdminAuffaelligAsync(CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Auffaellig[]>("api/admin/auffaellig", ct);

    /// <summary>Eine Auffälligkeit als geprüft quittieren.</summary>
    public async Task AdminAuffaelligGeprueftAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // The id is an int formatted straight into the route, so it needs no escaping. A value
        // such as -3 produces api/admin/auffaellig/-3/geprueft unchanged.
        var antwort = await Send(() => http.PostAsync($"api/admin/auffaellig/{id}/geprueft", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Eine Notiz zu einer Auffälligkeit anlegen.</summary>
    public async Task AdminAuffaelligNotizAsync(int id, string text, CancellationToken ct = default)
    {
        using var http = Client();
        // The free text goes in an Auffaellignotiz JSON body, not in the URL. Any characters in it
        // therefore reach the server without URL encoding, and an empty string is sent as it is.
        var antwort = await Send(() => http.PostAsJsonAsync(
            $"api/admin/auffaellig/{id}/notiz",
            new Auffaellignotiz(text), JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Einen Fall übernehmen.</summary>
    public async Task AdminAuffaelligUebernehmenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Taking over a case is a POST without a body, addressed only by the case id. With abgeben
        // and offen it forms the set of status routes on one Auffälligkeit.
        var antwort = await Send(() => http.PostAsync($"api/admin/auffaellig/{id}/uebernehmen", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Einen Fall abgeben.</summary>
    public async Task AdminAuffaelligAbgebenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Hands the case back through the same id-based route pattern as uebernehmen. No body is
        // sent and nothing is returned to the caller.
        var antwort = await Send(() => http.PostAsync($"api/admin/auffaellig/{id}/abgeben", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Die Fälle unter den Auffälligkeiten.</summary>
    public Task<MibeNix.Contracts.Companies.Auffaellig[]> AdminAuffaelligFaelleAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Auffaellig[]>("api/admin/auffaellig/faelle", ct);

    /// <summary>Einen Fall wieder als offen markieren.</summary>
    public async Task AdminAuffaelligOffenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Reopens a case. Like the other status routes it returns nothing, so the new state shows
        // only when the list is fetched again through AdminAuffaelligAsync or
        // AdminAuffaelligFaelleAsync.
        var antwort = await Send(() => http.PostAsync($"api/admin/auffaellig/{id}/offen", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Die Bot-Verdachtsfälle.</summary>
    public Task<MibeNix.Contracts.Companies.Botverdachtzeile[]> AdminBotVerdachtAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Botverdachtzeile[]>("api/admin/bot", ct);

    /// <summary>Das Konto zu einem Bot-Verdacht.</summary>
    public Task<MibeNix.Contracts.Companies.Botkonto> AdminBotKontoAsync(int userId,
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Botkonto>($"api/admin/bot/{userId}", ct);

    /// <summary>Den Bot-Verdacht als in Ordnung freigeben.</summary>
    public async Task AdminBotInOrdnungAsync(int userId, CancellationToken ct = default)
    {
        using var http = Client();
        // Here the route addresses an account by userId, the same key that AdminBotKontoAsync
        // reads, not a case id from the Auffälligkeiten routes.
        var antwort = await Send(() => http.PostAsync($"api/admin/bot/{userId}/inordnung", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Den Bot-Verdacht bestätigen.</summary>
    public async Task AdminBotBestaetigtAsync(int userId, CancellationToken ct = default)
    {
        using var http = Client();
        // The confirming counterpart of inordnung. It uses the same userId path and a bodyless
        // POST, differing only in the final segment.
        var antwort = await Send(() => http.PostAsync($"api/admin/bot/{userId}/bestaetigt", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Meldet dem Server eine Gerätekennung.</summary>
    public async Task GeraetMeldenAsync(string kennung, CancellationToken ct = default)
    {
        using var http = Client();
        // The anonymous object becomes a JSON body with a single property named after the variable
        // kennung, cased as JsonOptions decides. A null kennung is serialized as a JSON null, not
        // rejected here.
        var antwort = await Send(() => http.PostAsJsonAsync("api/geraet", new { kennung }, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Die Firmenfahrzeuge zur Suche, für den Flottenreiter.</summary>
    public Task<MibeNix.Contracts.Companies.Adminfahrzeug[]> AdminFuhrparkAsync(string suche,
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Adminfahrzeug[]>(
            "api/admin/fuhrpark?suche=" + Uri.EscapeDataString(suche), ct);

    /// <summary>Das Kennzeichen eines Firmenfahrzeugs ändern.</summary>
    public async Task AdminKennzeichenAsync(int id, MibeNix.Contracts.Companies.Kennzeichenwunsch wunsch,
        CancellationToken ct = default)
    {
        using var http = Client();
        // The vehicle id selects the route, and the new plate travels in the Kennzeichenwunsch
        // body. The plate text is therefore never placed in the URL and needs no escaping.
        var antwort = await Send(() =>
            http.PostAsJsonAsync($"api/admin/fuhrpark/{id}/kennzeichen", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Ein Firmenfahrzeug aus der Werkstatt holen.</summary>
    public async Task AdminFahrzeugAusWerkstattAsync(int id,
        MibeNix.Contracts.Companies.Fahrzeugeingriff wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Releasing a vehicle from the workshop and clearing its assignment both post the same
        // Fahrzeugeingriff type. The route segment alone decides which action the server takes.
        var antwort = await Send(() =>
            http.PostAsJsonAsync($"api/admin/fuhrpark/{id}/werkstatt-raus", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Die Zuweisung eines Firmenfahrzeugs lösen.</summary>
    public async Task AdminFahrzeugZuweisungLoesenAsync(int id,
        MibeNix.Contracts.Companies.Fahrzeugeingriff wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Same shape as werkstatt-raus, only the final route segment differs. Swapping the two
        // strings would silently run the other action, because the body type is identical.
        var antwort = await Send(() =>
            http.PostAsJsonAsync($"api/admin/fuhrpark/{id}/zuweisung-loesen", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Der Änderungsverlauf einer Fahrt.</summary>
    public Task<MibeNix.Contracts.Companies.Fahrtverlaufzeile[]> AdminFahrtVerlaufAsync(int id,
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Fahrtverlaufzeile[]>(
            $"api/admin/fahrten/{id}/verlauf", ct);

    /// <summary>Eine Fahrt nachträglich ändern.</summary>
    public async Task AdminFahrtAendernAsync(int id,
        MibeNix.Contracts.Companies.Fahrtaenderung aenderung, CancellationToken ct = default)
    {
        using var http = Client();
        // The Fahrtaenderung body carries the new values. Its history can then be read through
        // AdminFahrtVerlaufAsync using the same trip id.
        var antwort = await Send(() =>
            http.PostAsJsonAsync($"api/admin/fahrten/{id}/aendern", aenderung, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Eine Fahrt in den Papierkorb legen.</summary>
    public async Task AdminFahrtLoeschenAsync(int id,
        MibeNix.Contracts.Companies.Fahrtloeschung wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // A Fahrtloeschung body accompanies the delete. The trip is later restored through the
        // papierkorb route in AdminFahrtZurueckholenAsync, which takes the same id.
        var antwort = await Send(() =>
            http.PostAsJsonAsync($"api/admin/fahrten/{id}/loeschen", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Eine Fahrt abbrechen.</summary>
    public async Task AdminFahrtAbbrechenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // This overload and the one below hit the same abbrechen route. This one sends no body,
        // while the other sends a Fahrtloeschung as JSON. Overload resolution picks this one when
        // only an id is given.
        var antwort = await Send(() => http.PostAsync($"api/admin/fahrten/{id}/abbrechen", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Eine Fahrt mit Angaben abbrechen.</summary>
    public async Task AdminFahrtAbbrechenAsync(int id,
        MibeNix.Contracts.Companies.Fahrtloeschung wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // The detailed cancel reuses the Fahrtloeschung type from the delete route as its body.
        var antwort = await Send(() =>
            http.PostAsJsonAsync($"api/admin/fahrten/{id}/abbrechen", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Eine Fahrt aus dem Papierkorb zurückholen.</summary>
    public async Task AdminFahrtZurueckholenAsync(int id, CancellationToken ct = default)
    {
        using var http = Client();
        // Restoring uses papierkorb/{id}/zurueckholen, a different route prefix from the other
        // trip commands. The id passed must be the one used when the trip was deleted.
        var antwort = await Send(() =>
            http.PostAsync($"api/admin/fahrten/papierkorb/{id}/zurueckholen", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Der Funktionskatalog für die Verwaltung.</summary>
    public Task<MibeNix.Contracts.Companies.Funktionszeile[]> FunktionenlisteAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Funktionszeile[]>("api/admin/funktionen", ct);

    /// <summary>Einen Schalter umschalten.</summary>
    public async Task FunktionUmschaltenAsync(string schluessel, CancellationToken ct = default)
    {
        using var http = Client();
        // The request carries only the switch key and no target state. Which state results is left
        // entirely to the server.
        var antwort = await Send(() =>
            http.PostAsync("api/admin/funktionen/" + schluessel + "/umschalten", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Einen Schalter abschalten.</summary>
    public async Task FunktionAbschaltenAsync(string schluessel, CancellationToken ct = default)
    {
        using var http = Client();
        // Unlike umschalten, this names its target in the route, so repeating the call asks for
        // the same off state again rather than flipping it back.
        var antwort = await Send(() =>
            http.PostAsync("api/admin/funktionen/" + schluessel + "/abschalten", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Die Admin-Funktionslage.</summary>
    public Task<MibeNix.Contracts.Companies.Funktionslage> FunktionslageAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Funktionslage>(
            "api/admin/funktionen/lage", ct);

    /// <summary>Der Bedienverlauf eines Schalters.</summary>
    public Task<MibeNix.Contracts.Companies.Funktionsverlaufzeile[]> FunktionsverlaufAsync(
        string schluessel, CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Funktionsverlaufzeile[]>(
            "api/admin/funktionen/" + Uri.EscapeDataString(schluessel) + "/verlauf", ct);

    /// <summary>Die Stufe eines Schalters setzen.</summary>
    public async Task FunktionsstufeSetzenAsync(string schluessel,
        MibeNix.Contracts.Companies.Funktionsstufe stufe, CancellationToken ct = default)
    {
        using var http = Client();
        // The bare Funktionsstufe is wrapped in a Funktionsstufewunsch record, so the body is an
        // object rather than a bare value. The key is escaped, so "a b" becomes "a%20b".
        var antwort = await Send(() => http.PostAsJsonAsync(
            "api/admin/funktionen/" + Uri.EscapeDataString(schluessel) + "/stufe",
            new MibeNix.Contracts.Companies.Funktionsstufewunsch(stufe), JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Einen Stufenplan anlegen.</summary>
    public async Task FunktionPlanenAsync(string schluessel,
        MibeNix.Contracts.Companies.Funktionsplanwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // A stage plan is posted to the plan route under the same escaped key that
        // FunktionsplanLoeschenAsync later targets.
        var antwort = await Send(() => http.PostAsJsonAsync(
            "api/admin/funktionen/" + Uri.EscapeDataString(schluessel) + "/plan", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Einen Stufenplan löschen.</summary>
    public async Task FunktionsplanLoeschenAsync(string schluessel, CancellationToken ct = default)
    {
        using var http = Client();
        // Deleting a plan sends no body. The key alone, escaped like the other plan and stage
        // routes, selects which plan is removed.
        var antwort = await Send(() => http.PostAsync(
            "api/admin/funktionen/" + Uri.EscapeDataString(schluessel) + "/plan/loeschen", null, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Der Stand des Overlays.</summary>
    public Task<MibeNix.Contracts.Companies.Overlaystand> OverlaystandAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Overlaystand>("api/overlay/stand", ct);

    /// <summary>Der offene Funktionsstand.</summary>
    public Task<MibeNix.Contracts.Companies.Funktionszeile[]> FunktionenAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Funktionszeile[]>("api/funktionen", ct);

    /// <summary>Der Adventskalender-Stand.</summary>
    public Task<MibeNix.Contracts.Companies.Adventsstand> AdventsstandAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Adventsstand>("api/adventskalender", ct);

    /// <summary>Das Türchen eines Tages öffnen; das Ergebnis ist der neue Stand.</summary>
    public Task<MibeNix.Contracts.Companies.Adventsstand> AdventTuerOeffnenAsync(int tag,
        CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Adventswunsch,
                     MibeNix.Contracts.Companies.Adventsstand>(
            "api/adventskalender/oeffnen", new(tag), ct);

    /// <summary>Das Geschenk eines Tages einlösen; das Ergebnis ist der neue Stand.</summary>
    public Task<MibeNix.Contracts.Companies.Adventsstand> AdventGeschenkEinloesenAsync(int tag,
        CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Adventswunsch,
                     MibeNix.Contracts.Companies.Adventsstand>(
            "api/adventskalender/einloesen", new(tag), ct);

    /// <summary>Die Probezeit des Overlays starten.</summary>
    public async Task OverlayProbezeitStartenAsync(
        MibeNix.Contracts.Companies.Overlayprobezeitwunsch wunsch,
        CancellationToken ct = default)
    {
        using var http = Client();
        // The trial start posts the caller's Overlayprobezeitwunsch as it is and returns nothing.
        // Any resulting overlay state is read separately through OverlaystandAsync.
        var antwort = await Send(() =>
            http.PostAsJsonAsync("api/overlay/probezeit", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Meldet, ob das Overlay auf dem Open-Beta-Kanal läuft.</summary>
    public async Task OverlayKanalMeldenAsync(bool aufOpenBeta, CancellationToken ct = default)
    {
        using var http = Client();
        // The bool is renamed in the anonymous object, so the JSON property name comes from
        // openBeta, cased as JsonOptions decides, not from the parameter name aufOpenBeta.
        var antwort = await Send(() =>
            http.PostAsJsonAsync("api/overlay/kanal", new { openBeta = aufOpenBeta }, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Einen Overlay-Kauf starten.</summary>
    public Task<Overlaykaufergebnis> OverlayKaufStartenAsync(
        MibeNix.Contracts.Companies.Overlaykaufwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Overlaykaufwunsch, Overlaykaufergebnis>(
            "api/overlay/kauf", wunsch, ct);

    /// <summary>Die Empfänger im Shop zur Suche.</summary>
    public Task<MibeNix.Contracts.Companies.Shopempfaenger[]> ShopempfaengerAsync(
        string suche, CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Shopempfaenger[]>(
            "api/shop/empfaenger?suche=" + Uri.EscapeDataString(suche), ct);

    /// <summary>Einen Shop-Link holen.</summary>
    public Task<MibeNix.Contracts.Companies.Shoplink> ShoplinkAsync(
        MibeNix.Contracts.Companies.Shoplinkwunsch wunsch, CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Shoplinkwunsch,
                     MibeNix.Contracts.Companies.Shoplink>(
            "api/shop/link", wunsch, ct);

    /// <summary>Einen Overlay-Schlüssel einlösen.</summary>
    public Task<Overlayeinloeseergebnis> OverlaySchluesselEinloesenAsync(
        MibeNix.Contracts.Companies.Overlayschluesselwunsch wunsch,
        CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Overlayschluesselwunsch,
                     Overlayeinloeseergebnis>(
            "api/overlay/schluessel/einloesen", wunsch, ct);

    /// <summary>Die Rechnungsdaten des Overlay-Kunden speichern.</summary>
    public async Task RechnungsdatenSpeichernAsync(
        MibeNix.Contracts.Companies.Rechnungsdaten daten, CancellationToken ct = default)
    {
        using var http = Client();
        // Billing data is sent as a full Rechnungsdaten body, and no result is read back from the
        // response.
        var antwort = await Send(() =>
            http.PostAsJsonAsync("api/overlay/rechnungsdaten", daten, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Meldet ein Handygerät dem Server.</summary>
    public async Task HandyGeraetMeldenAsync(
        MibeNix.Contracts.Companies.Handygeraetwunsch wunsch, CancellationToken ct = default)
    {
        using var http = Client();
        // Unlike GeraetMeldenAsync, which sends only a bare kennung to api/geraet, the phone
        // variant posts a full Handygeraetwunsch to api/handy/geraet.
        var antwort = await Send(() => http.PostAsJsonAsync("api/handy/geraet", wunsch, JsonOptions, ct));
        try
        {
            await PruefeAsync(antwort, ct);
        }
        finally
        {
            antwort.Dispose();
        }
    }

    /// <summary>Der Handy-Stand.</summary>
    public Task<MibeNix.Contracts.Companies.Handystand> HandystandAsync(CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Handystand>("api/handy/stand", ct);

    /// <summary>Die Betriebsansicht der Handyfreigabe.</summary>
    public Task<MibeNix.Contracts.Companies.Handyfreigabestand> AdminHandyfreigabeAsync(
        CancellationToken ct = default)
        => GetAsync<MibeNix.Contracts.Companies.Handyfreigabestand>("api/admin/handy", ct);

    /// <summary>Die Stufe der Handyfreigabe setzen.</summary>
    public Task<MibeNix.Contracts.Companies.Handyfreigabestand> AdminHandystufeSetzenAsync(
        MibeNix.Contracts.Companies.Handystufe stufe, CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Handystufewunsch,
                     MibeNix.Contracts.Companies.Handyfreigabestand>(
            "api/admin/handy/stufe", new(stufe), ct);

    /// <summary>Ein Konto per Kontonamen für das Handy freigeben.</summary>
    public Task<MibeNix.Contracts.Companies.Handyfreigabestand> AdminHandyfreigabeHinzufuegenAsync(
        string konto, CancellationToken ct = default)
        => PostAsync<MibeNix.Contracts.Companies.Handyfreigabewunsch,
                     MibeNix.Contracts.Companies.Handyfreigabestand>(
            "api/admin/handy/freigaben", new(konto), ct);

    /// <summary>Eine Handyfreigabe entfernen.</summary>
    public Task<MibeNix.Contracts.Companies.Handyfreigabestand> AdminHandyfreigabeEntfernenAsync(
        int userId, CancellationToken ct = default)
        => PostAsync<object, MibeNix.Contracts.Companies.Handyfreigabestand>(
            $"api/admin/handy/freigaben/{userId}/entfernen", new { }, ct);
}
