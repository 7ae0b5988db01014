namespace MibeNix.Contracts.Companies;

/// <summary>
/// Ein Fahrzeug, so wie die Verwaltung es unter einer Nummer zeigt.
/// </summary>
public sealed partial class Adminfahrzeug
{
    /// <summary>Nummer des Fahrzeugs.</summary>
    public int Id { get; init; }

    /// <summary>Anhänger oder Zugmaschine.</summary>
    public bool IstAnhaenger { get; init; }

    /// <summary>Kennzeichen vom Schild, vielleicht leer.</summary>
    public string? Kennzeichen { get; init; }

    /// <summary>Vom Fahrer vergebener Name, vielleicht leer.</summary>
    public string? CustomName { get; init; }

    /// <summary>Name der Spedition, vielleicht leer, wenn der Wagen bei keiner steht.</summary>
    public string? Spedition { get; init; }

    /// <summary>Nummer der Spedition, <c>null</c> ohne Spedition.</summary>
    public int? CompanyId { get; init; }

    /// <summary>Wo er steht, vielleicht leer.</summary>
    public string? Standort { get; init; }

    /// <summary>Gefahrene Kilometer.</summary>
    public float Km { get; init; }

    /// <summary>Nummer des Fahrers, der den Wagen gerade hat.</summary>
    public int? FahrerId { get; init; }

    /// <summary>Benutzername des Fahrers dazu, nur zur Anzeige.</summary>
    public string? Fahrer { get; init; }

    /// <summary>Seit wann der Wagen in der Werkstatt steht.</summary>
    public DateTime? InWerkstattSeit { get; init; }

    /// <summary>Wann die Reparatur fertig ist.</summary>
    public DateTime? FertigAm { get; init; }

    /// <summary>Der Wagen ist gemietet und kein gekauftes Eigentum.</summary>
    public bool IstMiete { get; init; }

    /// <summary>Ende der Mietzeit.</summary>
    public DateTime? MieteBis { get; init; }

    /// <summary>Ein Werkstattauftrag ist noch offen.</summary>
    public bool WerkstattLaeuft { get; init; }

    /// <summary>Spiel, zu dem der Wagen gehört.</summary>
    public int Spiel { get; init; }

    /// <summary>Wie das Spiel den Wagen nennt.</summary>
    public string Bezeichnung { get; init; } = "";

    /// <summary>Stadt der Niederlassung.</summary>
    public string Stadt { get; init; } = "";

    /// <summary>LKW oder Anhänger, für die Zeile unter der Überschrift.</summary>
    public string Art => IstAnhaenger ? "Anhänger" : "LKW";

    /// <summary>In der Werkstatt und kein Auftrag mehr offen, dann darf die Firma ihn abholen.</summary>
    public bool KannAusWerkstatt => InWerkstatt && !WerkstattLaeuft;

    /// <summary>Steht seit einem Zeitpunkt in der Werkstatt.</summary>
    public bool InWerkstatt => InWerkstattSeit is not null;

    /// <summary>Ein Fahrer hat den Wagen gerade.</summary>
    public bool HatFahrer => FahrerId is not null;

    /// <summary>Gehört zu einer Spedition mit Nummer und Namen.</summary>
    public bool HatSpedition => CompanyId is not null && !string.IsNullOrEmpty(Spedition);

    /// <summary>Wie das Schild am Wagen beschriftet wird. Werkstatt geht vor, dann Miete, dann Fahrer.</summary>
    public string Schildart => InWerkstatt ? "werkstatt" :
        IstMiete ? "miete" :
        HatFahrer ? "vergeben" : "frei";

    /// <summary>
    /// This mirrors the Schildart keys one for one. A new key added there without a branch here
    /// falls through to "Frei".
    /// </summary>
    public string Schildtext =>
        Schildart == "werkstatt" ? "In Werkstatt" :
        Schildart == "miete" ? "Miete" :
        Schildart == "vergeben" ? "Vergeben" : "Frei";

