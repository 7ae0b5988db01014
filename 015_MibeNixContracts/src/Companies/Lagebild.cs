namespace MibeNix.Contracts.Companies;

/// <summary>
/// Der Lagebericht für die Betreiber: wer in der App ist, welche
/// Fahrten laufen oder liegen, und die Zahlen zu Konten und Speditionen.
/// </summary>
public sealed class Lagebild
{
    /// <summary>Benutzer, deren Programm gerade in der App ist.</summary>
    public int Online
    { get; init; }

    /// <summary>Wer von ihnen fährt gerade.</summary>
    public int Fahren
    { get; init; }

    /// <summary>Wer von ihnen pausiert.</summary>
    public int Pausiert
    { get; init; }

    /// <summary>Im Spiel, aber ohne laufenden Auftrag.</summary>
    public int ImSpielOhneAuftrag
    { get; init; }

    /// <summary>Laufende Fahrten, jede einzelne.</summary>
    public int LaufendeFahrten
    { get; init; }

    /// <summary>Fahrten, die beendet wurden und noch
    /// nicht geprüft sind.</summary>
    public int OffeneAbrechnungen
    { get; init; }

    /// <summary>Heute gestartete Fahrten.</summary>
    public int FahrtenHeute
    { get; init; }

    /// <summary>Heute begonnen und abgebrochen.</summary>
    public int AbgebrocheneHeute
    { get; init; }

    /// <summary>Benutzer insgesamt.</summary>
    public int Benutzer
    { get; init; }

    /// <summary>Neu angelegt in den letzten sieben Tagen.</summary>
    public int NeueBenutzerWoche
    { get; init; }

    /// <summary>Gesperrt oder stumm.</summary>
    public int Gesperrte
    { get; init; }

    /// <summary>Eingetragene Speditionen.</summary>
    public int Speditionen
    { get; init; }

    /// <summary>Alle Fahrten, die über einen Tag offen stehen, in jedem Zustand.
    /// Damit die Zeile nicht still stimmt, während im Panel welche stehen.</summary>
    public int LiegtGesamt
    { get; init; }

    /// <summary>Ob es etwas gibt, das liegt. Die Liste derer, die ohne
    /// Lebenszeichen liegen, ist oft leer.</summary>
    public bool ZeigeLiegt =>
        LiegtGesamt > 0;

    /// <summary>Die Zeile "Liegt: ...", mit dem richtigen Wort.</summary>
    public string Liegtzeile =>
        LiegtGesamt == 1
            ? "1 Fahrt steht seit über einem Tag offen"
            : $"{LiegtGesamt} Fahrten stehen seit über einem Tag offen";

    /// <summary>Zu welcher Zeit der Stand gelesen wurde, in UTC.</summary>
    public DateTime Stand
    { get; init; }

    /// <summary>Der Stand in der Ortszeit des Lesers, für die Anzeige.</summary>
    public DateTime StandOrt =>
        DateTime.SpecifyKind(
            Stand,
            DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Die Zeile "3 in der App" oder "1 in der App".
    /// </summary>
    public string Onlinezeile =>
        Online == 1
            ? "1 in der App"
            : $"{Online} in der App";

    /// <summary>Ob es offene Abrechnungen gibt.</summary>
    public bool ZeigeAbrechnungswarnung =>
        OffeneAbrechnungen > 0;

    /// <summary>
    /// The running trips listed in the panel. The default is empty, never null, so the counts can
    /// run over it safely.
    /// </summary>
    public IReadOnlyList<Lagezeile> Unterwegs
    { get; init; } = [];

    /// <summary>
    /// The stale trips listed in the panel. Its length can be smaller than LiegtGesamt, and
    /// OhneLebenszeichen counts only these.
    /// </summary>
    public IReadOnlyList<Liegengeblieben> Liegt
    { get; init; } = [];

    /// <summary>Der im Panel gezeigte Anteil der heute abgebrochenen an
    /// den heute gestarteten Fahrten, in Prozent.</summary>
    public int Abbruchanteil =>
        Lageregeln.Anteil(AbgebrocheneHeute, FahrtenHeute);

    /// <summary>Wie viele Fahrten aus Liegt weder online noch pausiert sind.
    /// Nicht zu verwechseln mit LiegtGesamt.</summary>
    public int OhneLebenszeichen =>
        Liegt.Count(fahrt => !fahrt.Online && !fahrt.Pausiert);

    /// <summary>
    /// This is recomputed on every read from the current values. The three Ampel flags below each
    /// evaluate it again.
    /// </summary>
    public Lageampel Ampel =>
        Lageregeln.Ampel(this);

    /// <summary>
    /// Exactly one of the three flags is true, because Ampel returns a single value.
    /// </summary>
    public bool AmpelGut =>
        Ampel == Lageampel.Gut;

    public bool AmpelHinweis =>
        Ampel == Lageampel.Hinweis;

    public bool AmpelWarnung =>
        Ampel == Lageampel.Warnung;

    public string Ampelsatz =>
        Lageregeln.Ampelsatz(this);

    public string Ampelkopf =>
        Lageregeln.Ampelkopf(this);

    /// <summary>
    /// The time comes from StandOrt, so it follows the reader's local zone, not UTC.
    /// </summary>
    public string Standzeile =>
        $"Hier steht nichts zum Ändern, nur der Zustand " +
        $"von App, Fahrten und Konten. " +
        $"Stand {StandOrt:HH:mm} Uhr.";

    /// <summary>
    /// This is the opposite of ZeigeLiegt and is based on the total, not on the listed trips.
    /// </summary>
    public bool NichtsLiegt =>
        LiegtGesamt == 0;

    /// <summary>
    /// With no trips today, Abbruchanteil would be 0. The separate sentence avoids showing "0 %"
    /// for an empty day.
    /// </summary>
    public string Abbruchzeile =>
        FahrtenHeute == 0
            ? "Heute ist noch keine Fahrt gestartet."
            : $"Davon im Spiel abgebrochen oder ohne App zu " +
              $"Ende gefahren. Rund {Abbruchanteil} " +
              $"%, normal ist bis " +
              $"{Lageregeln.AbbruchNormalBis} %.";
}

/// <summary>
/// Eine laufende Fahrt in der Lage, mit Geschwindigkeit und Restweg.
/// </summary>
public sealed class Lagezeile
{
    public string Name
    { get; init; } = "";

