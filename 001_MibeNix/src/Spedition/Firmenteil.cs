using MibeNix.Contracts.Auth;
using MibeNix.Contracts.Companies;
using MibeNix.Niederlassungen;
using MibeNix.Services;

namespace MibeNix.Spedition;

/// <summary>
/// Wer gerade als Firma angemeldet ist: ihre Sitzung, ihre Firma mit der Liste der
/// Betriebsniederlassungen, die Werkstattvergabe und der Zugang
/// </summary>
public sealed class Firmenteil
{
    private Firmenteil(Firmenart art, SessionState sitzung, SpeditionViewModel firma,
        WerkstattvergabeViewModel werkstattvergabe, Firmenzugang zugang)
    {
        Art = art;
        Sitzung = sitzung;
        Firma = firma;
        Werkstattvergabe = werkstattvergabe;
        Zugang = zugang;
    }

    /// <summary>Der Zugang zu dieser Firma</summary>
    public Firmenzugang Zugang { get; }

    /// <summary>Die Spedition oder das Busunternehmen</summary>
    public Firmenart Art { get; }

    /// <summary>Die Sitzung der Firma</summary>
    public SessionState Sitzung { get; }

    /// <summary>Ihre Firma mit der Liste der Betriebsniederlassungen</summary>
    public SpeditionViewModel Firma { get; }

    /// <summary>Ihre Vergabe der anfallenden Reparaturen an die Betriebsniederlassungen</summary>
    public WerkstattvergabeViewModel Werkstattvergabe { get; }

    /// <summary>Darf die Firma abrechnen?</summary>
    public bool DarfAbrechnen =>
        Sitzung.Darf(Recht.AuftragsbuchEinsehen)
        && (Sitzung.Darf(Recht.BestellungeBuchen) || Sitzung.Darf(Recht.RechnungenAusstellen));

    /// <summary>Schließt die Firma</summary>
    public void Verlasse() => Firma.Verlasse();

    /// <summary>
    /// Meldet als diese Firma an; scheitert die Sitzung oder gehört sie zu einer anderen Firma,
    /// gibt es keinen Firmenteil
    /// </summary>
    public static async Task<Firmenteil?> BaueAsync(
        ApiClient api, Firmenart art, IStandortseite standorte,
        Meldungsdienst meldungen, INiederlassungsmeldung fuhrparkmeldung,
        IZwischenablage ablage, Func<ITakt> neueUhr, Fahrtdienst? fahrtdienst = null)
    {
        var fuerDieseFirma = api.Fuer(art);
        SessionUser sitzung;
        try
        {
            // A failed resume is not an error for the caller. It only means no company part is
            // built.
            sitzung = await fuerDieseFirma.ResumeSessionAsync();
        }
        catch (ApiException)
        {
            return null;
        }

        // The resumed session must belong to a company of the requested kind, and that company
        // must also be the session's active company. Otherwise the session is rejected here
        // instead of opening the wrong company's pages.
        var firmenId = art == Firmenart.Busunternehmen ? sitzung.BusunternehmenId : sitzung.SpeditionId;
        if (firmenId is null || firmenId != sitzung.CompanyId)
        {
            return null;
        }

        // Each company part gets its own SessionState, so its rights are kept apart from any other
        // session in the client.
        var firmensitzung = new SessionState();
        firmensitzung.Set(sitzung);

        var dienst = new Niederlassungsdienst(fuerDieseFirma);
        var rechte = new Niederlassungsrechte(firmensitzung);
        // Two separate clocks come from neueUhr, so the view model never shares one ticking
        // instance between its two uses.
        var firma = new SpeditionViewModel(fuerDieseFirma, firmensitzung, meldungen,
            standorte.Fuer(dienst, rechte), dienst, rechte, fuhrparkmeldung, ablage, neueUhr(),
            neueUhr(), fahrtdienst);
        var werkstattvergabe = new WerkstattvergabeViewModel(dienst, rechte, fuhrparkmeldung);
        var zugang = new Firmenzugang(art, dienst, rechte, fuerDieseFirma);
        return new Firmenteil(art, firmensitzung, firma, werkstattvergabe, zugang);
    }
}
