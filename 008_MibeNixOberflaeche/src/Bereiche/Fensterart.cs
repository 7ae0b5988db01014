namespace MibeNix.Oberflaeche.Bereiche;

/// <summary>Die Fenster, die ein Bereich über Seitenmeldung.MeldeFenster meldet.</summary>
public enum Fensterart
{
    Adminpanel,
    Umfrage,
    Ankuendigung,
    Speditionsxp,
}
