namespace MibeNix.Contracts.Companies;

/// <summary>Der Bereich des Adminprotokolls, nach den Tabellen.</summary>
public enum Protokollbereich
{
    Alle,
    Fahrten,
    Benutzer,
    Speditionen,
    Fuhrpark,
    Antraege,
    Ankuendigungen,
    Umfragen,
    Betrieb,
    Funktionen,
    Updates,
    BetaTester,
    Fehlerberichte,
}

/// <summary>Wie weit das Adminprotokoll zurückreicht.</summary>
public enum Protokollzeitraum
{
    Alles,
    Heute,
    Woche,
    Monat,
}

/// <summary>Was ein Protokolleintrag öffnen kann.</summary>
public enum Protokollziel
{
    Nichts,
    Benutzer,
    Fahrt,
    Spedition,

    Person = Benutzer,
}
