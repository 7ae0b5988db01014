using System;
using System.Linq;
using System.Text.Json.Serialization;

using MibeNix.Contracts.Companies;
using MibeNix.Contracts.Karte;
using MibeNix.Contracts.Wartung;

namespace MibeNix.Contracts.Niederlassungen;

/// <summary>
/// Ein eigenes Fahrzeug einer Niederlassung: Marke, Modell, Eigenname, wem es gerade
/// zugewiesen ist, die Laufleistung, der Verschleiß, offene Schäden, Werkstatt,
/// Prüfungen und Verkauf.
/// </summary>
public sealed partial record Fahrzeugzeile(
    int Id,
    string Marke,
    string Modell,
    string Eigenname,
    string Fahrer,
    float GefahreneKm,
    DateTime Gekauft,
    bool IstAnhaenger = false,
    string? Kennzeichen = null,
    int Spiel = 0,
    string? Land = null,
    long KaufpreisCents = 0,
    float VerschleissMotor = 0f,
    float VerschleissFahrgestell = 0f,
    float VerschleissReifen = 0f,
    DateTime? ZustandStand = null,
    Fahrzeugschaden[]? Schadensliste = null,
    DateTime? InWerkstattSeit = null,
    bool IstMiete = false,
    DateTime? FertigAm = null,
    int NiederlassungId = 0,
    DateTime? SpGeprueftAm = null,
    DateTime? HuGeprueftAm = null,
    Werkstattauftrag? Werkstattauftrag = null,
    string? Abstellstadt = null,
    string? Abstellfirma = null,
    DateTime? AbgestelltAm = null,
    float VerschleissGetriebe = 0f,
    float VerschleissKabine = 0f,
    float VerschleissAufbau = 0f,
    int? FahrerId = null
)
{
    /// <summary>Ob das Fahrzeug aus dem Busunternehmen oder aus der Spedition kommt.</summary>
    [JsonIgnore]
    public Firmenart Herkunft { get; init; }

    /// <summary>Ob das Fahrzeug aus dem Busunternehmen kommt.</summary>
    [JsonIgnore]
    public bool IstBusherkunft => Herkunft == Firmenart.Busunternehmen;

    /// <summary>Der feste Firmenname am Fahrzeug, "Spedition" für den Lkw und "Bus" für
    /// den Bus, je nach Herkunft.</summary>
    [JsonIgnore]
    public string Herkunftsschild => IstBusherkunft ? Anzeigetext.Text("Bus") : Anzeigetext.Text("Spedition");

    /// <summary>Der Abstellort als fertiger Text, leer wenn es keinen gibt. Der
    /// Ortsname und die Firma sind Spieldaten und kommen unverändert heraus.</summary>
    public string Abstellort
    {
        get
        {
            // No parking time means no parking place, even when a town or company is stored.
            if (AbgestelltAm is not { } am) return "";
            var ort = Abstellstadt;
            // A time without a town counts as parked on the road, and any stored company is
            // ignored in that case.
            if (string.IsNullOrEmpty(ort)) return Anzeigetext.Text("Abgestellt unterwegs, {0:dd.MM. HH:mm} Uhr", am.ToLocalTime());
            var firma = Abstellfirma;
            return string.IsNullOrEmpty(firma)
                ? Anzeigetext.Text("Abgestellt in {0}, {1:dd.MM. HH:mm} Uhr", ort, am.ToLocalTime())
                : Anzeigetext.Text("Abgestellt in {0} bei {1}, {2:dd.MM. HH:mm} Uhr", ort, firma, am.ToLocalTime());
        }
    }

    /// <summary>Der schlechteste der Einzelzustände in Prozent. Ein Anhänger
    /// fährt nicht selbst, der Eintrag kennt daher weder Motor noch Getriebe noch Kabine,
    /// bei ihm zählen Fahrgestell, Aufbau und Reifen.</summary>
    public float Verschleiss => IstAnhaenger
        ? Math.Max(VerschleissFahrgestell, Math.Max(VerschleissAufbau, VerschleissReifen))
        : Math.Max(
            Math.Max(VerschleissMotor, VerschleissGetriebe),
            Math.Max(VerschleissKabine, Math.Max(VerschleissFahrgestell, VerschleissReifen)));

    /// <summary>So steht der schlechteste Teilwert in der Fuhrparkliste,
    /// oder der Hinweis, dass noch nicht gemessen wurde.</summary>
    public string Zustandstext => ZustandBekannt
        ? Anzeigetext.Text("{0:N0} % Verschleiß", Verschleiss)
        : Anzeigetext.Text("noch nicht gemessen");

    /// <summary>Die Schadenstufe als Zahl zum Einfärben der Zeile:
    /// -1 unbekannt, 3 unter 10 %, 2 unter 25 %, 1 unter 40 %, sonst 0.</summary>
    public int Schadenstufe
    {
        get
        {
            // Without a measurement the level is -1, even though Verschleiss would read 0 and
            // would otherwise map to the best level 3.
            if (!ZustandBekannt) return -1;
            // The bounds are exclusive, so wear of exactly 10, 25 or 40 falls into the next worse
            // level. For example, 25 gives 1 and 40 gives 0.
            if (Verschleiss < 10) return 3;
            if (Verschleiss < 25) return 2;
            return Verschleiss < 40 ? 1 : 0;
        }
    }

    /// <summary>Nur die Zahl und das Prozentzeichen, als Zeilenanhang zum Pflegestand.</summary>
    public string Schadenkurz => Anzeigetext.Text("{0:N0} %", Verschleiss);

    /// <summary>Der Tag, zu dem der Stand aufgenommen wurde, in der Ortszeit des Rechners.</summary>
    public string Zustandsdatum => ZustandStand is { } stand
        ? Anzeigetext.Text("Stand {0:dd.MM.yyyy HH:mm}", stand.ToLocalTime())
        : "";

    /// <summary>Die offenen Schäden, nie null. Setzen schreibt die Schadensliste.</summary>
    public Fahrzeugschaden[] Schaeden
    {
        // Reads from the positional Schadensliste, so a null list in the data reads as an empty
        // array and every count, sum and Any below is safe.
        get => Schadensliste ?? [];
        // Writes through to Schadensliste, so both names always hold the same array.
        init => Schadensliste = value;
    }

    /// <summary>Ob am Fahrzeug gerade ein Schaden offen ist.</summary>
    public bool HatSchaeden => Schaeden.Length > 0;

    /// <summary>Ob ein offener Schaden das Fahrzeug stilllegt.</summary>
    public bool StehtStill => Schaeden.Any(s => s.StelltStill);

    /// <summary>Die Bezeichnungen der Schäden mit "Schaden: " davor, doppelte Einträge fallen weg.</summary>
    public string Schadensnamen => HatSchaeden
        ? Anzeigetext.Text("Schaden: ") + string.Join(", ", Schaeden.Select(s => s.Name).Distinct())
        : "";

    /// <summary>Die Zahl und das Wort dazu, einmal fertig gebaut.</summary>
    public string Schadenstext => Schaeden.Length switch
    {
        0 => Anzeigetext.Text("keine offenen Schäden"),
        1 => Anzeigetext.Text("1 offener Schaden"),
        int n => Anzeigetext.Text("{0} offene Schäden", n),
    };

    /// <summary>Ob das Fahrzeug in der Werkstatt steht: seit einem Zeitstempel oder
    /// mit einem offenen Auftrag.</summary>
    public bool InWerkstatt
    {
        get
        {
            // A time stamp alone is enough. A finished job whose time stamp is still set still
            // counts as in the workshop.
            if (InWerkstattSeit is not null) return true;
            // Checks Offen here, while HatWerkstattauftrag and Fahrbereit check Laeuft. A vehicle
            // can count as in the workshop and still be ready to drive, depending on how the job
            // sets the two flags.
            return Werkstattauftrag is { Offen: true };
        }
    }

    /// <summary>Ob gerade ein Werkstattauftrag für dieses Fahrzeug läuft.</summary>
    public bool HatWerkstattauftrag => Werkstattauftrag is { Laeuft: true };

    /// <summary>Wie viele Werkstattplätze der eigenen Niederlassung das Fahrzeug belegt: einen, sobald
    /// ein Mechaniker den Auftrag übernommen hat, ohne Auftrag einen, solange es seit einem Zeitpunkt drinsteht.</summary>
    public int AnzahlPlaetze => Werkstattauftrag is { } auftrag
        ? (auftrag is { InArbeit: true, Extern: false } ? 1 : 0)
        : (InWerkstattSeit is not null ? 1 : 0);

    /// <summary>Ob der Verschleiß schon einmal gemessen wurde.</summary>
    public bool ZustandBekannt => ZustandStand is not null;

    /// <summary>Ob das Fahrzeug jetzt fahren kann: kein Werkstattauftrag läuft und
    /// kein offener Schaden legt es still.</summary>
    public bool Fahrbereit => !HatWerkstattauftrag && !StehtStill;

    /// <summary>Der Zustand des laufenden Auftrags, in Arbeit mit der Fertigstellung dazu.
    /// Leer wenn kein Auftrag läuft.</summary>
    public string Werkstattstatus => Werkstattauftrag is { Laeuft: true } a
        ? a.InArbeit && a.Fertigtext.Length > 0
            ? Anzeigetext.Text("{0}, {1}", a.Zustandstext, a.Fertigtext)
            : a.Zustandstext
        : "";

    /// <summary>Der Zeitstempel, seit wann das Fahrzeug in der Werkstatt steht.</summary>
    public string Werkstattseit => InWerkstattSeit is { } seit
        ? Anzeigetext.Text("in der Werkstatt seit {0:dd.MM.yyyy HH:mm}", seit.ToLocalTime())
        : "";

    /// <summary>Was die offenen Schäden an Teilen kosten, nach dem Ersatzteilkatalog.</summary>
    public decimal Teilekosten => Schaeden.Sum(s => Ersatzteilkatalog.Preis(s.Teil));

    /// <summary>Diese Teilekosten schon mit Währungszeichen.</summary>
    public string Teilekostentext => $"{Teilekosten:N0} {Zeichen}";

    /// <summary>Die Standzeit der offenen Schäden zusammen in Stunden, nach dem
    /// Ersatzteilkatalog.</summary>
    public int Standzeit => Schaeden.Sum(s => Ersatzteilkatalog.Standzeit(s.Teil));

    /// <summary>
    /// Just like the other texts, this one is built without Anzeigetext. A total of 0 hours reads
    /// "0 Stunden".
    /// </summary>
    public string Standzeittext => Standzeit == 1 ? "1 Stunde" : $"{Standzeit} Stunden";

    // --- Sicherheitspruefung und Hauptuntersuchung ---
    // Der Stand steht am Fahrzeug, die Fristenrechnung in Wartung.Pruefregeln. Ohne
    // Eintrag in den Daten gilt der Kauftag.
    /// <summary>Das Datum der letzten Sicherheitspruefung, ersatzweise der Kaufstand.</summary>
    public DateTime SpStand => SpGeprueftAm ?? Gekauft;

    /// <summary>Das Datum der letzten Hauptuntersuchung, ersatzweise der Kaufstand.</summary>
    public DateTime HuStand => HuGeprueftAm ?? Gekauft;

    /// <summary>Ob die Sicherheitspruefung fällig ist.</summary>
    public bool SpFaellig => Pruefregeln.Faellig(SpStand, Pruefart.Sicherheitspruefung, DateTime.UtcNow);

    /// <summary>Ob die Hauptuntersuchung fällig ist.</summary>
    public bool HuFaellig => Pruefregeln.Faellig(HuStand, Pruefart.Hauptuntersuchung, DateTime.UtcNow);

    /// <summary>Der Stand der Sicherheitspruefung als Text.</summary>
    public string SpText => Pruefregeln.Standtext(SpStand, Pruefart.Sicherheitspruefung, DateTime.UtcNow);

    /// <summary>Der Stand der Hauptuntersuchung als Text.</summary>
    public string HuText => Pruefregeln.Standtext(HuStand, Pruefart.Hauptuntersuchung, DateTime.UtcNow);

    /// <summary>Ob mindestens eine von beiden Prüfungen fällig ist.</summary>
    public bool PruefungFaellig => SpFaellig || HuFaellig;

    /// <summary>Der Kurzhinweis zu fälligen Prüfungen, leer wenn nichts fällig ist.</summary>
    public string Pruefhinweis =>
        (SpFaellig, HuFaellig) switch
        {
            (true, true) => Anzeigetext.Text("SP und HU sind fällig"),
            (true, false) => Anzeigetext.Text("SP ist fällig"),
            (false, true) => Anzeigetext.Text("HU ist fällig"),
            _ => "",
        };

    /// <summary>Ob das Fahrzeug noch in Reparatur ist, also ob die Rückgabezeit noch in der
    /// Zukunft liegt.</summary>
    public bool InReparatur => FertigAm is { } f && f > DateTime.UtcNow;

    /// <summary>Die verbleibende Zeit bis zur Rückgabe, null Sekunden wenn das Fahrzeug schon fertig ist.</summary>
    public TimeSpan Restzeit
    {
        get
        {
            // A missing or already passed return time gives zero, so the subtraction below never
            // yields a negative span.
            if (FertigAm is not { } fertig || fertig <= DateTime.UtcNow)
                return TimeSpan.Zero;
            // DateTime.UtcNow is read a second time here, so the result can be a few ticks smaller
            // than the span checked above. It is still positive, because the check used an earlier
            // clock value.
            return fertig - DateTime.UtcNow;
        }
    }

    /// <summary>Die verbleibende Zeit als Text: "fertig in 15 Minuten" bei unter
    /// einer Stunde, sonst "fertig in 3 Stunden, um 18:00", in der Ortszeit des Rechners.</summary>
    public string Fertigtext
    {
        get
        {
            // Only a repair whose return time is still in the future gets a text. A missing or
            // past FertigAm leaves the field empty, so no "fertig in 0 Minuten" is shown.
            if (!InReparatur) return "";
            var rest = Restzeit;
            if (rest.TotalMinutes < 60)
            {
                // Truncating can give 0 when less than a minute is left. The floor of 1 makes 30
                // seconds read "fertig in 1 Minuten" and never "0 Minuten".
                var minuten = Math.Max(1, (int)rest.TotalMinutes);
                return Anzeigetext.Text("fertig in {0} Minuten", minuten);
            }
            // Rounds the hours half away from zero, so 1 h 30 min reads as 2 hours and 2 h 29 min
            // as 2 hours. Anything from 60 up to just under 90 minutes rounds to 1 and takes the
            // singular text below.
            var stunden = (int)Math.Round(rest.TotalHours, MidpointRounding.AwayFromZero);
            if (stunden == 1) return Anzeigetext.Text("fertig in einer Stunde");
            // InReparatur was true above, so FertigAm has a value here and the null-forgiving
            // access cannot throw.
            var fertig = FertigAm!.Value;
            return Anzeigetext.Text("fertig in {0} Stunden, um {1:HH:mm}", stunden, fertig.ToLocalTime());
        }
    }

    /// <summary>Das Schild für einen gemieteten LKW, leer wenn er nicht gemietet ist.</summary>
    public string Mietschild => IstMiete ? "Miete" : "";

    /// <summary>Ob die Lkwteile angezeigt werden, bei einem Anhänger nicht.</summary>
    public bool ZeigeLkwteile => !IstAnhaenger;

    /// <summary>Das Länderkürzel zum Land, im Spiel 1 nach dessen Kennung.</summary>
    public string Laenderkuerzel => Laenderkennung.Kuerzel(Land, Spiel == 1);

    /// <summary>Was der LKW gekostet hat, aus dem Preis in Cent.</summary>
    public decimal Kaufpreis => KaufpreisCents / 100m;

    /// <summary>Das Währungszeichen des Spiels: Dollar für Spiel 1, sonst Euro.</summary>
    public string Zeichen => Spiel == 1 ? "$" : "€";

    /// <summary>Der Verkaufserlös, der sich aus dem Kaufpreis und der Laufleistung nach den
    /// Verkaufsregeln ergibt.</summary>
    public decimal Verkaufserloes => Verkaufsregeln.Erloes(Kaufpreis, GefahreneKm);

    /// <summary>Ob das Fahrzeug verkauft oder zurückgegeben werden kann.</summary>
    public bool Verkaufbar => IstMiete || KaufpreisCents > 0;

    /// <summary>Die Beschriftung des Knopfs: Zurückgeben bei einer Miete, sonst Verkaufen mit dem Erlös.</summary>
    public string Verkaufstext => IstMiete ? Anzeigetext.Text("LKW zurückgeben") : Anzeigetext.Text("Verkaufen für {0:N0} {1}", Verkaufserloes, Zeichen);

    /// <summary>Der Hinweistext zum Verkauf oder zur Rückgabe.</summary>
    public string Verkaufshinweis
    {
        get
        {
            // A rental with a purchase price takes the buyout text first. The plain rental text
            // below only covers rentals without a price, and the sale rules only cover owned
            // vehicles.
            if (Abloesbar)
                return Anzeigetext.Text("Zurückgeben beendet die Miete, Geld gibt es dafür keines. ") + Anzeigetext.Text("Kaufen kostet {0:N0} {1}, der LKW bleibt, wie er ist.", Abloesepreis, Zeichen);
            return IstMiete
                ? Anzeigetext.Text("Der LKW geht an den Vermieter zurück und die Miete endet. Geld gibt es ") + Anzeigetext.Text("dafür keines, die laufende Woche ist bezahlt.")
                : Verkaufsregeln.Hinweis(Kaufpreis, GefahreneKm, Zeichen);
        }
    }

    /// <summary>Der Ablösepreis einer Miete nach den Mietregeln.</summary>
    public decimal Abloesepreis => Mietregeln.Abloese(Kaufpreis);

    /// <summary>Ob die Miete ablösbar ist. Eine Miete, die in den Daten keinen Kaufpreis
    /// hat, kennt auch keine Ablöse.</summary>
    public bool Abloesbar => IstMiete && KaufpreisCents > 0;

    /// <summary>Marke und Modell zusammen, auch wenn der Spielstand einen Eigennamen hat.</summary>
    public string Kennung => string.Join(" ", new[] { Marke, Modell }.Where(teil => teil.Length > 0));

    /// <summary>Ohne Eigennamen zählt die Typenkennung genauso als Name.</summary>
    public string Anzeigename => string.IsNullOrEmpty(Eigenname) ? Kennung : Eigenname;

    /// <summary>Ob der Spielstand dem LKW überhaupt einen Eigennamen gibt.</summary>
    public bool HatEigennamen => !string.IsNullOrEmpty(Eigenname);

    /// <summary>Ob das Fahrzeug einem Fahrer zugewiesen ist.</summary>
    public bool Zugewiesen => !string.IsNullOrEmpty(Fahrer);

    /// <summary>Die Fahrerspalte, wenn das Fahrzeug überhaupt einem Fahrer zugeteilt ist.</summary>
    public string Fahrertext => Zugewiesen ? Fahrer : Anzeigetext.Text("Niemandem zugewiesen");

    /// <summary>Der Hinweis neben dem Fahrer, wenn das Fahrzeug niemandem zugewiesen ist.</summary>
    public string FahrerWarnung => Zugewiesen ? "" : Fahrertext;

    /// <summary>Ob der Hinweis neben dem Fahrer steht.</summary>
    public bool HatFahrerWarnung => !Zugewiesen;

    /// <summary>Die Laufleistung als Text.</summary>
    public string Laufleistung => $"{GefahreneKm:N0} km gefahren";

    /// <summary>Ob der Spielstand dem LKW ein Kennzeichen gibt.</summary>
    public bool HatKennzeichen => !string.IsNullOrEmpty(Kennzeichen);

    /// <summary>Kennzeichen ohne Schild ist keines.</summary>
    public string Kennzeichentext => Kennzeichen is { Length: > 0 } kennzeichen ? kennzeichen : Anzeigetext.Text("ohne Kennzeichen");

    /// <summary>Der Dateiname des Fahrzeugbilds zu Marke und Modell.</summary>
    public string Bildname => Fahrzeugbild.Datei(Marke, Modell);

    /// <summary>Der Bildordner nach Spiel und Fahrzeugart.</summary>
    public string Bildordner => Fahrzeugbild.Ordner(Spiel, IstAnhaenger);
}
