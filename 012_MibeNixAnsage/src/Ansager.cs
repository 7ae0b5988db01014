using System;
using System.Threading;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Die Anlaufstelle für alle Ansagen des Programms. Wer etwas ansagen will, ruft hier an,
    /// ohne zu wissen, welche Stimme gerade spricht.
    ///
    /// Gesprochen wird mit einer mitgelieferten Konservenstimme; fehlt zu einem Satz die
    /// Konserve, spricht die Stimme der Windows-Laufzeit. Taugt die Konserve nicht mehr,
    /// spricht die Sitzung mit der SAPI-Stimme aus Windows weiter.
    /// 
    /// Derselbe Satz wird innerhalb der <see cref="Wiederholsperre"/> nur einmal gesprochen.
    /// </summary>
    public sealed class Ansager : IDisposable
    {
        /// <summary>Frist, in der ein gleicher Satz nicht noch einmal gesprochen wird.</summary>
        public static readonly TimeSpan Wiederholsperre = TimeSpan.FromSeconds(8);

        /// <summary>
        /// Settings are read on every announcement, not copied, so changes take effect on the next
        /// sentence.
        /// </summary>
        private readonly IAnsageregeln _regeln;
        private bool _weg;
        private string _letzterText;

        private readonly Lock _schloss = new();
        /// <summary>
        /// Falls back to the SAPI voice if building the recorded voice or its runtime fallback
        /// throws, for example when the Windows Runtime speech synthesizer is unavailable.
        /// </summary>
        private IStimme _stimme = Waehle();
        private string _gewaehlteSprache = "";
        private DateTime _zuletzt = DateTime.MinValue;

        public Ansager(IAnsageregeln regeln)
        {
            _regeln = regeln;
        }

        private static IStimme Waehle()
        {
            try
            {
                return new Konservenstimme(new Naturstimme());
            }
            catch
            {
                return new Sapistimme();
            }
        }

        /// <summary>Die Konserve spielt nicht – die Sitzung spricht jetzt mit Windows.</summary>
        private void WeicheAus()
        {
            _stimme.Dispose();
            _stimme = new Sapistimme();
            // Cleared so the next announcement selects the language again on the new voice.
            _gewaehlteSprache = "";
        }

        public void Sag(string text)
            => Rede(text, aufWiederholungAchten: true);

        /// <summary>
        /// Eine Probe oder ein Schnelltest: bricht Laufendes ab und spricht ohne Wiederholsperre.
        /// </summary>
        public void Probe(string text)
            => Rede(text, aufWiederholungAchten: false);

        public void Schweig()
        {
            if (_weg)
            {
                return;
            }

            _stimme.Schweig();
        }

        private void Rede(string text, bool aufWiederholungAchten)
        {
            // Checked outside the lock as a cheap early exit; repeated inside because Dispose may
            // run concurrently.
            if (_weg || string.IsNullOrWhiteSpace(text) || !_regeln.An)
            {
                return;
            }

            lock (_schloss)
            {
                if (_weg)
                {
                    return;
                }

                DateTime jetzt = DateTime.UtcNow;
                // Only an identical text right after itself is blocked; a different sentence in
                // between resets the check, so A, B, A all play.
                if (aufWiederholungAchten && text == _letzterText && jetzt - _zuletzt < Wiederholsperre)
                {
                    return;
                }

                // Recorded even when playback later fails, so a failing sentence is still not
                // retried within the lock-out.
                _letzterText = text;
                _zuletzt = jetzt;

                // A voice that has given up is replaced before use; from then on this session
                // always speaks through SAPI.
                if (!_stimme.Taugt)
                {
                    WeicheAus();
                }

                // Die Einstellungen werden beim Ansagen gelesen, nicht beim Bauen des Ansagers.
                _stimme.Stimme = _regeln.Stimme;
                _stimme.Lautstaerke = _regeln.Lautstaerke;

                // Voice selection enumerates installed voices, so it only runs when the configured
                // language changed.
                if (_regeln.Sprache != _gewaehlteSprache)
                {
                    _stimme.Waehle(_regeln.Sprache);
                    _gewaehlteSprache = _regeln.Sprache;
                }
            }

            // Stop and speak happen outside the lock, so a concurrent call may interleave here.
            if (!aufWiederholungAchten)
            {
                _stimme.Schweig();
            }

            _stimme.Sag(text);
        }

        public void Dispose()
        {
            if (_weg)
            {
                return;
            }

            _weg = true;
            _stimme.Dispose();
        }
    }
}
