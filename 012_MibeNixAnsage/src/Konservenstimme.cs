using System.Threading.Tasks;
using WStreams = Windows.Storage.Streams;
using WRS = System.IO.WindowsRuntimeStreamExtensions;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Spielt mitgelieferte Ansagen ab: jeder Satz liegt als Dose im Programm. Fehlt die Dose –
    /// ein Satz, den es in der Liste nicht gibt –, geht der Befehl an die ergänzende Stimme
    /// weiter; eine Ansage ohne Datei spricht immer etwas.
    /// </summary>
    public sealed class Konservenstimme : IStimme
    {
        /// <summary>Alle Dosen sind MP3.</summary>
        private const string Tonart = "audio/mpeg";

        private readonly IStimme _ruecklage;
        private readonly Tonspieler _spieler = new();
        private bool _weg;

        public Konservenstimme(IStimme ruecklage)
        {
            _ruecklage = ruecklage;
        }

        /// <summary>Taugt, solange der Mediaspieler und die ergänzende Stimme taugen.</summary>
        public bool Taugt => _spieler.Taugt && _ruecklage.Taugt;

        public Ansagestimme Stimme { get; set; }

        public int Lautstaerke
        {
            // The fallback holds the current volume; the media player only receives it.
            get => _ruecklage.Lautstaerke;
            set
            {
                _ruecklage.Lautstaerke = value;
                _spieler.SetzeLautstaerke(value);
            }
        }

        public void Waehle(string sprache) => _ruecklage.Waehle(sprache);

        public void Sag(string text)
        {
            System.IO.Stream dose = Ansagearchiv.Oeffne(text, Stimme);
            if (dose == null)
            {
                // Keine mitgelieferte Dose, die zum Wortlaut passt: die ergänzende Stimme
                // spricht.
                _ruecklage.Sag(text);
                return;
            }

            // Fire and forget: the caller does not wait for playback, and exceptions in copying
            // the clip are not observed.
            _ = SpieleAsync(dose);
        }

        private async Task SpieleAsync(System.IO.Stream dose)
        {
            using (dose)
            {
                // Die Dose wird ganz in den Arbeitsspeicher geladen.
                System.IO.MemoryStream speicher = new();
                // Copied to memory because the media player needs a seekable random-access stream;
                // the resource stream is disposed when playback ends.
                await dose.CopyToAsync(speicher);
                speicher.Position = 0;

                using WStreams.IRandomAccessStream strom = WRS.AsRandomAccessStream(speicher);
                await _spieler.SpieleAsync(strom, Tonart);
            }
        }

        public void Schweig()
        {
            _spieler.Schweig();
            // Both are silenced, since the current sentence may be playing through either one.
            _ruecklage.Schweig();
        }

        public void Dispose()
        {
            if (_weg)
            {
                return;
            }

            _weg = true;
            _spieler.Dispose();
            _ruecklage.Dispose();
        }
    }
}
