using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Eintrag in einer Auswahlliste: der Wert und sein Name.
/// </summary>
public sealed record Protokollwahl<T>(T Wert, string Name);

/// <summary>
/// Ein Eintrag im Diff-Log. Genau eine Zeile für genau einen geänderten Wert.
/// Vorher und Nachher als Text, egal ob der Wert vorher schon Text, eine Zahl
/// oder ein reines Ja/Nein war.
/// </summary>
public sealed class Protokolleintrag
{
    public int Id { get; init; }
    public int UserId { get; init; }
    public string? Wer { get; init; }

    public string Tabelle { get; init; } = "";
    public int EintragId { get; init; }

    // Genau wie der Spaltenname in der Datenbank. Den deutschen Namen gibt es
    // aus <see cref="Protokollregeln.Feldname"/>, so wird nichts in der
    // Datenbank übersetzt.
    public string Spalte { get; init; } = "";
    public string? Vorher { get; init; }
    public string? Nachher { get; init; }
    public DateTime Zeitpunkt { get; init; }

    // Das, was die Änderung an diesen Eintrag geknüpft hat. Der Name steht
    // fest in der Tabelle, so bleibt er auch dann sichtbar, wenn der Eintrag
    // danach wegfällt. Die Nummer zeigt auf den betroffenen Nutzer.
    public string? Zielname { get; init; }
    public int? ZielUserId { get; init; }

    /// <summary>Der Bereich nach dem Namen der Tabelle.</summary>
    public Protokollbereich Bereich => Protokollregeln.Bereich(Tabelle);

    /// <summary>
    /// Der Name des Bereichs; ohne bekannten Bereich die Tabelle selbst.
    /// </summary>
    public string Bereichname =>
        Bereich == Protokollbereich.Alle ? Tabelle : Protokollregeln.Name(Bereich);

    public string Feldname => Protokollregeln.Feldname(Spalte);

    /// <summary>
    /// For trips and carrier companies the target is the changed row itself. In all other tables it
    /// is the affected user, and only when ZielUserId is above zero.
    /// </summary>
    public Protokollziel Ziel => Tabelle switch
    {
        "Jobs" => Protokollziel.Fahrt,
        "Companies" or "ApiZugaenge" => Protokollziel.Spedition,
        _ => ZielUserId is > 0 ? Protokollziel.Benutzer : Protokollziel.Nichts,
    };

    public bool HatZiel => Ziel != Protokollziel.Nichts;

    public string Zielknopf => Ziel switch
    {
        Protokollziel.Benutzer => "Benutzer öffnen",
        Protokollziel.Fahrt => "Fahrt öffnen",
        Protokollziel.Spedition => "Spedition öffnen",
        _ => "",
    };

    /// <summary>Die Nummer, die auf die Seite des Ziels zeigt.</summary>
    public int Zielnummer => Ziel == Protokollziel.Benutzer ? ZielUserId ?? 0 : EintragId;

    /// <summary>Das Ziel beim Namen genannt.</summary>
    public string Zieltext => Tabelle switch
    {
        "Jobs" => Zielname is { Length: > 0 } ? $"Fahrt {EintragId} von {Zielname}" : $"Fahrt {EintragId}",
        "Clientfehler" => Zielname is { Length: > 0 } ? $"Bericht {EintragId} von {Zielname}" : $"Bericht {EintragId}",
        _ => Zielname ?? "",
    };

    /// <summary>Wo die Änderung stand, mit dem, was daran geändert wurde.</summary>
    public string Kopf => Zieltext.Length > 0 ? $"{Bereichname} · {Zieltext}" : Bereichname;

    // Der Fahrtenstatus und die Systemrolle stehen als Zahl in der Datenbank.
    // Im Protokoll soll der Name davon stehen.
    string Wert(string? wert) => Spalte switch
    {
        "Status" when Tabelle == "Jobs" && int.TryParse(wert, out var zustand) =>
            Fahrtenregeln.Zustandsname(zustand),
        "SystemRole" when int.TryParse(wert, out var rolle) =>
            Systemrollen.Name((Systemrolle)rolle),
        _ => wert ?? "",
    };

    /// <summary>
    /// A null or empty Vorher counts as a newly set value and shows only the new one. Example:
    /// "Strecke in km: 512".
    /// </summary>
    public string Aenderung =>
        Vorher is { Length: > 0 } ? $"{Feldname}: {Wert(Vorher)} → {Wert(Nachher)}" : $"{Feldname}: {Wert(Nachher)}";

    /// <summary>Wer und wann, als eine Reihe unter der Neuerung.</summary>
    public string Unterzeile =>
        $"{(Wer is { Length: > 0 } ? Wer : "System")}, {DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}";
}

/// <summary>Eine Person im Protokoll.</summary>
public sealed class Protokollperson
{
    public int UserId { get; init; }
    public string Name { get; init; } = "";
}

public sealed class Protokollseite
{
    public IReadOnlyList<Protokolleintrag> Eintraege { get; init; } = Array.Empty<Protokolleintrag>();

    // Die Nennliste für die Namen.
    public IReadOnlyList<Protokollperson> Personen { get; init; } = Array.Empty<Protokollperson>();
    public bool MehrDa { get; init; }
}

public static class Protokollregeln
{
    // Eine Seite. Das Panel blättert nicht, es bittet höchstens um mehr.
    public const int Seitengroesse = 100;

