using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Dispo;
using MibeNix.Contracts.Finanzen;
using MibeNix.Contracts.Jobs;
using MibeNix.Contracts.Statistik;
using MibeNix.Contracts.Telemetrie;
using MibeNix.Fahrt;

namespace MibeNix.Services;

/// <summary>
/// Die Dashboardquelle verbindet die Ansichten und Ansichtsmodelle des geteilten
/// Fahrt-Moduls mit der HTTP-Schnittstelle des Desktopclients. Sie hält keinen
/// Zustand und fragt bei jedem Aufruf frisch ab; das Fenster entscheidet, wann
/// neu geholt wird.
///
/// Fehlschläge gibt sie nicht an den Fehlermelder weiter: Abfragen liefern dann
/// nichts, Aktionen geben die Meldung an den Aufruf zurück.
/// </summary>
public sealed class Dashboardquelle : IDashboardquelle
{
    private readonly ApiClient _api;
    private readonly SessionState _sitzung;

    public Dashboardquelle(ApiClient api, SessionState sitzung)
    {
        _api = api;
        _sitzung = sitzung;
    }

    /// <summary>
    /// Holt die Spielerzahlen der angemeldeten Person; bei einem Fehlschlag
    /// nichts.
    /// </summary>
    public async Task<Spielerblatt?> EigenesBlattAsync(
        CancellationToken ct = default
    )
    {
        // The user is read once into a local, so the request uses the Id of the user who was
        // checked, even if the session changes during the call.
        var nutzer = _sitzung.User;
        if (nutzer is null)
            return null;

        try
        {
            // Only ApiException becomes null. Other exceptions, such as network failures or
            // cancellation, still reach the caller.
            return await _api.StatistikSpielerblattAsync(nutzer.Id, ct);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// Der Gehaltstand der angemeldeten Person, bei einem Fehlschlag ohne
    /// Zahlen.
    /// </summary>
    public async Task<Gehaltstand?> GehaltAsync(CancellationToken ct = default)
    {
        // Without a signed-in user no request is sent and the result is null.
        if (_sitzung.User is null)
            return null;
        try
        {
            return await _api.GehaltAsync(ct);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// Fragt das Fahrzeuggeld der angemeldeten Person; wer in beiden Firmen ist,
    /// bekommt das der Spedition. Ausbleibend gibt sie nichts zurück.
    /// </summary>
    public async Task<Fahrzeuggeldstand?> FahrzeuggeldAsync(
        CancellationToken ct = default
    )
    {
        if (_sitzung.User is null)
            return null;
        try
        {
            // Someone in both companies always gets the haulage company's vehicle money, whichever
            // company is active. Everyone else is served by the default client.
            return await (InBeidenFirmen ? _api.Fuer(Firmenart.Spedition) : _api)
                .FahrzeuggeldAsync(ct);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public bool InBeidenFirmen => _sitzung.User?.KannUmschalten ?? false;

    /// <inheritdoc />
    public Firmenart AktiveFirma => _sitzung.User?.Firmenart ?? Firmenart.Spedition;

    /// <inheritdoc />
    public int? SpeditionId => _sitzung.User?.SpeditionId;

    /// <inheritdoc />
    public int? BusunternehmenId => _sitzung.User?.BusunternehmenId;

    /// <inheritdoc />
    public async Task<Gehaltstand?> GehaltAsync(
        Firmenart firma,
        CancellationToken ct = default
    )
    {
        if (_sitzung.User is null)
            return null;
        try
        {
            // Unlike the overload without a company, this one asks the given company's client
            // explicitly.
            return await _api.Fuer(firma).GehaltAsync(ct);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// Der Stand der Lebenskosten der angemeldeten Person, bei einem Fehlschlag
    /// ohne Zahlen.
    /// </summary>
    public async Task<Lebenskostenstand?> LebenskostenAsync(
        CancellationToken ct = default
    )
    {
        if (_sitzung.User is null)
            return null;
        try
        {
            return await _api.LebenskostenAsync(ct);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// Fragt den Stand des Führerscheins der angemeldeten Person. Ausbleibend
    /// gibt sie nichts zurück.
    /// </summary>
    public async Task<Fuehrerscheinstand?> FuehrerscheinAsync(
        CancellationToken ct = default
    )
    {
        if (_sitzung.User is null)
            return null;
        try
        {
            return await _api.FuehrerscheinAsync(ct);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// Verlängert den Führerschein für das genannte Spiel; bei einem Fehlschlag
    /// kommt die Meldung zurück.
    /// </summary>
    public async Task<(Fuehrerscheinstand, string?)>
        FuehrerscheinVerlaengernAsync(string spiel, CancellationToken ct = default)
    {
        try
        {
            // There is no signed-in check here. On failure the server's message comes back and the
            // licence state is null.
            return (await _api.FuehrerscheinVerlaengernAsync(spiel, ct), null);
        }
        catch (ApiException fehler)
        {
            return (null, fehler.Message);
        }
    }

    /// <summary>
    /// Fragt den Stand der eigenen LKW der angemeldeten Person. Ausbleibend
    /// gibt sie nichts zurück.
    /// </summary>
    public async Task<Privatlkwstand?> PrivatlkwAsync(
        CancellationToken ct = default
    )
    {
        if (_sitzung.User is null)
            return null;
        try
        {
            return await _api.PrivatlkwAsync(ct);
        }
        catch (ApiException)
        {
            return null;
        }
    }

    /// <summary>
    /// Der Kauf, mit Anzahlung oder mit Darlehen. Ein Fehlschlag kommt als
    /// Meldung an den Aufruf zurück.
    /// </summary>
    public Task<(Privatlkwstand, string?)> KaufeLkwAsync(
        int definitionId,
        CancellationToken ct = default,
        bool mitDarlehen = false
    ) =>
        VersucheAsync(() =>
            _api.PrivatlkwKaufenAsync(definitionId, ct, mitDarlehen)
        );

    /// <summary>Schaltet den LKW aktiv oder inaktiv.</summary>
    public Task<(Privatlkwstand, string?)> SchalteLkwAsync(
        int id,
        bool aktiv,
        CancellationToken ct = default
    ) => VersucheAsync(() => _api.PrivatlkwSchaltenAsync(id, aktiv, ct));

    /// <summary>Versichert den LKW.</summary>
    public Task<(Privatlkwstand, string?)> VersichereLkwAsync(
        int id,
        CancellationToken ct = default
    ) => VersucheAsync(() => _api.PrivatlkwVersichernAsync(id, ct));

    /// <summary>Verkauft den LKW.</summary>
    public Task<(Privatlkwstand, string?)> VerkaufeLkwAsync(
        int id,
        CancellationToken ct = default
    ) => VersucheAsync(() => _api.PrivatlkwVerkaufenAsync(id, ct));

    /// <summary>Repariert den LKW.</summary>
    public Task<(Privatlkwstand, string?)> RepariereLkwAsync(
        int id,
        CancellationToken ct = default
    ) => VersucheAsync(() => _api.PrivatlkwReparierenAsync(id, ct));

    /// <summary>
    /// Repariert den LKW in einer Niederlassung der Firma. Ob die sich eignet,
    /// prüft die Schnittstelle.
    /// </summary>
    public Task<(Privatlkwstand, string?)> RepariereLkwInAsync(
        int id,
        int niederlassungId,
        CancellationToken ct = default
    ) => VersucheAsync(() => _api.PrivatlkwHauswerkstattAsync(id, niederlassungId, ct));

    /// <summary>
    /// Führt den Aufruf aus und fängt den Fehlschlag als Meldung ab, statt ihn
    /// weiterzugeben.
    /// </summary>
    private static async Task<(Privatlkwstand, string?)> VersucheAsync(
        Func<Task<Privatlkwstand>> aufruf
    )
    {
        // All truck actions share this, so each returns either a new state or a message, never
        // both.
        try
        {
            return (await aufruf(), null);
        }
        catch (ApiException fehler)
        {
            // Only the message text of the ApiException reaches the caller; its code is dropped.
            return (null, fehler.Message);
        }
    }
}
