namespace MibeNix.Oberflaeche.Bereiche;

/// <summary>Die Seiten vor der Hülle: Anmeldung, Einrichtung, Speditionswahl.</summary>
public enum Zugang
{
    Anmeldung,
    Einrichtung,
    Speditionswahl,
}
