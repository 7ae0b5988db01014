using System.Text.RegularExpressions;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Der reine Regelsatz der Stufen einer Ankündigung: Namen, Reihenfolge,
/// Arten und wer schreiben und lesen darf. Bewusst ohne Datenbank und ohne
/// Uhr, damit jeder Fall im Test durchgeht.
/// </summary>
public static class Ankuendigungsstufen
{
    /// <summary>
    /// Der Name einer Stufe, so wie ihn die Karte und die Liste zeigen.
    /// </summary>
    public static string Name(Ankuendigungsstufe stufe) => stufe switch
    {
        Ankuendigungsstufe.Wichtig => "Wichtig",
        Ankuendigungsstufe.Wartung => "Wartung",
        Ankuendigungsstufe.Fix => "Fix",
        Ankuendigungsstufe.Changelog => "Changelog",
        _ => "Hinweis",
    };

    /// <summary>
    /// Alle Stufen in der Reihenfolge, wie das Auswahlfeld sie zeigt.
    /// </summary>
    public static IReadOnlyList<Ankuendigungsstufe> Alle =>
        [
            Ankuendigungsstufe.Hinweis,
            Ankuendigungsstufe.Wichtig,
            Ankuendigungsstufe.Wartung,
            Ankuendigungsstufe.Fix,
            Ankuendigungsstufe.Changelog,
        ];

    /// <summary>
    /// Wandelt eine gespeicherte Zahl in eine Stufe. Eine Zahl ohne eigene
    /// Stufe fällt auf den Hinweis zurück.
    /// </summary>
    public static Ankuendigungsstufe Gesund(int wert)
        => Enum.IsDefined(typeof(Ankuendigungsstufe), wert)
            ? (Ankuendigungsstufe)wert
            : Ankuendigungsstufe.Hinweis;

    /// <summary>
    /// Wer eine Ankündigung bekannt geben darf.
    /// </summary>
    public static bool DarfSchreiben(Systemrolle rolle) => rolle >= Systemrolle.Disposition;

    /// <summary>
    /// Wer die Liste geschriebener Ankündigungen sehen darf: dieselben, die
    /// sie schreiben dürfen.
    /// </summary>
    public static bool DarfLesen(Systemrolle rolle) => rolle >= Systemrolle.Disposition;

    /// <summary>
    /// Die Art einer Stufe als Wort: eine von vier, kein Freitext.
    /// </summary>
    public static string Art(Ankuendigungsstufe stufe) => stufe switch
    {
        Ankuendigungsstufe.Wichtig => "wichtig",
        Ankuendigungsstufe.Wartung => "wartung",
        Ankuendigungsstufe.Fix => "fix",
        _ => "hinweis",
    };

    /// <summary>
    /// Die Farbe zu einer Stufe: die Art, beim Changelog eine eigene.
    /// </summary>
    public static string Farbe(Ankuendigungsstufe stufe)
        => stufe == Ankuendigungsstufe.Changelog ? "changelog" : Art(stufe);

    /// <summary>
    /// Eine Zeile auf der Stufenwahl, damit man nie falsch wählt.
    /// </summary>
    public static string Wann(Ankuendigungsstufe stufe) => stufe switch
    {
        Ankuendigungsstufe.Wichtig => "Fahrer müssen etwas tun oder wissen.",
        Ankuendigungsstufe.Wartung => "Server oder App sind kurz nicht da.",
        Ankuendigungsstufe.Fix => "Ein Fehler ist behoben.",
        Ankuendigungsstufe.Changelog => "Neues Update ist da.",
        _ => "Allgemeine Info, nichts Dringendes.",
    };
}

/// <summary>
/// Eine vorbereitete Ankündigung mit eingebauten Titeln und Texten. Der Text
/// trägt Platzhalter in geschweiften Klammern, die die Disposition in der
/// Maske ersetzt; eine Ankündigung mit offenem Platzhalter wird nicht
/// angenommen.
/// </summary>
public sealed record Ankuendigungsvorlage(string Name, Ankuendigungsstufe Stufe, string Titel, string Text);

/// <summary>
/// Wie viele eine Ankündigung erreicht: alle, und davon die an der Open Beta
/// teilnehmenden Fahrer.
/// </summary>
public sealed record Ankuendigungsempfaenger(int Alle, int OpenBeta);

/// <summary>
/// Was die Ankündigungen vorbereitet: die vier Vorlagen und die Prüfung, ob
/// ein Wunsch angenommen wird. Eine Ankündigung ist begrenzt; eine mit
/// offenem Platzhalter wird nicht angenommen.
/// </summary>
public static class Ankuendigungsregeln
{
    /// <summary>
    /// Die längste Überschrift in Zeichen.
    /// </summary>
    public const int TitelHoechstens = 140;

