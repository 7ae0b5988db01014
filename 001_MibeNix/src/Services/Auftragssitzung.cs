/*
 * Tells the watcher whether someone is logged in and may use rental trucks. It raises Gewechselt
 * only when the user id or the login state actually differs from the last one seen.
 */
using MibeNix.Auftragswache;
using MibeNix.Contracts.Companies;

namespace MibeNix.Services;

/// <summary>Wer gerade fährt, für die Wache. Folgt der Sitzung.</summary>
public sealed partial class Auftragssitzung : IAuftragssitzung
{
    private readonly SessionState _sitzung;
    private int? _nutzer;
    private bool _angemeldet;

    public Auftragssitzung(SessionState sitzung)
    {
        _sitzung = sitzung;
        // The starting values are stored so that the first Changed event has something to compare
        // against.
        _nutzer = sitzung.User?.Id;
        _angemeldet = Angemeldet;
        _sitzung.Changed += () =>
        {
            var nutzer = _sitzung.User?.Id;
            var angemeldet = Angemeldet;
            // Only user id and login state are compared, so a session change that alters neither
            // raises no event.
            if (nutzer == _nutzer && angemeldet == _angemeldet) return;
            _nutzer = nutzer;
            _angemeldet = angemeldet;
            Gewechselt?.Invoke();
        };
    }

    public bool Angemeldet => _sitzung.User is not null;

    public bool DarfMietLkw => _sitzung.Darf(Recht.AuftragMietLkw);

    public event Action? Gewechselt;
}
