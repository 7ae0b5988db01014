namespace MibeNix.Contracts.Companies;

/// <summary>Wie eine Umfragefrage beantwortet wird.</summary>
public enum Umfragefrageart
{
    Sterne,
    Freitext,
}

/// <summary>Die Spalte, in die eine Freitext-Antwort eingeordnet ist.</summary>
public enum Umfrageeinordnung
{
    Neu,
    Lob,
    Wunsch,
    Fehler,
    Erledigt,
}

/// <summary>Wie gut eine Sternefrage abschneidet.</summary>
public enum Umfrageeinstufung
{
    Keine,
    Gut,
    GehtSo,
    Schwach,
}
