/*
 * Speaks through the SAPI SpeechSynthesizer from System.Speech. SpeakAsync queues the sentences
 * and plays them itself, so no Tonspieler is used here. Taugt is always true, so the Ansager never
 * swaps this voice out. Several members catch one specific exception each, so a missing voice, an
 * unready engine or a disposed synthesizer does not reach the caller.
 */
using System;
using System.Linq;
using System.Speech.Synthesis;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Sprechen über die in Windows installierte SAPI-Sprachausgabe. Sie ist die Ausweichstimme,
    /// wenn die Konserve nicht mehr taugt.
    /// </summary>
    public sealed class Sapistimme : IStimme
    {
        private readonly SpeechSynthesizer _sprecher = new()
        {
            Rate = Stimmenwahl.SapiTempo,
            Volume = Stimmenwahl.SapiLautstaerke,
        };
        private bool _weg;

        public bool Taugt => true;

        public Ansagestimme Stimme { get; set; }

        public int Lautstaerke
        {
            get => _sprecher.Volume;
            set
            {
                try
                {
                    // SAPI volume runs from 0 to 100, so out-of-range values are clamped: 120
                    // becomes 100 and -5 becomes 0.
                    _sprecher.Volume = Math.Clamp(value, 0, 100);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        public void Waehle(string sprache)
        {
            // Only enabled voices take part. Each voice's culture name, such as "de-DE", is
            // matched against the wanted language by prefix.
            InstalledVoice stimme = Stimmenwahl.Waehle(
                _sprecher.GetInstalledVoices().Where(stimme => stimme.Enabled),
                stimme => stimme.VoiceInfo.Name, stimme => stimme.VoiceInfo.Culture.Name, sprache);

            if (stimme == null)
            {
                return;
            }

            try
            {
                _sprecher.SelectVoice(stimme.VoiceInfo.Name);
            }
            catch (ArgumentException)
            {
                // Die Stimme ist nicht mehr da – die bisherige tut es noch.
            }
        }

        public void Sag(string text)
        {
            try
            {
                // Queues the sentence behind any still playing and returns at once.
                _sprecher.SpeakAsync(text);
            }
            catch (InvalidOperationException)
            {
                // SAPI ist nicht bereit – dieser Satz entfällt.
            }
        }

        public void Schweig()
        {
            try
            {
                _sprecher.SpeakAsyncCancelAll();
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
                // Cancels the queued and running sentences before disposing, so no speech carries
                // on after the voice is released.
                _sprecher.SpeakAsyncCancelAll();
                _sprecher.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
