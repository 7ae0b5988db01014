/*
 * Defines the contracts for managing a company's branches: a source for the driven truck's
 * telemetry, an asynchronous branch service and a sink that receives success and error texts.
 */
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Has the same members as ITelemetriequelle but is a separate type, so an object can serve as both
/// only if it implements both interfaces.
/// </summary>
public interface IGefahrenerLkw
{
    TelemetrieStand Stand { get; }
    event Action<TelemetrieStand> Geaendert;
}

/// <summary>
/// All twenty methods are asynchronous and take an optional CancellationToken that defaults to
/// none. Twelve of them return the resulting Niederlassungszeile array, so the caller gets fresh
/// rows back without reloading BlattAsync.
/// </summary>
public interface INiederlassungsdienst
{
    Task<Niederlassungsblatt> BlattAsync(int spiel, CancellationToken ct = default);
    Task<Kauffirma[]> FirmenAsync(int spiel, string stadt, CancellationToken ct = default);
    /// <summary>
    /// Takes a numeric city id, while FirmenAsync locates companies by game number and city name
    /// string.
    /// </summary>
    Task<Niederlassungszeile[]> KaufeAsync(int stadtId, string firma, CancellationToken ct = default);
    Task<Niederlassungszeile[]> FirmaNachtragenAsync(int id, string firma, CancellationToken ct = default);
    Task<Niederlassungszeile[]> LoeseAufAsync(int id, CancellationToken ct = default);
    Task<Fahrzeugmarkt> MarktAsync(int spiel, CancellationToken ct = default);
    Task<Fahrerwahl[]> FahrerAsync(CancellationToken ct = default);
    Task<Niederlassungszeile[]> FahrzeugKaufenAsync(Fahrzeugkauf kauf, CancellationToken ct = default);
    /// <summary>
    /// This is the only call that returns a single Kauffahrzeug rather than rows.
    /// </summary>
    Task<Kauffahrzeug> LkwAufnehmenAsync(Fahrzeugaufnahme aufnahme, CancellationToken ct = default);
    Task<Niederlassungszeile[]> ZuweisenAsync(Fahrzeugzuweisung zuweisung, CancellationToken ct = default);
    Task<Niederlassungszeile[]> VerkaufeAsync(Fahrzeugverkauf verkauf, CancellationToken ct = default);
    Task<Niederlassungszeile[]> VerschiebeAsync(Fahrzeugumzug umzug, CancellationToken ct = default);
    Task<Niederlassungszeile[]> LoeseMieteAbAsync(Mietabloese abloese, CancellationToken ct = default);
    Task<Niederlassungszeile[]> AusbauenAsync(Ausbauwunsch wunsch, CancellationToken ct = default);
    Task<Niederlassungszeile[]> DieselBestellenAsync(Dieselbestellung bestellung, CancellationToken ct = default);
    Task<Niederlassungszeile[]> WerkstattAsync(Werkstattwunsch wunsch, CancellationToken ct = default);
    Task<Werkstattauftrag[]> WerkstattauftraegeAsync(CancellationToken ct = default);
    Task<Niederlassungszeile[]> WerkstattauftragErteilenAsync(Werkstattauftragswunsch wunsch, CancellationToken ct = default);
    /// <summary>
    /// Taking over or cancelling a workshop order returns the order list, the same type
    /// WerkstattauftraegeAsync yields, while issuing an order returns branch rows.
    /// </summary>
    Task<Werkstattauftrag[]> WerkstattauftragUebernehmenAsync(int id, CancellationToken ct = default);
    Task<Werkstattauftrag[]> WerkstattauftragAbbrechenAsync(int id, CancellationToken ct = default);
}

/// <summary>
/// Callers can pass only a plain text, marked as either success or error.
/// </summary>
public interface INiederlassungsmeldung
{
    void Erfolg(string text);
    void Fehler(string text);
}
