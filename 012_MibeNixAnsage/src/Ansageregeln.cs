using MibeNix.Services;

namespace MibeNix.Ansage
{
    /// <summary>
    /// Die Regeln des Ansagers aus den Einstellungen; die Sprache ist die gewählte Sprache der App.
    /// </summary>
    public sealed class Ansageregeln : IAnsageregeln
    {
        private readonly Einstellungen _einstellungen;

        public Ansageregeln(Einstellungen einstellungen) => _einstellungen = einstellungen;

        public bool An => _einstellungen.AnsagenAn;
        public string Sprache => Uebersetzung.Aktuell;
        public Ansagestimme Stimme => (Ansagestimme)_einstellungen.Ansagestimmenummer;
        public int Lautstaerke => _einstellungen.Ansagelautstaerke;
    }
}
