/*
 * Turns each sentence into audio with the Windows Runtime SpeechSynthesizer and plays the stream
 * through its own Tonspieler. The Tonspieler therefore handles the queue, the volume, Schweig and
 * the failure count behind Taugt. The synthesizer itself always renders at full volume. Sag starts
 * the work and returns without waiting for synthesis or playback.
 */
using System;
using System.Threading.Tasks;
using Windows.Media.SpeechSynthesis;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Die Sprachausgabe der Windows-Laufzeit: der Satz wird zu einem Tonstrom erzeugt und
    /// über den Tonspieler abgespielt.
    /// </summary>
    public sealed class Naturstimme : IStimme
    {
        private readonly SpeechSynthesizer _sprecher;
        private readonly Tonspieler _spieler = new();
        private bool _weg;
        /// <summary>
        /// Session volume in percent. It is stored here for the getter and passed only to the
        /// player, not to the synthesizer.
        /// </summary>
        private int _lautstaerke = 85;

        public Naturstimme()
        {
            _sprecher = new SpeechSynthesizer();
            _sprecher.Options.SpeakingRate = Stimmenwahl.Sprechtempo;
            // Fixed at maximum so that the player's volume alone sets the loudness heard.
            _sprecher.Options.AudioVolume = 1.0;
            _sprecher.Options.AppendedSilence = SpeechAppendedSilence.Min;
            _sprecher.Options.PunctuationSilence = SpeechPunctuationSilence.Min;
        }

        /// <summary>Taugt, solange der Mediaspieler taugt.</summary>
        public bool Taugt => _spieler.Taugt;

        public Ansagestimme Stimme { get; set; }

        /// <summary>Die Lautstärke des Mediaspielers.</summary>
        public int Lautstaerke
        {
            get => _lautstaerke;
            set
            {
                _lautstaerke = value;
                _spieler.SetzeLautstaerke(value);
            }
        }

        public void Waehle(string sprache)
        {
            // Picks the voice by language first, then by the preferred-voice order. A null result
            // keeps the voice already set.
            VoiceInformation stimme = Stimmenwahl.Waehle(
                SpeechSynthesizer.AllVoices, s => s.DisplayName, s => s.Language, sprache);
            if (stimme != null)
            {
                _sprecher.Voice = stimme;
            }
        }

        public void Sag(string text) => SagAsync(text);

        private async Task SagAsync(string text)
        {
            if (_weg)
            {
                return;
            }

            using SpeechSynthesisStream strom = await _sprecher.SynthesizeTextToStreamAsync(text);
            // Passes the stream's own ContentType so the player can decode whatever format the
            // synthesizer produced.
            await _spieler.SpieleAsync(strom, strom.ContentType);
        }

        public void Schweig()
        {
            _spieler.Schweig();
        }

        public void Dispose()
        {
            if (_weg)
            {
                return;
            }

            _weg = true;
            _spieler.Dispose();
            try
            {
                _sprecher.Dispose();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