    /// <summary>
    /// Der längste Text in Zeichen.
    /// </summary>
    public const int TextHoechstens = 4000;

    /// <summary>
    /// Ob ein Text noch Platzhalter in geschweiften Klammern trägt.
    /// </summary>
    public static bool HatPlatzhalter(string text) => Regex.IsMatch(text, "{[^}]+}");

    /// <summary>
    /// Prüft einen Wunsch und nennt den kurzen Grund für den Fehler:
    /// titel_ungueltig, text_ungueltig, stufe_ungueltig, zeitraum_ungueltig
    /// oder platzhalter_offen; null, wenn alles passt.
    /// </summary>
    public static string? Pruefe(string titel, string text, Ankuendigungsstufe stufe, DateTime? ab, DateTime? bis)
    {
        // Checks run in a fixed order and the first failure is the one returned. A title that is
        // both too long and holds a placeholder reports titel_ungueltig, not platzhalter_offen.
        // Null, empty and whitespace-only titles are all rejected here, which also keeps the
        // placeholder regex further down from ever seeing null.
        if (string.IsNullOrWhiteSpace(titel) || titel.Trim().Length > TitelHoechstens) return "titel_ungueltig";

        // The text follows the same rule as the title, with 4000 characters counted after
        // trimming. Because this check comes before the placeholder check, an over-long template
        // text is reported as too long even if it still holds {Tag}.
        if (string.IsNullOrWhiteSpace(text) || text.Trim().Length > TextHoechstens) return "text_ungueltig";

        // A stufe can arrive as any integer cast to the enum, so the value is checked against the
        // defined members. Unlike Gesund, which falls back to Hinweis, an unknown value is
        // rejected here instead of being replaced.
        if (!Enum.IsDefined(typeof(Ankuendigungsstufe), stufe)) return "stufe_ungueltig";

        // The window is checked only when both ends are given. An open start or an open end always
        // passes. Equal times count as invalid, so a window must last longer than zero. DateTime
        // comparison ignores Kind, so both values are expected in the same time base, UTC as the
        // request describes.
        if (ab is not null && bis is not null && bis <= ab) return "zeitraum_ungueltig";

        // Placeholders are checked in both title and text, because the "Neues Update" template
        // carries {Nummer} in its title. The pattern needs at least one character between the
        // braces, so a bare "{}" is not treated as an open placeholder, while "{Tag}" is.
        if (HatPlatzhalter(titel) || HatPlatzhalter(text)) return "platzhalter_offen";

        // Null means accepted. Callers map any non-null code to a sentence through Fehlertext.
        return null;
    }

    /// <summary>
    /// Der Grund als Satz für die Maske.
    /// </summary>
    public static string Fehlertext(string? fehler) => fehler switch
    {
        "titel_ungueltig" => "Der Titel fehlt oder ist länger als 140 Zeichen.",
        "text_ungueltig" => "Der Text fehlt oder ist länger als 4000 Zeichen.",
        "zeitraum_ungueltig" => "Das Ende liegt vor dem Start.",
        "platzhalter_offen" => "Im Text steht noch ein Platzhalter in geschweiften Klammern.",
        _ => "Die Art der Ankündigung passt nicht.",
    };

    /// <summary>
    /// Das Ende eines Zeitraums ab Beginn, oder offen bei null Tagen.
    /// </summary>
    public static DateTime? Ende(DateTime start, int tage) => tage <= 0 ? null : start.AddDays(tage);

    /// <summary>
    /// Wer von allen Empfängern sie gelesen hat, in Prozent.
    /// </summary>
    public static int Anteil(int gelesen, int empfaenger) =>
        empfaenger <= 0 ? 0 : Math.Clamp((int)Math.Round(gelesen * 100.0 / empfaenger), 0, 100);

    /// <summary>
    /// Die deutschen Wörter für die Empfänger, damit die Maske sie nicht
    /// selber zusammenbauen muss.
    /// </summary>
    public static string Empfaengertext(bool nurOpenBeta, string? spedition)
    {
        // A named company takes precedence over the Open Beta flag. With spedition "Nord" and
        // nurOpenBeta true, the result is "Nur Nord". An empty name counts the same as no name, so
        // the flag decides between the two wordings only when no company is named.
        if (string.IsNullOrEmpty(spedition)) return nurOpenBeta ? "Nur Open Beta" : "Alle Fahrer";
        // The company name is inserted as given, without trimming or escaping.
        return $"Nur {spedition}";
    }

    /// <summary>
    /// Die Laufzeit in den deutschen Wörtern, die die Maske zeigt.
    /// </summary>
    public static string Laufzeit(DateTime? ab, DateTime? bis)
        => $"{(ab is { } a ? $"ab {Ort(a):dd.MM. HH:mm}" : "sofort")} bis {(bis is { } b ? $"{Ort(b):dd.MM. HH:mm}" : "auf Weiteres")}";

