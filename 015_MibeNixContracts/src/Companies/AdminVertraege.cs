using System;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was eine*r mit festem Account den Admins schickt. Serverseitig wird die
/// Identität aus dem Konto genommen, nie aus diesen Feldern.
/// </summary>
public sealed record Namensaenderung(string Name, string Grund);
public sealed record Zweitfensterwunsch(bool An);
public sealed record Nachrichtenwunsch(string Titel, string Text);

/// <summary>
/// Kurze, sichtbare Teile der Regel, die auch Client und Server einzeln
/// brauchen (Länge des Grundes, Wer wen sperren darf). Der Rest steht direkt
/// am jeweiligen Endpunkt.
/// </summary>
public static class Benutzerregeln
{
    /// <summary>
    /// GrundTaugt counts characters after trimming; the bounds are inclusive.
    /// </summary>
    public const int GrundMindestens = 3;
    public const int GrundHoechstens = 300;

    /// <summary>
    /// NameTaugt also checks these inclusive bounds after trimming.
    /// </summary>
    public const int NameMindestens = 3;
    public const int NameHoechstens = 32;

    /// <summary>„vor 12 Min." statt einer nackten Zahl in Sekunden.</summary>
    public static string Vor(DateTime wannUtc, DateTime jetztUtc)
    {
        // A negative span (wannUtc after jetztUtc) lands in the first branch and reads "gerade
        // eben".
        var d = jetztUtc - wannUtc;
        if (d < TimeSpan.FromMinutes(1)) return "gerade eben";
        // Casts truncate, so 59 min 50 s gives "vor 59 Min." and 23 h 59 min gives "vor 23 Std.".
        if (d < TimeSpan.FromHours(1)) return $"vor {(int)d.TotalMinutes} Min.";
        if (d < TimeSpan.FromDays(1)) return $"vor {(int)d.TotalHours} Std.";
        // Whole days only: 47 hours gives 1, so "vor 1 Tag"; 48 hours gives "vor 2 Tagen".
        var tage = (int)d.TotalDays;
        return tage == 1 ? "vor 1 Tag" : $"vor {tage} Tagen";
    }

    /// <summary>Wer überhaupt sperren darf: Junior aufwärts.</summary>
    public static bool DarfSperren(Systemrolle rolle) =>
        rolle >= Systemrolle.Junior;

    /// <summary>
    /// Und strikt nach unten in der Hierarchie, eigener Rang ausgenommen.
    /// </summary>
    public static bool DarfSperren(Systemrolle eigene, Systemrolle ziel) =>
        DarfSperren(eigene) && ziel < eigene;

    public static bool GrundTaugt(string grund)
    {
        // Null counts as empty and surrounding whitespace is not counted, so "  ab  " has length 2
        // and fails against GrundMindestens.
        var n = (grund ?? "").Trim().Length;
        return n >= GrundMindestens && n <= GrundHoechstens;
    }

    /// <summary>
    /// Umbenennen ist genauso Eingriff fremder Konten wie Sperren: eigener
    /// Rang aufwärts, aber nie einen gleichen oder höheren.
    /// </summary>
    public static bool DarfUmbenennen(Systemrolle eigene, Systemrolle ziel) =>
        DarfSperren(eigene, ziel);

    /// <summary>
    /// Was als neuer Nutzername durchgeht. Länge und keine Steuerzeichen.
    /// </summary>
    public static bool NameTaugt(string name)
    {
        // Length is measured after trimming; a tab or newline inside the name still fails the
        // IsControl check below.
        var n = (name ?? "").Trim();
        if (n.Length < NameMindestens || n.Length > NameHoechstens) return false;
        return !n.Any(char.IsControl);
    }
}

/// <summary>
/// Wunsch auf einen Platz im Beta-Test. Identität kommt nie vom Client,
/// genauso wie Status und Zeitpunkt vom Server gesetzt werden.
/// </summary>
public sealed record Betabewerbungswunsch(string Motivation);

/// <summary>Was eine*r der Projektleitung mitgibt, wenn sie ablehnt.</summary>
public sealed record Ablehnungswunsch(string Kategorie, string Text);

/// <summary>
/// Wunsch, jemandem den Status wegzunehmen. Ohne Grund kein Eingriff.
/// </summary>
public sealed record Entzugswunsch(string Kategorie, string Text);

