using System;

namespace MibeNix.Contracts.Companies
{
    /// <summary>
    /// Was eine offene Partnerschaft hält, so wie sie auf der Seite steht: wer die andere Hälfte ist,
    /// seit wann, welcher Anteil vereinbart ist, welcher Vorschlag offen ist und wie man einander sieht.
    /// </summary>
    public sealed record Partnerzeile(
        int Id,
        int SpeditionId,
        string Name,
        string Tag,
        int Mitglieder,
        DateTime Seit,
        bool KarteEigeneFrei = false,
        bool KartePartnerFrei = false,
        string? LogoUrl = null,
        int AnteilProzent = 0,
        int VorschlagProzent = 0,
        bool VorschlagVonUns = false)
    {
        /// <summary>Sehen die beiden sich gegenseitig? Beide Einwilligungen stehen.</summary>
        public bool KarteBeideFrei => KarteEigeneFrei && KartePartnerFrei;

        /// <summary>
        /// Steht ein Anteil zwischen den beiden, 0 heißt keiner.
        /// </summary>
        public bool HatAnteil => AnteilProzent > 0;

        /// <summary>Liegt ein Vorschlag auf dem Tisch, von uns an den Partner oder andersherum?</summary>
        public bool HatVorschlag => VorschlagProzent > 0;

        /// <summary>
        /// Vorschlagen geht nur, solange kein Vorschlag offen ist.
        /// </summary>
        public bool KannVorschlagen => !HatVorschlag;

        /// <summary>
        /// Der Vorschlag ist von der anderen Seite da, also wird nicht zurückgezogen,
        /// sondern beantwortet.
        /// </summary>
        public bool KannAntworten => HatVorschlag && !VorschlagVonUns;

        /// <summary>
        /// Der Vorschlag ist von uns und der Partner hat noch nicht geantwortet, also kann er zurückgezogen werden.
        /// </summary>
        public bool KannVorschlagZurueckziehen => HatVorschlag && VorschlagVonUns;

        /// <summary>
        /// Der Anteil in klaren Worten.
        /// </summary>
        public string Anteiltext => HatAnteil
            ? Anzeigetext.Text("Vereinbart sind {0} %. Beide geben diesen Satz vom Netto jeder Fahrt ab.", AnteilProzent)
            : Anzeigetext.Text("Es ist kein Anteil vereinbart.");

        /// <summary>Der Vorschlag in klaren Worten, von wem und über wieviel.</summary>
        public string Vorschlagtext => HatVorschlag
            ? (VorschlagVonUns
                ? Anzeigetext.Text("Ihr habt {0} % vorgeschlagen. Die Antwort steht noch aus.", VorschlagProzent)
                : Anzeigetext.Text("{0} schlägt {1} % vor.", Name, VorschlagProzent))
            : "";

        /// <summary>Was die Einwilligungen gerade sichtbar machen.</summary>
        public string Kartentext => KarteBeideFrei
            ? Anzeigetext.Text("Ihr seht euch gegenseitig auf der Karte.")
            : KarteEigeneFrei
                ? Anzeigetext.Text("Ihr habt zugestimmt. Sobald der Partner auch zustimmt, seht ihr euch auf der Karte.")
                : KartePartnerFrei
                    ? Anzeigetext.Text("Der Partner hat zugestimmt. Stimmt ihr auch zu, seht ihr euch auf der Karte.")
                    : Anzeigetext.Text("Ihr seht euch nicht auf der Karte.");
    }

    /// <summary>
    /// Die eigene Einwilligung, auf der Karte für den Partner sichtbar zu sein.
    /// </summary>
    public sealed record Kartenfreigabe(bool Frei);
}
