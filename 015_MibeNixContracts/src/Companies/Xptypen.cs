namespace MibeNix.Contracts.Companies;

/// <summary>Eine Xp-Freischaltung, wie sie im Xp-Stand steht.</summary>
/// <param name="Schluessel">Der Bezugsschluessel.</param>
/// <param name="Art">Die Art als Zahl.</param>
/// <param name="Grund">Was es ist.</param>
public sealed record Xpfreischaltung(string Schluessel, int Art, string Grund = "");

/// <summary>Der Aussehenwunsch des Nutzers; leere Felder lassen das Merkmal beim Alten.</summary>
/// <param name="Rahmen">Der Schluessel eines Aussehens, oder leer.</param>
/// <param name="Namensfarbe">Die Namensfarbe, oder leer.</param>
/// <param name="Akzentfarbe">Wie die vorige, oder leer.</param>
/// <param name="Symbol">Das Symbol, oder leer.</param>
/// <param name="Slogan">Der Slogan, oder leer.</param>
/// <param name="Stil">Der Stil, oder leer.</param>
public sealed record Aussehenwunsch(string Rahmen = "", string Namensfarbe = "", string Akzentfarbe = "", string Symbol = "", string Slogan = "", string Stil = "");

/// <summary>Ein Eintrag eines Nutzers auf einem Xp-Stand.</summary>
/// <param name="Zeitpunkt">Der Zeitpunkt des Eintrags.</param>
/// <param name="Quelle">Die Quelle als Zahl.</param>
/// <param name="Bezug">Die Bezugszahl.</param>
/// <param name="Xp">Die Xp des Eintrags.</param>
/// <param name="Grund">Der Eintragsgrund.</param>
/// <param name="Von">Der Einsender, oder leer.</param>
public sealed record Xpeintrag(System.DateTime Zeitpunkt, int Quelle, long Bezug, int Xp, string Grund, string Von = "")
{
    /// <summary>
    /// Computed on every read from Quelle rather than stored, so a copy made with a changed Quelle
    /// always shows the matching text. Because it has no backing field, it takes no part in the
    /// record's equality, hash code or deconstruction; two entries that differ only in how Xpregeln
    /// names their source still compare equal. It is included in the generated ToString output, so
    /// logging an entry calls Xpregeln.Quellenname.
    /// </summary>
    public string Quellentext => Xpregeln.Quellenname(this.Quelle);
}

/// <summary>Der Xp-Stand des aktiven Nutzers - oder Verfuegbar=False, wenn kein Nutzer aktiv ist.</summary>
/// <param name="IstBus">Im Raum ist ein Bus am Platz.</param>
/// <param name="DarfAendern">Ob der Nutzer den Stand aendern darf.</param>
/// <param name="Xp">Der Xp-Stand des Nutzers.</param>
/// <param name="Level">Das erreichte Level.</param>
/// <param name="HoechstesLevel">Das hoechste erreichbare Level.</param>
/// <param name="SchwelleLevel">Die Xp-Schwelle des erreichten Levels.</param>
/// <param name="SchwelleNaechstes">Die Mindest-Xp fuer das naechste Level.</param>
/// <param name="XpBisNaechstes">Die noch fehlenden Xp bis zum naechsten Level.</param>
/// <param name="Auswahl">Der Aussehenwunsch.</param>
/// <param name="Letzte">Die letzten Eintraege.</param>
/// <param name="Freischaltungen">Die Freischaltungen des Nutzers.</param>
/// <param name="Freigeschaltet">Die freigeschalteten Schluessel.</param>
/// <param name="Katalog">Die Freigaben des Katalogs.</param>
public sealed record Xpstand(
    bool Verfuegbar,
    bool IstBus,
    bool DarfAendern,
    long Xp,
    int Level,
    int HoechstesLevel,
    long SchwelleLevel,
    long SchwelleNaechstes,
    long XpBisNaechstes,
    Aussehenwunsch Auswahl,
    Xpeintrag[]? Letzte,
    Xpfreischaltung[]? Freischaltungen,
    string[]? Freigeschaltet,
    Xpbelohnung[]? Katalog);