    /// <summary>
    /// The stored value is always treated as UTC, whatever Kind it carries, and then converted to
    /// the machine's local zone. A value read back with Kind Unspecified, for example 08:00, is
    /// therefore shown as 08:00 UTC in local time, such as 10:00 in summer in Central Europe. The
    /// method assumes every stored time is UTC.
    /// </summary>
    private static DateTime Ort(DateTime utc) => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Die vorbereiteten Ankündigungen, jede passend zu einer Stufe. Der Text
    /// nennt mit Platzhaltern, was die Disposition einträgt.
    /// </summary>
    public static IReadOnlyList<Ankuendigungsvorlage> Vorlagen { get; } =
        [
            new("Wartung", Ankuendigungsstufe.Wartung, "Kurze Wartung am Server",
                "Am {Tag} ab {Uhrzeit} ist der Server etwa 15 Minuten nicht erreichbar. Laufende Fahrten bleiben erhalten, bitte in der Zeit keine Fahrt abliefern."),
            new("Fehler behoben", Ankuendigungsstufe.Fix, "Fehler behoben",
                "Der Fehler bei {Was} ist behoben. Wer betroffen war, muss nichts tun."),
            new("Neues Update", Ankuendigungsstufe.Changelog, "Update {Nummer} ist da",
                "Die App holt sich das Update beim nächsten Start. Was neu ist, steht im Neuerungenfenster."),
            new("Störung", Ankuendigungsstufe.Wichtig, "Störung bekannt",
                "Gerade gibt es Probleme bei {Was}. Wir sind dran und melden uns hier, sobald es wieder läuft."),
        ];
}

/// <summary>
/// Eine geschriebene Ankündigung: der Inhalt, wem sie galt und ob sie heute
/// gilt.
/// </summary>
public sealed class Ankuendigung
{
    /// <summary>
    /// Die Nummer der Ankündigung.
    /// </summary>
    public int Id { get; init; }

    /// <summary>
    /// An wen gerichtet: eine Spedition oder alle zusammen.
    /// </summary>
    public int? CompanyId { get; init; }

    /// <summary>
    /// Der Name der Spedition, wenn genau eine angeschrieben wird.
    /// </summary>
    public string? Spedition { get; init; }

    /// <summary>
    /// Die einsortierte Stufe.
    /// </summary>
    public Ankuendigungsstufe Stufe { get; init; }

    /// <summary>
    /// Die Überschrift.
    /// </summary>
    public string Titel { get; init; } = "";

    /// <summary>
    /// Der Text der Mitteilung.
    /// </summary>
    public string Text { get; init; } = "";

    /// <summary>
    /// Wer sie geschrieben hat.
    /// </summary>
    public string Von { get; init; } = "";

    /// <summary>
    /// Das UTC-Datum des Schreibens.
    /// </summary>
    public DateTime Erstellt { get; init; }

    /// <summary>
    /// Ab wann, falls noch nicht jetzt; sonst null.
    /// </summary>
    public DateTime? Ab { get; init; }

    /// <summary>
    /// Bis wann, oder null für offen.
    /// </summary>
    public DateTime? Bis { get; init; }

    /// <summary>
    /// Nur an die Fahrer, die an der Open Beta teilnehmen.
    /// </summary>
    public bool NurOpenBeta { get; init; }

    /// <summary>
    /// Die Schaltung: true sichtbar, false abgeschaltet.
    /// </summary>
    public bool Sichtbar { get; init; }

    // Der Name der Stufe.
    public string Stufentext => Ankuendigungsstufen.Name(Stufe);

    // Der Text in einer Zeile fürs Band.
    public string Bannertext => Text.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');

    // Das Datum des Schreibens in Ortszeit.
    public DateTime Ortszeit => DateTime.SpecifyKind(Erstellt, DateTimeKind.Utc).ToLocalTime();

    /// <summary>Die Laufzeit wie sie in der Begleitzeile steht.</summary>
    public string Laufzeit => Bis is { } b
        ? $"Läuft bis {DateTime.SpecifyKind(b, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}"
        : "Läuft bis auf Weiteres";

    /// <summary>Ob die Laufzeit vorbei ist.</summary>
    public bool Abgelaufen => Bis is { } b && b <= DateTime.UtcNow;

    /// <summary>Ob der Einblendzeitpunkt noch in der Zukunft liegt.</summary>
    public bool Wartet => Ab is { } a && a > DateTime.UtcNow;

