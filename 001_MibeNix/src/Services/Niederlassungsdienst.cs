/*
 * Forwards every branch, fleet and workshop request for the branches one to one to the matching
 * ApiClient method, with the same arguments and cancellation token, and returns that call's task
 * as is. The class holds no state besides the injected client and changes no data on the way.
 * Calls that change something get back the Niederlassungszeile array that ApiClient yields, so
 * callers can redraw their list from that reply. The order and validity of calls are left to the
 * server, not checked here.
 */
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Wartung;
using MibeNix.Niederlassungen;

namespace MibeNix.Services;

/// <summary>
/// Die Niederlassungen im Server. Jede Anfrage geht unverändert an
/// <see cref="ApiClient"/>; die Regeln liegen beim Server.
/// </summary>
public sealed class Niederlassungsdienst : INiederlassungsdienst
{
    /// <summary>
    /// The only field; it is set once in the constructor and shared by every method.
    /// </summary>
    private readonly ApiClient _api;

    /// <summary>
    /// The client is taken as given; no null check happens here, so a missing client only shows up
    /// at the first call.
    /// </summary>
    public Niederlassungsdienst(ApiClient api) => _api = api;

    /// <summary>
    /// Expression bodies without async or await: errors and cancellation of the ApiClient task
    /// reach the caller unchanged, with no extra state machine in between.
    /// </summary>
    public Task<Niederlassungsblatt> BlattAsync(int spiel, CancellationToken ct = default) =>
        _api.NiederlassungenAsync(spiel, ct);

    public Task<Kauffirma[]> FirmenAsync(int spiel, string stadt, CancellationToken ct = default) =>
        _api.NiederlassungsfirmenAsync(spiel, stadt, ct);

    /// <summary>
    /// Buying takes a city id and a company name, not the game number that BlattAsync and
    /// FirmenAsync take.
    /// </summary>
    public Task<Niederlassungszeile[]> KaufeAsync(int stadtId, string firma, CancellationToken ct = default) =>
        _api.NiederlassungKaufenAsync(stadtId, firma, ct);

    public Task<Niederlassungszeile[]> FirmaNachtragenAsync(int id, string firma, CancellationToken ct = default) =>
        _api.NiederlassungFirmaNachtragenAsync(id, firma, ct);

    public Task<Niederlassungszeile[]> LoeseAufAsync(int id, CancellationToken ct = default) =>
        _api.NiederlassungAufloesenAsync(id, ct);

    public Task<Fahrzeugmarkt> MarktAsync(int spiel, CancellationToken ct = default) =>
        _api.FahrzeugmarktAsync(spiel, ct);

    /// <summary>
    /// Takes no game number, unlike the market and sheet calls; the client decides which drivers to
    /// return.
    /// </summary>
    public Task<Fahrerwahl[]> FahrerAsync(CancellationToken ct = default) =>
        _api.FuhrparkfahrerAsync(ct);

    public Task<Niederlassungszeile[]> FahrzeugKaufenAsync(Fahrzeugkauf kauf, CancellationToken ct = default) =>
        _api.FahrzeugKaufenAsync(kauf, ct);

    /// <summary>
    /// Returns a single Kauffahrzeug instead of the branch rows that the other fleet actions
    /// return.
    /// </summary>
    public Task<Kauffahrzeug> LkwAufnehmenAsync(Fahrzeugaufnahme aufnahme, CancellationToken ct = default) =>
        _api.LkwAufnehmenAsync(aufnahme, ct);

    public Task<Niederlassungszeile[]> ZuweisenAsync(Fahrzeugzuweisung zuweisung, CancellationToken ct = default) =>
        _api.FahrzeugZuweisenAsync(zuweisung, ct);

    public Task<Niederlassungszeile[]> VerschiebeAsync(Fahrzeugumzug umzug, CancellationToken ct = default) =>
        _api.FahrzeugVerschiebenAsync(umzug, ct);

    public Task<Niederlassungszeile[]> VerkaufeAsync(Fahrzeugverkauf verkauf, CancellationToken ct = default) =>
        _api.FahrzeugVerkaufenAsync(verkauf, ct);

    public Task<Niederlassungszeile[]> LoeseMieteAbAsync(Mietabloese abloese, CancellationToken ct = default) =>
        _api.MieteAbloesenAsync(abloese, ct);

    public Task<Niederlassungszeile[]> AusbauenAsync(Ausbauwunsch wunsch, CancellationToken ct = default) =>
        _api.NiederlassungAusbauenAsync(wunsch, ct);

    public Task<Niederlassungszeile[]> DieselBestellenAsync(Dieselbestellung bestellung, CancellationToken ct = default) =>
        _api.DieselBestellenAsync(bestellung, ct);

    public Task<Niederlassungszeile[]> WerkstattAsync(Werkstattwunsch wunsch, CancellationToken ct = default) =>
        _api.WerkstattAsync(wunsch, ct);

    /// <summary>
    /// The workshop order calls return the Werkstattauftrag list, except placing an order, which
    /// returns branch rows.
    /// </summary>
    public Task<Werkstattauftrag[]> WerkstattauftraegeAsync(CancellationToken ct = default) =>
        _api.WerkstattauftraegeAsync(ct);

    public Task<Niederlassungszeile[]> WerkstattauftragErteilenAsync(Werkstattauftragswunsch wunsch, CancellationToken ct = default) =>
        _api.WerkstattauftragErteilenAsync(wunsch, ct);

    public Task<Werkstattauftrag[]> WerkstattauftragUebernehmenAsync(int id, CancellationToken ct = default) =>
        _api.WerkstattauftragUebernehmenAsync(id, ct);

    public Task<Werkstattauftrag[]> WerkstattauftragAbbrechenAsync(int id, CancellationToken ct = default) =>
        _api.WerkstattauftragAbbrechenAsync(id, ct);
}