    public const int Suchlaenge = 60;

    static readonly (Protokollbereich Bereich, string Name, string[] Tabellen)[] Bereiche =
    {
        (Protokollbereich.Alle, "Alle Bereiche", Array.Empty<string>()),
        (Protokollbereich.Fahrten, "Fahrten", new[] { "Jobs" }),
        (Protokollbereich.Benutzer, "Benutzer", new[] { "Users" }),
        (Protokollbereich.Speditionen, "Speditionen", new[] { "Companies", "ApiZugaenge" }),
        (Protokollbereich.Fuhrpark, "Fuhrpark",
            new[] { "NiederlassungTrucks", "NiederlassungTrailers" }),
        (Protokollbereich.Antraege, "Anträge", new[] { "Namensantraege" }),
        (Protokollbereich.Ankuendigungen, "Ankündigungen", new[] { "Ankuendigungen" }),
        (Protokollbereich.Umfragen, "Umfragen", new[] { "Umfragen" }),
        (Protokollbereich.Betrieb, "Betrieb", new[] { "Systemeinstellungen", "Steamsperren", "Namensfilter" }),
        (Protokollbereich.Funktionen, "Funktionen", new[] { "Funktionen" }),
        (Protokollbereich.Updates, "Updates", new[] { "Updates" }),
        (Protokollbereich.BetaTester, "Beta Tester", new[] { "BetatesterEinstellungen" }),
        (Protokollbereich.Fehlerberichte, "Fehlerberichte", new[] { "Clientfehler" }),
    };

    /// <summary>
    /// For an unknown area the default tuple has null Tabellen, so the result is an empty list
    /// rather than null. Alle also has no tables of its own.
    /// </summary>
    public static IReadOnlyList<string> Tabellen(Protokollbereich bereich) =>
        Bereiche.FirstOrDefault(eintrag => eintrag.Bereich == bereich).Tabellen ?? Array.Empty<string>();

    /// <summary>
    /// The Alle entry has no tables, so it never matches a table name directly.
    /// </summary>
    public static Protokollbereich Bereich(string tabelle) =>
        Bereiche.FirstOrDefault(eintrag => eintrag.Tabellen.Contains(tabelle)).Bereich;

    /// <summary>
    /// An unknown area gives an empty name.
    /// </summary>
    public static string Name(Protokollbereich bereich) =>
        Bereiche.FirstOrDefault(eintrag => eintrag.Bereich == bereich).Name ?? "";

    /// <summary>Von wann an ein Zeitraum reicht; keiner heißt gar keine Grenze.</summary>
    public static DateTime? Seit(Protokollzeitraum zeitraum, DateTime jetzt) => zeitraum switch
    {
        Protokollzeitraum.Heute => jetzt.AddDays(-1),
        Protokollzeitraum.Woche => jetzt.AddDays(-7),
        Protokollzeitraum.Monat => jetzt.AddDays(-30),
        _ => null,
    };

    /// <summary>
    /// Der deutsche Name der Spalte. Nur für den Satz in der Liste, nicht in
    /// der Datenbank, also kann ein Tippfehler hier nichts kaputtmachen.
    /// </summary>
    public static string Feldname(string spalte) => spalte switch
    {
        "Status" => "Zustand",
        "ActualDistanceKm" => "Strecke in km",
        "TrailerDamagePercent" => "Anhängerschaden in Prozent",
        "MaxSpeedKmh" => "Höchstgeschwindigkeit",
        "Korrekturgrund" => "Begründung",
        "Fahrzeugkilometer" => "Kilometer am Fahrzeug",
        "Papierkorb" => "Papierkorb",
        "Zielbeitrag" => "Beitrag zum Ziel",
        "SystemRole" => "Systemrolle",
        "RoleId" => "Rolle in der Spedition",
        "DisplayName" => "Name",
        "BetaTesterStatus" => "Beta-Tester",
        "BetaTesterLoeschung" => "Beta-Tester entfernt",
        "Description" => "Beschreibung",
        "Tag" => "Kürzel",
        "Locked" => "Gesperrt",
        "LicensePlate" => "Kennzeichen",
        "InWerkstattSeit" => "Werkstatt",
        "AssignedUserId" => "Zugewiesen an",
        "TotalKm" => "Kilometerstand",
        "Gefixt" => "Erledigt",
        _ => spalte,
    };

    /// <summary>Die Bereiche zur Auswahl, jeweils mit Namen.</summary>
    public static IReadOnlyList<Protokollwahl<Protokollbereich>> Bereichswahl { get; } =
        Bereiche.Select(eintrag => new Protokollwahl<Protokollbereich>(eintrag.Bereich, eintrag.Name)).ToList();

    /// <summary>
    /// The menu order is fixed here. Alles comes first and maps to no limit in Seit.
    /// </summary>
    public static IReadOnlyList<Protokollwahl<Protokollzeitraum>> Zeitraumwahl { get; } = new[]
    {
        new Protokollwahl<Protokollzeitraum>(Protokollzeitraum.Alles, "Ganze Zeit"),
        new Protokollwahl<Protokollzeitraum>(Protokollzeitraum.Heute, "Letzte 24 Stunden"),
        new Protokollwahl<Protokollzeitraum>(Protokollzeitraum.Woche, "Letzte 7 Tage"),
        new Protokollwahl<Protokollzeitraum>(Protokollzeitraum.Monat, "Letzte 30 Tage"),
    };
}