    /// <summary>Die Karte: Läuft, Geplant, Abgelaufen oder Abgeschaltet.</summary>
    public string Zustand => !Sichtbar ? "Abgeschaltet" : Abgelaufen ? "Abgelaufen" : Wartet ? "Geplant" : "Läuft";

    /// <summary>
    /// An wen sie ging, in Worten.
    /// </summary>
    public string Empfaenger => CompanyId is not null && string.IsNullOrEmpty(Spedition)
        ? "Nur eine Spedition"
        : Ankuendigungsregeln.Empfaengertext(NurOpenBeta, Spedition);

    /// <summary>
    /// Die erste Zeile der Laufzeit für die Liste, in der Ortszeit.
    /// </summary>
    public string Startzeile => Ab is { } a
        ? $"Ab {DateTime.SpecifyKind(a, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}"
        : "Sofort sichtbar";

    /// <summary>
    /// Wer sie weggeklickt hat, als Zahl für die Karte.
    /// </summary>
    public int Gelesen { get; init; }

    /// <summary>
    /// An wie viele sie ging.
    /// </summary>
    public int Empfaengerzahl { get; init; }

    /// <summary>
    /// Ob sie sichtbar und nicht abgelaufen ist.
    /// </summary>
    public bool IstAktiv => Sichtbar && !Abgelaufen;

    /// <summary>
    /// Der Zustand als Wort: aus, geplant oder laeuft.
    /// </summary>
    public string Zustandsart => !Sichtbar || Abgelaufen ? "aus" : Wartet ? "geplant" : "laeuft";

    /// <summary>
    /// Die Art der Stufe als Wort.
    /// </summary>
    public string Stufenart => Ankuendigungsstufen.Art(Stufe);

    /// <summary>
    /// Die Farbe der Stufe als Wort.
    /// </summary>
    public string Farbart => Ankuendigungsstufen.Farbe(Stufe);

    /// <summary>
    /// Der Zustand der Ankündigung auf der Karte, als Wort für die Farbe.
    /// </summary>
    public string Zustandsfarbe => !Sichtbar ? "aus" : Abgelaufen ? "vorbei" : Wartet ? "geplant" : "laeuft";

    /// <summary>
    /// Der Zustand auf der Karte, mit Datum bei der geplanten.
    /// </summary>
    public string Zustandschip => Zustandsfarbe == "geplant" && Ab is { } a
        ? $"Geplant ab {DateTime.SpecifyKind(a, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}"
        : Zustand;

    /// <summary>
    /// Wer hat sie wann geschrieben, in einer Zeile wie auf der Karte.
    /// </summary>
    public string Verfasserzeile => $"von {Von} · {Ortszeit:dd.MM. HH:mm}";

    /// <summary>
    /// Der Anteil der Gelesenen an allen Empfängern, in Prozent.
    /// </summary>
    public int Anteil => Ankuendigungsregeln.Anteil(Gelesen, Empfaengerzahl);

    /// <summary>
    /// Die Reichweitenzeile der Liste.
    /// </summary>
    public string Reichweitezeile => $"{Gelesen} von {Empfaengerzahl} haben sie weggeklickt ({Anteil} %)";

    /// <summary>
    /// Die Laufzeit als eine Zeile.
    /// </summary>
    public string Laufzeitzeile => Ankuendigungsregeln.Laufzeit(Ab, Bis);

    /// <summary>
    /// Die Reichweite als ein Satz; leer, wo es keine Empfänger gibt.
    /// </summary>
    public string Gelesenzeile => Empfaengerzahl > 0
        ? $"{Gelesen} von {Empfaengerzahl} haben sie weggeklickt"
        : "";

    /// <summary>
    /// Die Zeile unter der Karte.
    /// </summary>
    public string Infozeile => string.Join(" · ", new[]
    {
        $"{Ortszeit:dd.MM.yyyy HH:mm}",
        "Empfänger: " + Empfaenger,
        IstAktiv ? Laufzeit : "",
        Gelesenzeile,
    }.Where(teil => teil.Length > 0));
}

/// <summary>
/// Der Wunsch an die Schreibstelle: Titel, Text, Stufe, der offene oder der
/// geschlossene Zeitraum (UTC) und an wen: pro Spedition, alle, oder per
/// Schalter nur die Open-Beta-Fahrer.
/// </summary>
public sealed record Ankuendigungswunsch(string Titel, string Text, Ankuendigungsstufe Stufe, DateTime? Bis)
{
    /// <summary>
    /// Wann sie beginnt (UTC); null für sofort sichtbar.
    /// </summary>
    public DateTime? Ab { get; init; }

    /// <summary>An wen: pro Spedition, oder null für alle.</summary>
    public int? CompanyId { get; init; }

    /// <summary>Nur an die Fahrer, die an der Open Beta teilnehmen.</summary>
    public bool NurOpenBeta { get; init; }
}
