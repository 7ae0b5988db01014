namespace MibeNix.Oberflaeche.Handy;

/// <summary>Was das Handy gerade zeigt; Startet gilt, bis die Anmeldung entschieden ist.</summary>
public enum Handyzustand
{
    Startet,
    Anmeldung,
    Angemeldet,
    NichtFrei,
    KeineVerbindung,
    KommtBald,
}

/// <summary>Schritt der Anmeldung mit Apple.</summary>
public enum Anmeldeschritt
{
    Willkommen,
    Code,
    AppleUnbekannt,
}

/// <summary>Die Seiten des Handys; GeheZu nimmt ihre Namen.</summary>
public enum Handyreiter
{
    Unterwegs,
    Bewerbungen,
    Dispo,
    Mitglieder,
    Finanzen,
    Werkstatt,
    Karte,
    Abrechnen,
    Postfach,
    Statistik,
    Ziele,
    Jobagentur,
    Support,
    Firma,
    Sprache,
}
