namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was für eine Mitteilung gilt.
/// </summary>
public static class Mitteilungsregeln
{
    public const int TitelHoechstens = 80;
    public const int TextHoechstens = 1000;

    /// <summary>
    /// Höchstens eine Mitteilung alle fünf Minuten.
    /// </summary>
    public static readonly TimeSpan Pause = TimeSpan.FromMinutes(5);

    /// <summary>(taugt, Fehler, Titel, Text): was sich zu speichern lohnt.</summary>
    public static (bool, string, string, string) Pruefe(Speditionsmitteilung mitteilung)
    {
        // Null message or null fields count as empty, so they fail the length check instead of
        // throwing. Trimming happens before measuring, so a title of only spaces is rejected too.
        var titel = (mitteilung?.Titel ?? "").Trim();
        var text = (mitteilung?.Text ?? "").Trim();
        if (titel.Length == 0 || titel.Length > TitelHoechstens)
            return (false, $"Der Titel braucht 1 bis {TitelHoechstens} Zeichen.", titel, text);
        if (text.Length == 0 || text.Length > TextHoechstens)
            return (false, $"Der Text braucht 1 bis {TextHoechstens} Zeichen.", titel, text);
        // On success the error is null and the trimmed title and text are returned; callers should
        // store these, not the raw input.
        return (true, null, titel, text);
    }

    /// <summary>
    /// No previous message means never too often. Exactly five minutes after the last one is
    /// allowed again, since the comparison is strict.
    /// </summary>
    public static bool ZuOft(DateTime? zuletzt, DateTime jetzt)
        => zuletzt is { } z && jetzt - z < Pause;
}

/// <summary>
/// Die Regeln für die Eingriffe in eine Spedition: wer was darf, was ein Grund
/// sein muss, wie viel gebucht werden darf, welche Ausbauten gehen und welchen
/// Namen man schreiben muss, bevor man eine Spedition auflöst.
/// </summary>
public static class Speditionseingriffe
{
    public const int GrundMindestens = 3;
    public const int GrundHoechstens = 200;

    /// <summary>Mehr als das ist kein Eingriff, das ist ein Versehen.</summary>
    public const long HoechstbetragCents = 10_000_000_000L;

    /// <summary>
    /// Die Art einer Buchung vom Team. Nur die ist umkehrbar.
    /// </summary>
    public const string Teamart = "Admin";

    /// <summary>
    /// Comparisons rely on the declaration order of Systemrolle; reordering its members changes who
    /// passes every one of these checks.
    /// </summary>
    public static bool DarfStammdaten(Systemrolle rolle) => rolle >= Systemrolle.Admin;
    public static bool DarfFuhrpark(Systemrolle rolle) => rolle >= Systemrolle.Admin;
    public static bool DarfRolleAendern(Systemrolle rolle) => rolle >= Systemrolle.Admin;
    public static bool DarfRegeln(Systemrolle rolle) => rolle >= Systemrolle.Vorstand;
    public static bool DarfAusbauten(Systemrolle rolle) => rolle >= Systemrolle.Vorstand;
    /// <summary>
    /// Cash access follows the money rules, not its own threshold, so changing Geldregeln changes
    /// it here as well.
    /// </summary>
    public static bool DarfKasse(Systemrolle rolle) => Geldregeln.DarfKorrigieren(rolle);
    public static bool DarfMitgliedEntfernen(Systemrolle rolle) => rolle >= Systemrolle.Vorstand;
    public static bool DarfInhaberWechseln(Systemrolle rolle) => rolle >= Systemrolle.Vorstand;
    public static bool DarfSperren(Systemrolle rolle) => Speditionsverwaltung.DarfEingreifen(rolle);
    public static bool DarfAufloesen(Systemrolle rolle) => rolle >= Systemrolle.Vorstand;

    public static bool GrundTaugt(string grund)
    {
        // Null counts as empty and fails the check; spaces at either end don't count toward the
        // length.
        var laenge = (grund ?? "").Trim().Length;
        return laenge >= GrundMindestens && laenge <= GrundHoechstens;
    }

    public static string Grundfehler => $"Bitte einen Grund mit {GrundMindestens} bis {GrundHoechstens} Zeichen eingeben.";

    /// <summary>
    /// Zero is rejected because it books nothing. Both directions share the same limit, so
    /// -10_000_000_000 and +10_000_000_000 cents both pass.
    /// </summary>
    public static bool BetragTaugt(long cents)
        => cents != 0 && Math.Abs(cents) <= HoechstbetragCents;

    /// <summary>
    /// Nur eine Teambuchung, die weder schon zurückgebucht wurde noch selbst
    /// eine Rückbuchung ist. Eine Rückbuchung ist selbst nur eine Teambuchung,
    /// ohne diese Regel ließe sich jede immer wieder in die Gegenrichtung buchen.
    /// </summary>
    public static bool KannZurueckbuchen(string art, int? rueckbuchung, int? rueckbuchungVon)
        => art == Teamart && rueckbuchung is null && rueckbuchungVon is null;

    /// <summary>
    /// Shortened to the reason limit so the reversal text fits wherever a reason fits. For example,
    /// a 195-character purpose plus the 15-character prefix is 210 and gets cut to 200.
    /// </summary>
    public static string Rueckbuchzweck(string zweck)
    {
        // Trim only affects the end here, as the prefix never starts with a space. With a null
        // purpose the result is just "Zurückgebucht:".
        var neu = $"Zurückgebucht: {zweck}".Trim();
        return neu.Length <= GrundHoechstens ? neu : neu[..GrundHoechstens];
    }

