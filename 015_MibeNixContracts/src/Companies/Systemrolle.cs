namespace MibeNix.Contracts.Companies;

/// <summary>
/// Die Stufe im Team von MibeNix, als Zahl in der Datenbank. Die Werte steigen mit dem Rang;
/// die Namen aus älteren Ansichten stehen als zweiter Name auf der Stufe, die sie meinen.
/// </summary>
public enum Systemrolle
{
    Keine = 0,
    Supporter = 1,
    Moderator = 2,
    Superadmin = 3,
    Supervisor = 4,

    Keiner = Keine,
    None = Keine,
    Aus = Keine,
    Nutzer = Keine,
    Benutzer = Keine,
    Spieler = Keine,
    Mitspieler = Keine,
    Personal = Keine,

    Angestellter = Supporter,
    Helfer = Supporter,
    Unterstuetzer = Supporter,
    Junior = Supporter,
    Bot = Supporter,
    Leser = Supporter,
    CreativeTeam = Supporter,
    Teammitglied2 = Supporter,

    Verwalter = Moderator,
    Gehilfe = Moderator,
    Betreuer = Moderator,
    Mitarbeiter = Moderator,
    Bearbeiter = Moderator,
    Dispatcher = Moderator,
    Disposition = Moderator,

    Alleinverwalter = Superadmin,
    Admin = Superadmin,
    Leitung = Superadmin,
    Verwaltung = Superadmin,
    Vorstand = Superadmin,
    CoGruender = Superadmin,
    Mitnahmeleiter = Superadmin,

    Inhaber = Supervisor,
    Gruender = Supervisor,
}
