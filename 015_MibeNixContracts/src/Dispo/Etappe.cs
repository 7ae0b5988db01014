namespace MibeNix.Contracts.Dispo;

// Eine Etappe wie die Dispo sie ausgibt: der Anhaenger steht an einem Ort oder
// faehrt leer bzw. beladen von einem Ort zum naechsten
public sealed record Etappe(
    int Id, int Nummer, Etappenart Art, string Von, string Nach,
    decimal Tonnen, bool Erledigt, string VonFirma = "", string NachFirma = "",
    int? Km = null, string Vermerk = "",
    int FahrerId = 0, string Fahrer = "",
    bool KmGeschaetzt = false, long Kettenstelle = 0,
    bool Faehrt = false)
{
    /// <summary>
    /// Only the two empty trip kinds count; Standort is neither empty trip nor loaded, so both
    /// flags are false for it.
    /// </summary>
    public bool Leerfahrt => Art is Etappenart.LeerHin or Etappenart.LeerZurueck;
    public bool Beladen => Art == Etappenart.Beladen;

    // Der Ort der Etappe nach Disporegeln.Ort, einmal hier gerechnet
    public string VonOrt => Disporegeln.Ort(Von, VonFirma);
    /// <summary>
    /// Falls back through Disporegeln.Ort with the company, so Text and Halt show the same place as
    /// callers of NachOrt.
    /// </summary>
    public string NachOrt => Disporegeln.Ort(Nach, NachFirma);

    // Die Benennung der Etappe, einmal hier, damit sie nicht bei jedem Aufrufer
    // neu geraten wird
    public string Titel => Art switch
    {
        Etappenart.Standort => "Anhänger",
        Etappenart.LeerHin => "Leer zum Start",
        Etappenart.Beladen => $"Fahrt {Nummer}",
        _ => "Leer zurück",
    };

    // Der Tourentext: eine Zeile die Ort an Ort fuegt
    public string Text => Art switch
    {
        Etappenart.Standort => Von.Length > 0 ? "steht in " + VonOrt : "Standort unbekannt",
        Etappenart.Beladen => $"{VonOrt} → {NachOrt}, {Tonnen:N1} t",
        _ => VonOrt + " → " + NachOrt + ", leer",
    };

    // Der spaltenschmale Ausdruck derselben Aussage: Halt, Ziel und Tonnage
    public string Halt => Art switch
    {
        Etappenart.Standort => Von.Length > 0 ? VonOrt : Anzeigetext.Text("Standort unbekannt"),
        Etappenart.Beladen => Anzeigetext.Text("Voll {0:N1} t nach {1}", Tonnen, NachOrt),
        _ => Anzeigetext.Text("Leer nach {0}", NachOrt),
    };

    /// <summary>
    /// Km null yields an empty string, not "0 km"; a set KmGeschaetzt marks the distance as
    /// approximate with "ca.", e.g. 1234 estimated shows as "ca. 1,234 km" under an English
    /// culture.
    /// </summary>
    public string Kmtext => Km is { } k
        ? (KmGeschaetzt ? Anzeigetext.Text("ca. {0:N0} km", k) : Anzeigetext.Text("{0:N0} km", k))
        : "";

    /// <summary>
    /// An empty Vermerk counts as no note; the default is the empty string, never null.
    /// </summary>
    public bool HatVermerk => Vermerk.Length > 0;
}
