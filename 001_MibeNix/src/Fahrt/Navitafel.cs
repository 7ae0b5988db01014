namespace MibeNix.Fahrt;

/// <summary>
/// Die fertig aufbereitete Anzeigetafel des Navis.
/// </summary>
/// <param name="Art">Art des nächsten Manövers.</param>
/// <param name="Pfeil">Pfeil für das nächste Manöver.</param>
/// <param name="Weite">Entfernung bis zum nächsten Manöver.</param>
/// <param name="Text">Beschreibung des nächsten Manövers.</param>
/// <param name="Danach">Das Manöver danach.</param>
/// <param name="Tempo">Aktuelle Geschwindigkeit.</param>
/// <param name="Limit">Aktuelle Geschwindigkeitsbegrenzung.</param>
/// <param name="Ziel">Das Ziel.</param>
/// <param name="Ankunft">Die voraussichtliche Ankunft.</param>
/// <param name="Echt">Die Ankunft in echter Zeit.</param>
public sealed record Navitafel(
    string Art,
    string Pfeil,
    string Weite,
    string Text,
    string Danach,
    int Tempo,
    int Limit,
    string Ziel,
    string Ankunft,
    string Echt);
