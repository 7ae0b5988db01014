namespace MibeNix.Contracts.Companies;

/// <summary>Der deutsche Name einer Tabelle und was sie enthält.</summary>
public sealed record Tabellenname(string Name, string Erklaerung);

/// <summary>Die deutschen Namen der Datenbank: Welche Tabelle heißt wie, welche Spalte, was bedeutet ein Wert. Die Anzeige hat nichts davon geschrieben, das macht hier einmal die Tafel.</summary>
public static class Datenbanknamen
{
    /// <summary>Der deutsche Name und was die Tabelle enthält; eine Tabelle, die die Tafel nicht kennt, behält ihren Namen.</summary>
    public static Tabellenname Tabelle(string name) => Tabellen.TryGetValue(name, out var bekannt)
        ? bekannt
        : new Tabellenname(name, "");

    /// <summary>Der deutsche Name einer Spalte.</summary>
    public static string Spalte(string name) => Spalten.TryGetValue(name, out var bekannt) ? bekannt : name;

    /// <summary>Kennt die Tafel diese Tabelle?</summary>
    public static bool KenntTabelle(string name) => Tabellen.ContainsKey(name);

    /// <summary>Kennt die Tafel diese Spalte?</summary>
    public static bool KenntSpalte(string name) => Spalten.ContainsKey(name);

    /// <summary>
    /// Lookups ignore case, so "users" and "USERS" both find the Users entry. Table names missing
    /// here still work everywhere: Tabelle returns the raw name with an empty explanation, and
    /// KenntTabelle reports false. Adding a table only needs a new entry here; each key must appear
    /// once, since a duplicate key in this initializer throws when the class is first used.
    /// </summary>
    private static readonly Dictionary<string, Tabellenname> Tabellen = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Users"] = new("Benutzer", "Alle Konten mit Name, Spedition und Systemrolle"),
        ["Companies"] = new("Speditionen", "Alle Speditionen mit Name, Kürzel und Inhaber"),
        ["Roles"] = new("Rollen und Rechte", "Die Rollen der Speditionen und was sie dürfen"),
        ["Jobs"] = new("Aufträge", "Alle gefahrenen Touren mit Strecke, Erlös und Schaden"),
        ["CompanyApplications"] = new("Bewerbungen", "Bewerbungen auf eine Spedition"),
        ["CompanyPartnerships"] = new("Partnerschaften", "Zusammenarbeit zwischen Speditionen"),
        ["Niederlassungen"] = new("Niederlassungen", "Standorte der Speditionen"),
    };

    private static readonly Dictionary<string, string> Spalten = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Id"] = "Nummer",
        ["UserId"] = "Benutzer",
        ["CompanyId"] = "Spedition",
        ["RoleId"] = "Rolle",
        ["OwnerId"] = "Inhaber",
        ["NiederlassungId"] = "Niederlassung",
        ["Name"] = "Name",
        ["DisplayName"] = "Anzeigename",
        ["CustomName"] = "Eigener Name",
        ["Description"] = "Beschreibung",
        ["Tag"] = "Kürzel",
        ["Color"] = "Farbe",
        ["AvatarUrl"] = "Bild",
        ["ImageUrl"] = "Bild",
        ["SteamId"] = "Steam-Kennung",
        ["Language"] = "Sprache",
        ["TtsEnabled"] = "Sprachansage an",
        ["Iban"] = "IBAN",
        ["SystemRole"] = "Systemrolle",
        ["CreatedAt"] = "Angelegt am",
        ["LastLoginAt"] = "Zuletzt angemeldet",
        ["OnboardedAt"] = "Willkommen erledigt",
        ["TermsAcceptedAt"] = "Regeln angenommen",
        ["TermsVersion"] = "Fassung der Regeln",
        ["TelegramChatId"] = "Telegram-Kennung",
        ["MemberCount"] = "Mitglieder",
        ["Permissions"] = "Rechte",
        ["IsOwnerRole"] = "Inhaberrolle",
        ["SortOrder"] = "Reihenfolge",
        ["GrossSalary"] = "Bruttolohn",
        ["ShowInApplications"] = "Nimmt Bewerbungen an",
        ["CargoName"] = "Fracht",
        ["SourceCity"] = "Startstadt",
        ["DestinationCity"] = "Zielstadt",
        ["SourceCompany"] = "Startfirma",
        ["DestinationCompany"] = "Zielfirma",
        ["PlannedDistanceKm"] = "Geplante Strecke in km",
        ["ActualDistanceKm"] = "Gefahrene Strecke in km",
        ["GrossIncome"] = "Erlös",
        ["RentalDeduction"] = "Miete",
        ["FuelCost"] = "Spritkosten",
        ["TollCost"] = "Maut",
        ["CargoMassKg"] = "Gewicht in kg",
        ["CargoDamagePercent"] = "Frachtschaden in Prozent",
        ["TrailerDamagePercent"] = "Anhängerschaden in Prozent",
        ["MaxSpeedKmh"] = "Höchsttempo",
        ["FuelUsedLiters"] = "Getankte Liter",
        ["RefuelCount"] = "Tankstopps",
        ["TruckBrand"] = "LKW-Marke",
        ["TruckName"] = "LKW-Modell",
        ["TruckMode"] = "Art des LKW",
        ["OwnTrailer"] = "Eigener Auflieger",
        ["Status"] = "Zustand",
        ["IsSettled"] = "Abgerechnet",
        ["IsPaused"] = "Pausiert",
        ["StartedAt"] = "Gestartet am",
        ["FinishedAt"] = "Beendet am",
        ["SettledAt"] = "Abgerechnet am",
        ["SettledByUserId"] = "Abgerechnet von",
        ["Game"] = "Spiel",
        ["Message"] = "Nachricht",
        ["State"] = "Zustand",
        ["FromCompanyId"] = "Von Spedition",
        ["ToCompanyId"] = "An Spedition",
        ["RequestedByUserId"] = "Angefragt von",
        ["DecidedByUserId"] = "Entschieden von",
        ["DecidedAt"] = "Entschieden am",
        ["CityName"] = "Stadt",
        ["CompanyName"] = "Firma",
        ["SlotCount"] = "Stellplätze für LKW",
        ["TrailerSlots"] = "Stellplätze für Anhänger",
        ["MaintSlots"] = "Werkstattplätze",
        ["PurchasedAt"] = "Gekauft am",
        ["LicensePlate"] = "Kennzeichen",
        ["TotalKm"] = "Kilometerstand",
        ["CurrentCity"] = "Steht in",
        ["AssignedUserId"] = "Zugewiesen an",
        ["AssignedToUserId"] = "Zugewiesen an",
    };
}

