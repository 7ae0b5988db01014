namespace MibeNix.Oberflaeche.Bereiche;

/// <summary>Die Seiten vor dem Bereich: Anmeldung, Einrichtung und Speditionswahl.</summary>
public enum Zugang { Anmeldung, Einrichtung, Speditionswahl }

/// <summary>Die Fenster, die sich die Bereiche in die Sammlung melden.</summary>
public enum Fensterart { Adminpanel, Umfrage, Ankuendigung, Speditionsxp }