    /// <summary>Art, Kennzeichen, Spedition, Stadt, Lage, Kilometer, Fahrer, was an dem Wagen interessiert, in einer Zeile.</summary>
    public string Zeile
    {
        // The parts are Art, then plate, then company, then branch, all joined with " · ". An
        // empty plate, company or branch gets a placeholder, so the line always has at least its
        // first four parts plus km and driver.
        get
        {
            var teile = new List<string> { Art, string.IsNullOrEmpty(Kennzeichen) ? "ohne Kennzeichen" : Kennzeichen,
                string.IsNullOrEmpty(Spedition) ? "ohne Spedition" : Spedition,
                Stadt.Length > 0 ? "Niederlassung " + Stadt : "ohne Niederlassung" };
            // The location is added only when it differs from the branch city, so a vehicle
            // standing at home does not repeat the city. The comparison is ordinal and
            // case-sensitive.
            if (!string.IsNullOrEmpty(Standort) && Standort != Stadt) teile.Add("steht in " + Standort);
            // N0 uses the current culture's grouping and rounds away the fraction of the float, so
            // 12345.6 shows as "12,346 km" or "12.346 km" depending on culture.
            teile.Add($"{Km:N0} km");
            teile.Add(string.IsNullOrEmpty(Fahrer) ? "kein Fahrer" : "Fahrer " + Fahrer);
            return string.Join(" · ", teile);
        }
    }

    /// <summary>Seit wann er in der Werkstatt steht und bis wann die Reparatur dauert.</summary>
    public string Werkstattzeile
    {
        // The order matters. A running work order takes precedence over any finish time, and a
        // finish time already past or missing counts as no order open.
        get
        {
            // Without an entry time the property returns an empty string, not null, so callers can
            // test Length.
            if (InWerkstattSeit is not { } seit) return "";
            // The stored value is treated as UTC whatever its Kind before converting, so a value
            // read back with Kind Unspecified is not shifted twice or left unshifted.
            var zeile = $"In der Werkstatt seit {DateTime.SpecifyKind(seit, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}";
            if (WerkstattLaeuft) return zeile + ", Werkstattauftrag läuft";
            // A finish time at or before now is treated like a missing one. FertigAm is compared
            // as stored against UtcNow, so it is assumed to hold UTC.
            if (FertigAm is not { } bis || bis <= DateTime.UtcNow) return zeile + ", kein Auftrag offen";
            return zeile + $", Reparatur bis {DateTime.SpecifyKind(bis, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}";
        }
    }

    /// <summary>Die große Zeile über der Nummer, der Fahrername ist schöner als der Katalogname.</summary>
    public string Ueberschrift => CustomName is { Length: > 0 } name ? name
        : Bezeichnung.Length > 0 ? Bezeichnung : Art;

    /// <summary>Kennzeichen, wo es eins gibt, erst dadurch ist der Wagen wiederzuerkennen.</summary>
    public string Untertitel =>
        $"{Art} · {Kennzeichen ?? "ohne Kennzeichen"} · {Stadt} · Nummer {Id}";
}

/// <summary>Die Neuvergabe eines Kennzeichens mit Grund.</summary>
public sealed record Kennzeichenwunsch(bool IstAnhaenger, string Kennzeichen, string Grund);

/// <summary>Ein Eingriff am Fahrzeug mit Grund.</summary>
public sealed record Fahrzeugeingriff(bool IstAnhaenger, string Grund);

/// <summary>Die Zahlen und die Rechte um den Fuhrpark.</summary>
public static class Fuhrparkpflegeregeln
{
    /// <summary>Mehr als 100 Wagen lädt die Verwaltung nicht.</summary>
    public const int Hoechstzahl = 100;