    public string Spedition
    { get; init; } = "";

    /// <summary>Welches Spiel der Fahrer hat.</summary>
    public string Spiel
    { get; init; } = "";

    public int UserId
    { get; init; }

    public string Fracht
    { get; init; } = "";

    public string Von
    { get; init; } = "";

    public string Nach
    { get; init; } = "";

    public int Tempo
    { get; init; }

    public int RestKm
    { get; init; }

    public bool Pausiert
    { get; init; }

    /// <summary>
    /// Etwa "Hamburg nach Kiel", oder nur das Ziel, wenn kein Start
    /// mitkam, oder "ohne Ziel", wenn kein Ziel kam.
    /// </summary>
    public string Strecke =>
        Von.Length > 0 && Nach.Length > 0
            ? Von + " nach " + Nach
            : Nach.Length > 0
            ? "nach " + Nach
            : "ohne Ziel";

    /// <summary>"80 km/h" oder "pausiert".</summary>
    public string Zustand =>
        Pausiert
            ? "pausiert"
            : $"{Tempo} km/h";

    /// <summary>
    /// This is just the inverse of Pausiert. A trip with Tempo 0 that is not paused still counts as
    /// driving.
    /// </summary>
    public bool Faehrt =>
        !Pausiert;

    /// <summary>
    /// Spedition, Fracht und Strecke, dahinter der Restweg, wenn einer kam.
    /// </summary>
    public string Lagetext
    {
        get
        {
            // Empty parts are replaced by words, so the "·" separators never stand next to each
            // other.
            string firmenteil = Spedition.Length > 0
                ? Spedition
                : "ohne Spedition";
            string frachtteil = Fracht.Length > 0
                ? Fracht
                : "ohne Fracht";
            // Zero or negative RestKm leaves out the remaining distance. N0 adds group separators,
            // for example "noch 1.234 km" in German culture.
            string rest = RestKm > 0
                ? $" · noch {RestKm:N0} km"
                : "";
            return
                $"{firmenteil} · {frachtteil} · {Strecke}{rest}";
        }
    }

    /// <summary>
    /// A shorter form than Lagetext, without the route.
    /// </summary>
    public string Untertitel
    {
        get
        {
            string frachtteil = Fracht.Length > 0
                ? Fracht
                : "ohne Fracht";
            // Here the number is written plainly, with no group separator.
            string rest = RestKm > 0
                ? $" · noch {RestKm} km"
                : "";
            return Spedition + " · " + frachtteil + rest;
        }
    }
}

/// <summary>
/// Eine Fahrt, die lange nicht beendet wurde.
/// </summary>
public sealed class Liegengeblieben
{
    public string Name
    { get; init; } = "";

    public int AuftragId
    { get; init; }

    public int UserId
    { get; init; }

    public string Spedition
    { get; init; } = "";

    public DateTime Begonnen
    { get; init; }

    public bool Pausiert
    { get; init; }

    public bool Online
    { get; init; }

    public string Fracht
    { get; init; } = "";

    public string Von
    { get; init; } = "";

    public string Nach
    { get; init; } = "";

    /// <summary>"Hamburg nach Kiel" oder nur "nach Kiel", wenn kein
    /// Start mitkam, oder "ohne Ziel", wenn kein Ziel kam.</summary>
    public string Strecke =>
        Von.Length > 0 && Nach.Length > 0
            ? Von + " nach " + Nach
            : Nach.Length > 0
            ? "nach " + Nach
            : "ohne Ziel";

    public string Untertitel
    {
        get
        {
            // Without a company name, only the name stands, so no empty segment appears.
            string firma = Spedition.Length > 0
                ? Name + " · " + Spedition
                : Name;
            string frachtteil = Fracht.Length > 0
                ? Fracht
                : "ohne Fracht";
            return
                $"{firma} · {frachtteil} · {Strecke}";
        }
    }

    /// <summary>
    /// Online is checked first, so a trip that is both online and paused reads "fährt gerade".
    /// </summary>
    public string Zustand =>
        Online
            ? "fährt gerade"
            : Pausiert
            ? "pausiert"
            : "kein Lebenszeichen";

    /// <summary>
    /// Recomputed on each read against UtcNow, so Begonnen is expected to be in UTC.
    /// </summary>
    public string Alter =>
        Lageregeln.Alter(Begonnen, DateTime.UtcNow);

    public string Auftragstitel =>
        $"Auftrag {AuftragId}";

    /// <summary>
    /// The text changes over time because Alter depends on the current clock.
    /// </summary>
    public string Lagetext =>
        Name + " · " + Alter;

    /// <summary>Weder online noch pausiert.</summary>
    public bool OhneLebenszeichen =>
        !Online && !Pausiert;

    /// <summary>Nicht online, aber pausiert.</summary>
    public bool NurPausiert =>
        !Online && Pausiert;
}
