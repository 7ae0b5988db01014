namespace MibeNix.Services;

/// <summary>
/// Buendelt das Abholen eines Zustands: erlaubt sind hoechstens <b>eine</b> laufende und
/// <b>eine</b> wartende Abholung, alle weiteren Anforderungen schliessen sich der wartenden an.
/// Die Taktung misst vom Beginn der vorigen Abholung aus, gezaehlt wird die letzte tatsaechlich
/// gestartete und nicht die letzte geplante.
/// </summary>
public sealed class Abrufbuendel
{
    private readonly Func<Task> _abruf;
    private readonly TimeSpan _abstand;
    private readonly Func<TimeSpan> _uhr;
    private readonly Func<TimeSpan, Task> _warte;
    private readonly object _schloss = new();
    private TaskCompletionSource? _wartend;
    private TimeSpan? _zuletzt;
    private bool _laeuft;

    public Abrufbuendel(
        Func<Task> abruf,
        TimeSpan abstand,
        Func<TimeSpan>? uhr = null,
        Func<TimeSpan, Task>? warte = null)
    {
        _abruf = abruf;
        _abstand = abstand;
        _uhr = uhr ?? (() => TimeSpan.FromMilliseconds(Environment.TickCount64));
        _warte = warte ?? (dauer => Task.Delay(dauer));
    }

    /// <summary>
    /// Fordert einen Abruf an. Laeuft bereits eine Abholung, schliesst sich die Anforderung der
    /// naechsten wartenden an; sonst wird erst abgewartet, bis seit dem Beginn der vorigen
    /// Abholung der <c>abstand</c> vergangen ist, und dann abgeholt.
    /// </summary>
    public Task FordereAn()
    {
        Task ergebnis;
        lock (_schloss)
        {
            // Asynchronous continuations keep awaiting callers from running inside the fetch loop
            // while it completes a request.
            _wartend ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            ergebnis = _wartend.Task;
            // A request made during a fetch joins the pending one, so at most one fetch follows.
            if (_laeuft) return ergebnis;   // wird am Ende dieser Abholung aufgenommen
            _laeuft = true;
        }
        // Not awaited. Failures reach callers through the task they were given.
        _ = ArbeiteAsync();
        return ergebnis;
    }

    private async Task ArbeiteAsync()
    {
        while (NochOffen())
        {
            if (_zuletzt is { } zuletzt)
            {
                // Example: the previous start was at 10 s, the gap is 2 s, and it is now 11.5 s,
                // so the wait is 0.5 s.
                var wartezeit = zuletzt + _abstand - _uhr();
                if (wartezeit > TimeSpan.Zero) await _warte(wartezeit);
            }
            // The pending request is taken after the wait, so requests arriving during the wait
            // share this fetch.
            var fertig = Nimm();
            // The start time is recorded, so the gap is measured from start to start.
            _zuletzt = _uhr();
            try { await _abruf(); fertig.SetResult(); }
            catch (Exception exc) { fertig.SetException(exc); }
        }
    }

    private TaskCompletionSource Nimm()
    {
        lock (_schloss)
        {
            var fertig = _wartend ?? new TaskCompletionSource();
            _wartend = null;
            return fertig;
        }
    }

    private bool NochOffen()
    {
        // Clears the running flag under the lock when nothing is pending, so the next request
        // starts a new loop.
        lock (_schloss) return (_laeuft = _wartend is not null);
    }
}
