/*
 * Serves the job watcher's job book by passing each call straight to the API client. Only starting
 * a job adds logic: six known refusal codes from the API become an AuftragsstartGesperrtException
 * carrying a text for the user. Any other error passes through unchanged.
 */
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Jobs;

namespace MibeNix.Services;

public sealed class Auftragsbuch : IAuftragsbuch
{
    private readonly ApiClient _api;

    public Auftragsbuch(ApiClient api)
    {
        _api = api;
    }

    public Task<LaufenderAuftrag?> LaufenderAsync(CancellationToken ct = default) => _api.LaufenderAuftragAsync(ct);

    public async Task<LaufenderAuftrag> StarteAsync(Auftragsstart start, CancellationToken ct = default)
    {
        try
        {
            return await _api.AuftragStartenAsync(start, ct).ConfigureAwait(false);
        }
        catch (ApiException ex) when (ex.Code is "no_company" or "no_bus_company" or "lkw_passt_nicht" or "miet_lkw_gesperrt" or "kein_lkw" or "fuehrerschein")
        {
            // The watcher gets a blocked-start exception with readable text in place of the raw
            // API error.
            throw new AuftragsstartGesperrtException(Sperrtext(ex));
        }
    }

    /// <summary>
    /// Order matters: both company codes always get their fixed text. For the other codes a
    /// non-blank server message wins, and the fixed texts apply only when that message is blank.
    /// The last arm covers any remaining code with a blank message.
    /// </summary>
    private static string Sperrtext(ApiException ex) => ex.Code switch
    {
        "no_company" => Firmenarten.OhneSpedition,
        "no_bus_company" => Firmenarten.OhneBusunternehmen,
        // Das Spiel sagt den Grund schon in seiner Sprache, der wird übernommen.
        _ when !string.IsNullOrWhiteSpace(ex.Message) => ex.Message,
        "lkw_passt_nicht" => "Du fährst nicht mit dem LKW, der dir zugewiesen ist.",
        "miet_lkw_gesperrt" => "Du darfst mit gemieteten LKW keine Fracht fahren.",
        _ => "Dir ist kein LKW zugewiesen. Ohne zugewiesenen LKW (Kauf oder Miete) kannst du keine Fracht fahren."
    };

    public Task MasseAsync(int id, float frachtKg, CancellationToken ct = default) => _api.AuftragsmasseAsync(id, frachtKg, ct);

    public Task SchadenAsync(int id, float frachtSchadenProzent, CancellationToken ct = default) =>
        _api.AuftragsschadenAsync(id, frachtSchadenProzent, ct);

    public Task PauseAsync(int id, bool pausiert, CancellationToken ct = default) => _api.AuftragPausierenAsync(id, pausiert, ct);

    public Task<Auftragsergebnis?> BeendeAsync(int id, Auftragsende ende, CancellationToken ct = default) =>
        _api.AuftragBeendenAsync(id, ende, ct);

    public Task BrichAbAsync(int id, CancellationToken ct = default) => _api.AuftragAbbrechenAsync(id, ct);
}
