using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Media.Playback;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Spielt eine Tonspur über den Mediaspieler der Windows-Laufzeit.
    /// 
    /// Ein Satz nach dem anderen; die Tonspur kommt als Strom.
    /// </summary>
    public sealed class Tonspieler : IDisposable
    {
        /// <summary>
        /// Länger darf ein Satz nicht brauchen; danach gibt die Reihe den nächsten frei.
        /// </summary>
        public static readonly TimeSpan Hoechstdauer = TimeSpan.FromSeconds(20);

        /// <summary>
        /// AutoPlay off: playback only starts through the explicit Play call after the source is
        /// set.
        /// </summary>
        private readonly MediaPlayer _spieler = new() { AutoPlay = false };
        /// <summary>
        /// One permit: sentences play strictly one after another in the order they acquire the
        /// queue.
        /// </summary>
        private readonly SemaphoreSlim _reihe = new(1, 1);
        private bool _weg;

        /// <summary>
        /// Wie oft der Mediaspieler hintereinander auf die Nase fiel. Ein einmaliges Schluckauf
        /// bringt die Stimme nicht um; wer zweimal hintereinander scheitert, kommt nie mehr zu
        /// Ton – dann spricht die Sitzung von da an mit der Windows-Stimme.
        /// </summary>
        public const int SchiefgelaufenBisAufgabe = 2;
        private int _schiefgelaufen;

        /// <summary>
        /// Der Zähler des gerade eingereihten Satzes. Ein Satz bleibt in seiner Reihe stehen,
        /// während der laufende noch spielt – ist er danach nicht mehr der aktuelle, darf er
        /// gar nicht erst loslegen.
        /// </summary>
        private int _runde;

        private TaskCompletionSource _laufend;

        /// <summary>Aufgegeben ist aufgegeben (siehe <see cref="SchiefgelaufenBisAufgabe"/>).</summary>
        public bool Taugt => _schiefgelaufen < SchiefgelaufenBisAufgabe;

        /// <summary>Die Lautstärke (0 bis 100) – vor <see cref="SpieleAsync"/> einstellen.</summary>
        public void SetzeLautstaerke(int prozent)
        {
            try
            {
                // Clamped to 0–100 and scaled to the player's 0.0–1.0 range, e.g. 85 becomes 0.85.
                _spieler.Volume = Math.Clamp(prozent, 0, 100) / 100.0;
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public async Task SpieleAsync(Windows.Storage.Streams.IRandomAccessStream strom, string art)
        {
            // Round captured before waiting; if Schweig runs while this sentence waits, the round
            // no longer matches and it is dropped.
            int runde = Volatile.Read(ref _runde);
            await _reihe.WaitAsync();
            try
            {
                if (_weg || runde != Volatile.Read(ref _runde))
                {
                    return;
                }

                TaskCompletionSource fertig = new();
                // Stored so Schweig can release the waiting sentence immediately instead of after
                // the timeout.
                _laufend = fertig;
                TypedEventHandler<MediaPlayer, object> beiEnde = (_, _) =>
                {
                    // A clean end resets the counter, so only consecutive failures lead to giving
                    // up.
                    _schiefgelaufen = 0;
                    fertig.TrySetResult();
                };
                TypedEventHandler<MediaPlayer, MediaPlayerFailedEventArgs> beimScheitern = (_, _) =>
                {
                    _schiefgelaufen++;
                    fertig.TrySetResult();
                };

                _spieler.MediaEnded += beiEnde;
                _spieler.MediaFailed += beimScheitern;
                try
                {
                    _spieler.Source = Windows.Media.Core.MediaSource.CreateFromStream(strom, art);
                    _spieler.Play();

                    // Fehlt das Ereignis, bliebe die Reihe sonst für immer belegt; nach der Frist
                    // gilt der Satz als gescheitert, sofern ihn nicht Schweig abgebrochen hat.
                    if (await Task.WhenAny(fertig.Task, Task.Delay(Hoechstdauer)) != fertig.Task
                        && runde == Volatile.Read(ref _runde))
                    {
                        _schiefgelaufen++;
                    }
                }
                finally
                {
                    // Handlers are removed even on timeout so a late event cannot touch a later
                    // sentence's completion source.
                    _spieler.MediaEnded -= beiEnde;
                    _spieler.MediaFailed -= beimScheitern;
                }
            }
            catch (Exception)
            {
                // Any exception while setting up playback, including a disposed player, counts as
                // a failure.
                _schiefgelaufen++;
            }
            finally
            {
                // Always released, otherwise every later sentence would wait forever.
                _reihe.Release();
            }
        }

        /// <summary>
        /// Bricht den laufenden Satz ab und löscht den Rest der Reihe. Ohne das hätte die
        /// Stimme alle ausstehenden Sätze nachgeholt.
        /// </summary>
        public void Schweig()
        {
            // Bumping the round invalidates every queued sentence, not only the playing one.
            Interlocked.Increment(ref _runde);
            _laufend?.TrySetResult();
            try
            {
                _spieler.Pause();
                _spieler.Source = null;
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            if (_weg)
            {
                return;
            }

            _weg = true;
            try
            {
                _spieler.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