    /// <summary>
    /// Nie weniger Plätze, als LKW und Anhänger schon dastehen.
    /// </summary>
    public static string Ausbaufehler(int lkw, int anhaenger, int werkstatt, int lager,
                                      int lkwDa, int anhaengerDa)
    {
        // The range checks come before the occupancy checks, so an out-of-range value reports its
        // range even if it is also below the current count.
        if (lkw < 1 || lkw > LkwplaetzeHoechstens)
            return $"LKW-Plätze gehen von 1 bis {LkwplaetzeHoechstens}.";

        var maxAnhaenger = Niederlassungen.Ausbauregeln.Hoechstens(Niederlassungen.Ausbauart.Anhaengerplatz);
        if (anhaenger < 0 || anhaenger > maxAnhaenger)
            return $"Anhänger-Plätze gehen von 0 bis {maxAnhaenger}.";

        var maxWerkstatt = Niederlassungen.Ausbauregeln.Hoechstens(Niederlassungen.Ausbauart.Werkstattplatz);
        if (werkstatt < 0 || werkstatt > maxWerkstatt)
            return $"Werkstattplätze gehen von 0 bis {maxWerkstatt}.";

        var maxLager = Niederlassungen.Ausbauregeln.Hoechstens(Niederlassungen.Ausbauart.Lagerplatz);
        if (lager < 0 || lager > maxLager)
            return $"Lagerregale gehen von 0 bis {maxLager}.";

        // The workshop and storage counts are only range-checked, never compared to current use.
        if (lkw < lkwDa) return $"Hier stehen {lkwDa} LKW. Weniger Plätze gehen nicht.";
        if (anhaenger < anhaengerDa) return $"Hier stehen {anhaengerDa} Anhänger. Weniger Plätze gehen nicht.";

        // Null means no error; callers must check for null, not for an empty string.
        return null;
    }

    public const int LkwplaetzeHoechstens = 999;

    public static bool AufloesenBestaetigt(string name, string eingabe) => Speditionsnamen.StimmtUeberein(name, eingabe);

    /// <summary>
    /// Cents are divided as decimal, so 12345 gives 123.45 with no integer truncation. The digit
    /// grouping follows the current culture.
    /// </summary>
    public static string Geld(long cents, bool ats)
        => $"{cents / 100M:N2} {(ats ? "$" : "€")}";
}

/// <summary>
/// Wie eine Buchungsart auf Deutsch heißt.
/// </summary>
public static class Kassenarten
{
    /// <summary>
    /// Some types have a second name that maps to the same label. Where the label depends on the
    /// sign, a positive amount counts as income.
    /// </summary>
    public static string Name(string art, long cents) => art switch
    {
        "JobIncome" => "Fahrten",
        "Fleet" or "Truck" => cents > 0 ? "LKW verkauft" : "LKW gekauft",
        "Branch" => "Niederlassungen und Ausbau",
        "Salary" => "Löhne",
        "Maintenance" => "Werkstatt",
        "Parts" => "Ersatzteile",
        "Rental" or "RentalCost" => "Miete",
        "RentalRefund" => "Miete erstattet",
        "Admin" => "Buchung vom Team",
        "Einlage" => "Einlage",
        "Transfer" => "Überweisung",
        "Loan" => "Kredit",
        "Kreditrate" or "LoanRate" => "Kreditrate",
        "Bussgeld" => "Bußgelder",
        "Kraftstoff" => "Sprit",
        "Pannenhilfe" or "Pannendienst" => cents > 0 ? "Pannendienst erstattet" : "Pannendienst",
        "Abschleppen" => "Abschleppen",
        "Abbruchstrafe" => "Abbruchstrafen",
        "Versicherung" => "Erstattungen",
        "Versicherungsbeitrag" => "Versicherung",
        "Steuer" or "Steuerrate" or "Steuerstrafe" => "Steuer",
        "Steuerruecklage" => "Steuerrücklage",
        "Monatsrechnung" or "Monatsrechnungsrate" => "Monatsrechnung",
        "Werbung" => "Werbung",
        "Correction" => "Korrektur",
        "Seizure" => "Pfändung",
        { Length: > 0 } => art,
        _ => "Sonstiges",
    };
}

/// <summary>
/// Was der Verlauf zu einer geänderten Spalte schreibt.
/// </summary>
public static class Speditionsverlauf
{
    public const string Eingriff = "Eingriff";

    /// <summary>
    /// Matching is exact and case-sensitive. Any column not listed falls to the generic
    /// before/after text.
    /// </summary>
    public static string Text(string spalte, string vorher, string nachher) => spalte switch
    {
        Eingriff => nachher ?? "",
        "Name" => $"Name geändert: {vorher} auf {nachher}",
        "Tag" => $"Tag geändert: {Leer(vorher)} auf {Leer(nachher)}",
        "Description" => "Beschreibung geändert",
        "Locked" => nachher == "1" ? "Gesperrt" : "Entsperrt",
        "Sperrgrund" => $"Sperrgrund: {nachher}",
        "CompanyName" => $"Firma der Niederlassung geändert: {Leer(vorher)} auf {Leer(nachher)}",
        "LicensePlate" => $"Kennzeichen {Leer(vorher)} geändert in {Leer(nachher)}",
        "InWerkstattSeit" => "Aus der Werkstatt geholt",
        "AssignedUserId" => "Zuweisung gelöst",
        "Korrekturgrund" => $"Grund: {nachher}",
        _ => $"{spalte}: {Leer(vorher)} auf {Leer(nachher)}",
    };

    /// <summary>
    /// Null and empty values both read as "leer".
    /// </summary>
    private static string Leer(string wert) => wert is { Length: > 0 } ? wert : "leer";
}
