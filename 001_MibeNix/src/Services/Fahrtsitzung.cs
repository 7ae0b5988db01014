using MibeNix.Fahrt;

namespace MibeNix.Services;

/// <summary>
/// Schlägt den Stand der Anmeldung des Desktopclients auf die Nutzerschicht des
/// geteilten Fahrt-Moduls ab, das sich mit keiner Sitzungsart kennt.
/// </summary>
public sealed class Fahrtsitzung : IFahrtsitzung
{
    private readonly SessionState _sitzung;

    public Fahrtsitzung(SessionState sitzung)
    {
        _sitzung = sitzung;
    }

    public Fahrtnutzer? Nutzer
    {
        get
        {
            // A new Fahrtnutzer is built on every read, so callers always see the current session;
            // the result is null when signed out.
            var nutzer = _sitzung.User;
            return nutzer is null
                ? null
                : new Fahrtnutzer(
                    nutzer.Id,
                    nutzer.DisplayName,
                    nutzer.AvatarUrl,
                    nutzer.CompanyId
                );
        }
    }
}
