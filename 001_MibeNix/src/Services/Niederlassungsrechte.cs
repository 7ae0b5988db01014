/*
 * Answers branch, fleet and workshop permission questions by asking the shared SessionState on
 * every read, so a new login takes effect at once. Compound properties grant access if any one of
 * several rights is held. When the session reports a change, this class raises its own Geaendert
 * event so views can re-read the flags.
 */
using MibeNix.Contracts.Companies;
using MibeNix.Niederlassungen;

namespace MibeNix.Services;

/// <summary>
/// Die Rechte für die Niederlassungen. Liest die Sitzung, statt eine eigene
/// Kopie zu halten, und meldet sich, wenn die Sitzung sich ändert.
/// </summary>
public sealed class Niederlassungsrechte : INiederlassungsrechte
{
    private readonly SessionState _sitzung;

    public Niederlassungsrechte(SessionState sitzung)
    {
        _sitzung = sitzung;
        // The lambda reads Geaendert only when the session raises Changed, so handlers added later
        // are still reached.
        _sitzung.Changed += () => Geaendert?.Invoke();
    }

    public bool DarfSehen => _sitzung.Darf(Recht.GeschaeftSehen);
    public bool DarfAnlegen => _sitzung.Darf(Recht.GeschaeftAnlegen);
    public bool DarfEntfernen => _sitzung.Darf(Recht.GeschaeftEntfernen);
    public bool DarfFuhrpark => _sitzung.Darf(Recht.Fuhrpark);
    public bool DarfFuhrparkSehen => _sitzung.Darf(Recht.FuhrparkSehen);
    public bool DarfModLkwAufnehmen => _sitzung.Darf(Recht.FuhrparkModLkwAufnehmen);
    /// <summary>
    /// With no logged-in user this gives false, and BenutzerId gives 0.
    /// </summary>
    public bool ImBusunternehmen => _sitzung.User?.ImBusunternehmen ?? false;
    public int BenutzerId => _sitzung.User?.Id ?? 0;

    /// <summary>
    /// Any one of the three rights is enough; for example Verwaltung alone allows buying.
    /// </summary>
    public bool DarfKaufen =>
        _sitzung.Darf(Recht.FuhrparkMindestlohn)
        || _sitzung.Darf(Recht.FuhrparkBeliebig)
        || _sitzung.Darf(Recht.Verwaltung);

    public bool DarfVerkaufen =>
        _sitzung.Darf(Recht.FuhrparkVerkaufen)
        || _sitzung.Darf(Recht.FuhrparkVerkaufenEigen);

    /// <summary>Ob der angemeldete Benutzer das Recht hat.</summary>
    public bool Darf(Recht recht) => _sitzung.Darf(recht);

    /// <summary>
    /// Either of the two disposition rights allows disposition.
    /// </summary>
    public bool DarfDisposition =>
        _sitzung.Darf(Recht.WerkstattDisponierenMaximal)
        || _sitzung.Darf(Recht.WerkstattDisponierenUmTausendste);
    public bool DarfErsatzteile => _sitzung.Darf(Recht.WerkstattReparieren);
    public bool DarfReparieren => _sitzung.Darf(Recht.WerkstattEigenesFahrzeugReparieren);
    public bool DarfPruefen => _sitzung.Darf(Recht.WerkstattFehlerpruefung);
    public bool DarfMechaniker => _sitzung.Darf(Recht.WerkstattMechanikerEinstellen);

    public event Action? Geaendert;
}