/// <summary>Fertige Gruende zum Ablehnen und Entziehen; der Text geht so als Kategorie an den Server.</summary>
public static class AblehnungsGruende
{
    public const string ZuWenigEinsaetze = "Zu wenige Einsätze", ProfilFehlt = "Profil unvollständig",
        KeinPlatz = "Gerade kein Platz frei", AndererGrund = "Anderer Grund",
        LaengererAusfall = "Längere Zeit nicht aktiv", KeineRueckmeldung = "Keine Rückmeldung",
        RegelnVerstossen = "Gegen die Regeln verstoßen";
}

/// <summary>
/// Sternebewertung samt Kommentar. Der Kommentar ist optional; angegeben
/// wird Sterne (1 bis 5) und ein eventueller Text. Identität und Zeit
/// kommen vom Server, nie vom Client.
/// </summary>
public sealed record Sternebewertungswunsch(int Sterne, string Text);

/// <summary>
/// Wo der Discord-Server liegt, der für alle gleich ist.
/// </summary>
public sealed record Discordanstoss(string Adresse, string Hinweis)
{
    /// <summary>
    /// Bevor irgendwo ein Knopf dafür dranhängt, muss die Adresse sinnvoll
    /// aussehen: nur eine https-Adresse taugt.
    /// </summary>
    public bool Bereit => Adresse.StartsWith("https://",
        StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// Was eine Betabewerbung an Vorgeschichte trägt, wenn sie vorgelegt
/// wird.
/// </summary>
public sealed class Betabewerbungszeile
{
    public int Id { get; init; }
    public int UserId { get; init; }
    public string Wer { get; init; } = "";
    public string Motivation { get; init; } = "";
    public int Status { get; init; }
    public string? AblehnungsgrundKategorie { get; init; }
    public string? AblehnungsgrundText { get; init; }
    public int AbgelieferteAuftraege { get; init; }
    public int KontoTageAlt { get; init; }
    public DateTime ErstelltAm { get; init; }
    public DateTime? EntschiedenAm { get; init; }

    /// <summary>
    /// The stored value is read as UTC whatever its Kind, so ToLocalTime always converts it, even
    /// when it arrives marked Local.
    /// </summary>
    public DateTime ErstelltOrt =>
        DateTime.SpecifyKind(ErstelltAm, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Every value other than 1 or 2, including unknown ones, shows as "Offen", while IstOffen is
    /// true only for 0.
    /// </summary>
    public string Statusname => Status switch
    {
        1 => "Angenommen",
        2 => "Abgelehnt",
        _ => "Offen",
    };

    /// <summary>Noch offen.</summary>
    public bool IstOffen => Status == 0;

    /// <summary>„2 Aufträge, 9 Tage im Konto" - was die Bewerbung setzt.</summary>
    public string Voraussetzungstext =>
        $"{AbgelieferteAuftraege} Aufträge, {KontoTageAlt} Tage im Konto";

    /// <summary>
    /// Settable, unlike the server-filled fields, so the client can mark it after loading.
    /// </summary>
    public bool ErfuelltVoraussetzung { get; set; }
}

/// <summary>
/// Was die Projektleitung über eine*n Beta-Tester*in sieht.
/// </summary>
public sealed class Betatesterzeile
{
    public int UserId { get; init; }
    public string Wer { get; init; } = "";
    public string Motivation { get; init; } = "";
    public int Status { get; init; }

    /// <summary>Beginn des Tests, wenn einmal aktiv gewesen.</summary>
    public DateTime? SeitAm { get; init; }

    /// <summary>
    /// Same UTC reading as BewerbungErstelltOrt; without a start date, Infozeile shows plain
    /// "Beta-Tester".
    /// </summary>
    public DateTime? SeitOrt =>
        SeitAm is DateTime d
            ? DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime()
            : null;

    public int BewerbungId { get; init; }
    public int BewerbungStatus { get; init; }
    public DateTime BewerbungErstelltAm { get; init; }
    public string? AblehnungsgrundKategorie { get; init; }

    public DateTime BewerbungErstelltOrt =>
        DateTime.SpecifyKind(BewerbungErstelltAm, DateTimeKind.Utc).ToLocalTime();

    public DateTime? LetzteBewertungAm { get; init; }
    public int TageOhneBewertung { get; init; }
    public DateTime? BewerbungEntschiedenAm { get; init; }
    public int AbgelieferteAuftraege { get; init; }
    public int KontoTageAlt { get; init; }
    public string? Notiz { get; init; }
    public int NeueSterne { get; init; }

    public bool IstAktiv => Status == 1;
    public bool IstDeaktiviert => Status == 2;

    /// <summary>
    /// These three only apply when the tester status is 0. The application status then tells open,
    /// rejected and former apart.
    /// </summary>
    public bool IstOffeneBewerbung =>
        Status == 0
        && BewerbungStatus == 0;
    public bool IstAbgelehnt =>
        Status == 0
        && BewerbungStatus == 2;
    public bool IstEhemalig =>
        Status == 0
        && BewerbungStatus == 1;

    /// <summary>
    /// Order matters: Status 1 and 2 win regardless of the application. Status 0 with an
    /// application status other than 0, 1 or 2 falls through to an empty name.
    /// </summary>
    public string Statusname => IstAktiv ? "Aktiv"
        : IstDeaktiviert ? "Deaktiviert"
        : IstOffeneBewerbung ? "Bewerbung offen"
        : IstAbgelehnt ? "Abgelehnt"
        : IstEhemalig ? "Ehemalig"
        : "";

    public string Infozeile
    {
        get
        {
            // Branches follow the same order as Statusname, so the info line always matches the
            // displayed status.
            if (IstAktiv)
                return SeitOrt is DateTime s
                    ? $"Beta-Tester seit {s:dd.MM.yyyy}"
                    : "Beta-Tester";
            if (IstDeaktiviert) return "Status pausiert, kann reaktiviert werden";
            if (IstOffeneBewerbung)
                return $"Bewerbung eingereicht am {BewerbungErstelltOrt:dd.MM.yyyy}";
            if (IstAbgelehnt)
                return AblehnungsgrundKategorie is { Length: > 0 } grund
                    ? "Abgelehnt: " + grund
                    : "Abgelehnt";
            if (IstEhemalig) return "Ehemaliger Beta-Tester, kann sich neu bewerben";
            return "";
        }
    }

    /// <summary>
    /// Settable so the client can flag the row after loading.
    /// </summary>
    public bool KurzVorEntzug { get; set; }

    /// <summary>Nur zur Unterscheidung in einer geteilten Liste.</summary>
    public bool IstAusgewaehlt { get; set; }

    public string? DiscordId { get; init; }
    public string? DiscordName { get; init; }
    /// <summary>
    /// An empty Discord id counts as no Discord link, the same as null.
    /// </summary>
    public bool HatDiscord => DiscordId is { Length: > 0 };
}

/// <summary>
/// Was die Projektleitung über eine Sternebewertung sieht.
/// </summary>
public sealed class Sternebewertungszeile
{
    public int Id { get; init; }
    public int UserId { get; init; }
    public string Wer { get; init; } = "";
    public int Sterne { get; init; }
    public string? Text { get; init; }
    public bool Gelesen { get; init; }
    public string? AntwortText { get; init; }
    public string? AntwortVon { get; init; }
    public DateTime? AntwortAm { get; init; }
    public DateTime ErstelltAm { get; init; }

    public DateTime ErstelltOrt =>
        DateTime.SpecifyKind(ErstelltAm, DateTimeKind.Utc).ToLocalTime();

    public DateTime? AntwortAmOrt =>
        AntwortAm is DateTime d
            ? DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime()
            : null;

    /// <summary>
    /// An empty reply text counts as no reply, so the button keeps reading "Antworten".
    /// </summary>
    public bool HatAntwort => AntwortText is { Length: > 0 };

    /// <summary>
    /// Sterne must lie between 0 and 5, otherwise one of the counts is negative and the string
    /// constructor throws. For example, 3 gives "★★★☆☆".
    /// </summary>
    public string Sternebild =>
        new string('★', Sterne) + new string('☆', 5 - Sterne);

    public bool IstNeu => !Gelesen;

    public string AntwortEntwurf { get; set; } = "";

    /// <summary>
    /// An empty text is shown the same as a missing one.
    /// </summary>
    public string Kartentext => Text is { Length: > 0 } ? Text : "ohne Text";

    /// <summary>
    /// Only meaningful when HatAntwort is true; otherwise it reads "Du: " with nothing after it.
    /// </summary>
    public string Antwortzeile => "Du: " + AntwortText;
    public string Antwortknopf => HatAntwort ? "Antwort ändern" : "Antworten";
}