    /// <summary>Wer die Speditionen in der Verwaltung sehen darf.</summary>
    public static bool DarfSehen(Systemrolle rolle) => Adminbereiche.Darf(rolle, Adminbereich.Speditionen);

    /// <summary>Eingriffe am Fahrzeug, ab Co-Gründer.</summary>
    public static bool DarfEingreifen(Systemrolle rolle) => (int)rolle >= (int)Systemrolle.CoGruender;
}

/// <summary>Die Regeln für neue Kennzeichen.</summary>
public static class Kennzeichenregeln
{
    /// <summary>Mehr Stellen passen nicht aufs Schild.</summary>
    public const int KennzeichenHoechstens = 16;

    /// <summary>Der Grund braucht mindestens drei Zeichen.</summary>
    public const int GrundMindestens = 3;

    /// <summary>
    /// The reason may be at most 300 characters after trimming, which GrundTaugt checks.
    /// </summary>
    public const int GrundHoechstens = 300;

    /// <summary>Mehr als 50 Wünsche lädt die Verwaltung nicht.</summary>
    public const int Hoechstzahl = 50;

    /// <summary>Kennzeichen ändern, ab Co-Gründer.</summary>
    public static bool DarfAendern(Systemrolle rolle) => (int)rolle >= (int)Systemrolle.CoGruender;

    /// <summary>Nicht länger, als aufs Schild geht, und ohne Steuerzeichen.</summary>
    public static bool KennzeichenTaugt(string? kennzeichen)
    {
        // Null counts as empty, and an empty plate passes, since only the upper bound is checked.
        // Surrounding whitespace is trimmed before the length and control-character tests, so "
        // AB 123  " is measured as 6.
        var nummer = (kennzeichen ?? "").Trim();
        return nummer.Length <= KennzeichenHoechstens && !nummer.Any(char.IsControl);
    }

    /// <summary>Der Grund muss zwischen Mindest- und Höchstlänge liegen.</summary>
    public static bool GrundTaugt(string? grund)
    {
        // Trimming first stops whitespace from padding a reason to the minimum. "  ab  " has
        // length 2 and fails, and null fails too.
        var lang = (grund ?? "").Trim().Length;
        return lang >= GrundMindestens && lang <= GrundHoechstens;
    }
}

/// <summary>Eine der vorgefertigten Mitteilungen mit festem Titel und Text.</summary>
public sealed class Nachrichtenvorlage
{
    /// <summary>
    /// Shown as the message subject. Empty by default, never null.
    /// </summary>
    public string Titel { get; init; } = "";
    public string Text { get; init; } = "";
}

/// <summary>Die Mitteilungen, die die Verwaltung an die Fahrer schicken darf.</summary>
public static class Nachrichtenvorlagen
{
    /// <summary>
    /// The order here is the order offered to administrators, and it is fixed at start-up because
    /// the array is only exposed read-only.
    /// </summary>
    public static readonly IReadOnlyList<Nachrichtenvorlage> Alle = new[]
    {
        new Nachrichtenvorlage { Titel = "Wir haben deine Meldung",
            Text = "Danke für deine Meldung. Wir sehen uns die Sache an und melden uns, sobald wir mehr wissen." },
        new Nachrichtenvorlage { Titel = "Bitte aktualisiere deine App",
            Text = "Deine Fassung ist nicht mehr die aktuelle. Starte die App einmal neu, dann holt sie sich das Update von selbst." },
        new Nachrichtenvorlage { Titel = "Deine Fahrt wurde richtiggestellt",
            Text = "Wir haben deine Fahrt angepasst. Schau bitte noch einmal ins Logbuch, ob jetzt alles stimmt." },
        new Nachrichtenvorlage { Titel = "Telemetrie einrichten",
            Text = "Damit deine Fahrten gezählt werden, muss die Erweiterung im Spiel liegen. Unter Profil, Einstellungen steht der Knopf zum Prüfen. Danach das Spiel einmal neu starten." },
    };
}