/// <summary>Eine Tabelle der Datenbank mit ihrem Umfang.</summary>
public sealed class Tabellenzeile
{
    /// <summary>Der richtige Name der Tabelle in der Datenbank.</summary>
    public string Name { get; init; } = "";

    /// <summary>Wie die Tabelle heißt.</summary>
    public string Anzeigename => Datenbanknamen.Tabelle(Name).Name;

    /// <summary>Was die Tabelle enthält.</summary>
    public string Erklaerung => Datenbanknamen.Tabelle(Name).Erklaerung;

    /// <summary>Wie viele Zeilen sie enthält.</summary>
    public long Zeilen { get; init; }

    /// <summary>Wie viel Platz die Tabelle belegt, in Bytes.</summary>
    public long Bytes { get; init; }

    /// <summary>Die Zeile, so wie sie gezeigt wird.</summary>
    public string Zeile => $"{Zeilen:N0} Zeilen · {Datenbankregeln.Groessentext(Bytes)} · {Name}";
}

/// <summary>Der Blick aufs Ganze: wie groß die Datenbank ist und welche Tabellen sie hat.</summary>
public sealed class Datenbankueberblick
{
    /// <summary>Die Tabellen.</summary>
    public IReadOnlyList<Tabellenzeile> Tabellen { get; init; } = [];

    /// <summary>Wie viel Platz die ganze Datenbank belegt, in Bytes.</summary>
    public long GesamtBytes { get; init; }

    /// <summary>Wie viele Tabellen es gibt.</summary>
    public int Tabellenzahl { get; init; }

    /// <summary>Der Gesamtumfang, so wie er gezeigt wird.</summary>
    public string Gesamttext => $"{Datenbankregeln.Groessentext(GesamtBytes)} in {Tabellenzahl} Tabellen";
}

/// <summary>Was zu sehen ist, wenn eine Tabelle aufgeschlagen wird.</summary>
public sealed record Datenblatt(
    string Tabelle,                        // der richtige Name
    IReadOnlyList<Spalte> Spalten,         // die Spalten
    IReadOnlyList<IReadOnlyList<string>> Zeilen, // je Spalte genau ein Text, fertig zum Schreiben
    long Gesamt,                           // wie viele Zeilen es gäbe
    int Seite,                             // die wievielte Scheibe
    int Seitengroesse);                    // wie viele auf einmal

/// <summary>Eine Spalte, mit ihrem deutschen Namen.</summary>
public sealed class Spalte
{
    /// <summary>Der richtige Name der Spalte.</summary>
    public string Name { get; init; } = "";

    /// <summary>Der Datentyp der Datenbank.</summary>
    public string Typ { get; init; } = "";

    /// <summary>Ob es der Schlüssel der Zeile ist.</summary>
    public bool Schluessel { get; init; }

    /// <summary>Ob ihr Inhalt nie ganz angezeigt, sondern immer versteckt bleibt.</summary>
    public bool Geheim { get; init; }
}

/// <summary>Eine Zeile des Blattes: die Stelle in der Tabelle und was in den Spalten steht.</summary>
public sealed class Datenblattzeile
{
    /// <summary>Die Stelle der Zeile in der Tabelle.</summary>
    public int Index { get; init; }

    /// <summary>Was vorne steht: der Schlüssel, wenn es einer gibt.</summary>
    public string Kopf { get; init; } = "";

    /// <summary>Der Anfang des Inhalts.</summary>
    public string Vorschau { get; init; } = "";
}

/// <summary>Ein Feld der Zeile, im Durchblättern vollständig.</summary>
public sealed class Datenfeld
{
    /// <summary>Der deutsche Name der Spalte.</summary>
    public string Name { get; init; } = "";

    /// <summary>Der richtige Name der Spalte, wie die Datenbank ihn kennt.</summary>
    public string Technisch { get; init; } = "";

    /// <summary>Der ganze Inhalt des Feldes.</summary>
    public string Wert { get; init; } = "";

    /// <summary>Ob der Inhalt versteckt bleibt, auch hier.</summary>
    public bool Geheim { get; init; }
}

/// <summary>Eine Änderung an einer Zelle eines Datenblattes.</summary>
public sealed record Zellenaenderung(string Tabelle, int Id, string Spalte, string Wert);
