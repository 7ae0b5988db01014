/*
 * Data shapes for looking up user accounts: a slim search hit, the full profile that Aktenregeln
 * evaluates, and small rows for trips, tickets and assigned trucks. Every property is set once
 * through init and the display lines are computed properties, so their text is rebuilt on each
 * read; Zuletztzeile and Overlayzeile also read DateTime.UtcNow each time. Stored timestamps are
 * treated as UTC and converted to local time only when formatted.
 */
namespace MibeNix.Contracts.Companies;

// Der schmale Eintrag der Suchergebnisse: nur, was die Liste anzeigt.
public sealed class Benutzerzeile
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string AvatarUrl { get; init; } = "";
    public string? Spedition { get; init; }
    public Systemrolle Systemrolle { get; init; }
    public bool Gesperrt { get; init; }
    public bool Online { get; init; }
    public DateTime? Zuletzt { get; init; }

    // Die Verbindung in Klartext für die zweite Zeile des Treffers: online oder zuletzt am,
    // mit Zeitangabe. Leer, wenn keine Verbindung bekannt ist.
    public string Zuletztzeile => Online
        ? "gerade in der App"
        : Zuletzt is { } zuletzt ? Benutzerregeln.Vor(zuletzt, DateTime.UtcNow) : "";

    // Die zweite Zeile des Treffers: Spedition, Nummer und zuletzt dabei.
    public string Unterzeile => Zuletztzeile.Length > 0 ? Untertitel + " · " + Zuletztzeile : Untertitel;

    /// <summary>
    /// Example: Spedition name S and Id 7 gives "S · Nummer 7", without one "Ohne Spedition ·
    /// Nummer 7"; Unterzeile appends the connection text only when Zuletztzeile is not empty.
    /// </summary>
    public string Untertitel => string.IsNullOrEmpty(Spedition) ? $"Ohne Spedition · Nummer {Id}" : $"{Spedition} · Nummer {Id}";

    // Die Notiz am Rand des Eintrags: der Rang oder die Sperre. Eine Sperre schlägt einen
    // Systemrang; ohne beides bleibt die Zeile still.
    public string Randnotiz => Gesperrt
        ? "Gesperrt"
        : Systemrolle == Systemrolle.Keiner
            ? ""
            : Systemrollen.Name(Systemrolle);
}

/// <summary>
/// Full profile read by Aktenregeln.Pruefungen, Schritte and Abos; the lists default to empty
/// arrays, so those methods can count and index them without null checks.
/// </summary>
public sealed class Benutzersteckbrief
{
    public int Id { get; init; }
    public string Name { get; init; } = "";
    public string AvatarUrl { get; init; } = "";
    public string SteamId { get; init; } = "";
    public string? Spedition { get; init; }
    public int? SpeditionId { get; init; }
    public string? Rolle { get; init; }
    public Systemrolle Systemrolle { get; init; }
    public DateTime Angemeldet { get; init; }
    public DateTime Zuletzt { get; init; }
    public bool Gesperrt { get; init; }
    public string? SperrGrund { get; init; }
    public DateTime? SperrBis { get; init; }
    public string? GesperrtVon { get; init; }
    public string? AppVersion { get; init; }
    public bool Zweitfenster { get; init; }
    public long Rechte { get; init; }
    public int Fahrten { get; init; }
    public int OffeneFahrten { get; init; }
    public int AbgebrocheneFahrten { get; init; }
    public long GefahreneKm { get; init; }
    /// <summary>
    /// Raw number passed with the two overlay dates to Overlayaboregeln.Wirksam, which decides the
    /// shown state.
    /// </summary>
    public int Overlaystatus { get; init; }
    public DateTime? OverlayProbeBis { get; init; }
    public DateTime? OverlayGueltigBis { get; init; }
    public Rollenwechselanfrage? Rollenwechsel { get; init; }
    public bool Online { get; init; }
    public bool ZeigeRollenwechsel => Rollenwechsel is not null;
    public bool AufOpenBeta { get; init; }
    /// <summary>
    /// Compared against AppVersion by Aktenregeln.FassungAlt; while it is empty it does not parse,
    /// so no version is reported as old.
    /// </summary>
    public string AktuelleFassung { get; init; } = "";

    // Die Handy-App fürs Profil.
    public DateTime? HandyGekauftAm { get; init; }
    public DateTime? HandyProbeBis { get; init; }
    public bool HandyUeberApple { get; init; }
    public bool HandyFreigabe { get; init; }
    public string? HandyGeraet { get; init; }

    // Der Bot als eigene Prüfung. Null heißt: keine Bot-Prüfung in der Akte.
    public Botzusammenfassung? Bot { get; init; }
    public string Rollenwechselzeile => Rollenwechsel?.Steckbriefzeile ?? "";
    /// <summary>
    /// Depends only on LetzteFahrten, not on the Fahrten counter.
    /// </summary>
    public bool HatFahrten => LetzteFahrten.Count > 0;
    public IReadOnlyList<Steckbrieffahrt> LetzteFahrten { get; init; } = Array.Empty<Steckbrieffahrt>();
    public IReadOnlyList<Steckbriefticket> OffeneTickets { get; init; } = Array.Empty<Steckbriefticket>();
    public bool HatTickets => OffeneTickets.Count > 0;
    public IReadOnlyList<Fuehrerschein> Fuehrerscheine { get; init; } = Array.Empty<Fuehrerschein>();

    // Verwarnungen, Teamnotizen, Ereignislogs und Verlauf.
    public IReadOnlyList<Verwarnung> Verwarnungen { get; init; } = Array.Empty<Verwarnung>();
    public IReadOnlyList<Teamnotiz> Teamnotizen { get; init; } = Array.Empty<Teamnotiz>();
    public IReadOnlyList<Aktenlog> Ereignislogs { get; init; } = Array.Empty<Aktenlog>();
    public IReadOnlyList<Akteneintrag> Verlauf { get; init; } = Array.Empty<Akteneintrag>();
    public IReadOnlyList<ZugewiesenerLkw> Lkw { get; init; } = Array.Empty<ZugewiesenerLkw>();

    /// <summary>
    /// Example: Rolle "Fahrer" with three granted entries gives "Fahrer · 3 Rechte"; a null or
    /// empty Rolle shows "Ohne Rolle".
    /// </summary>
    public string Rechtekurz => $"{(Rolle is { Length: > 0 } ? Rolle : "Ohne Rolle")} · {Rechtenamen.Count} Rechte";

    public string Overlayzeile
    {
        get
        {
            var jetzt = DateTime.UtcNow;
            // Same mapping as the overlay row in Aktenregeln.Abos, but it reads the clock itself
            // and its fallback text is "nicht freigeschaltet" instead of "kein Abo".
            var zustand = (OverlayAboStatus)Overlayaboregeln.Wirksam(Overlaystatus, OverlayProbeBis, OverlayGueltigBis, jetzt);
            return zustand switch
            {
                OverlayAboStatus.Probezeit => "Ingame-Overlay: Probezeit. " + Overlayaboregeln.Laufzeit(OverlayProbeBis, jetzt),
                OverlayAboStatus.Aktiv => OverlayGueltigBis is null
                    ? "Ingame-Overlay: gekauft"
                    : "Ingame-Overlay: gekauft. " + Overlayaboregeln.Laufzeit(OverlayGueltigBis, jetzt),
                OverlayAboStatus.WartetAufEinloesung => "Ingame-Overlay: bezahlt, Produktschlüssel noch nicht eingelöst",
                OverlayAboStatus.Abgelaufen => "Ingame-Overlay: abgelaufen",
                _ => "Ingame-Overlay: nicht freigeschaltet",
            };
        }
    }

    /// <summary>
    /// Three cases: no Spedition, the Spedition alone when Rolle is empty, or both joined.
    /// </summary>
    public string Speditionszeile => string.IsNullOrEmpty(Spedition)
        ? "In keiner Spedition"
        : string.IsNullOrEmpty(Rolle)
            ? Spedition!
            : $"{Spedition} · {Rolle}";

    public string Rangzeile => Systemrolle == Systemrolle.Keiner
        ? "Kein Systemrang"
        : Systemrollen.Name(Systemrolle);

    /// <summary>
    /// Filters the whole catalogue in its own order with Rechtekatalog.Erlaubt against Rechte and
    /// builds a new list on every access, which Rechtekurz and Rechtezeile each trigger.
    /// </summary>
    public IReadOnlyList<string> Rechtenamen => Rechtekatalog.AlleEintraege
        .Where(eintrag => Rechtekatalog.Erlaubt(Rechte, eintrag.Wert))
        .Select(eintrag => eintrag.Name)
        .ToList();

    public string Rechtezeile => Rechtenamen.Count == 0
        ? "Keine Rechte in der Spedition"
        : string.Join(" · ", Rechtenamen);

    public string Fassungszeile => string.IsNullOrEmpty(AppVersion)
        ? "Fassung unbekannt"
        : $"Fassung {AppVersion}";

    public DateTime AngemeldetOrt => DateTime.SpecifyKind(Angemeldet, DateTimeKind.Utc).ToLocalTime();
    public DateTime ZuletztOrt => DateTime.SpecifyKind(Zuletzt, DateTimeKind.Utc).ToLocalTime();

    public string Sperrzeile
    {
        get
        {
            if (!Gesperrt)
            {
                return "Konto ist offen";
            }
            // The block end here includes the time of day, unlike the date-only text in
            // Aktenregeln.
            var bis = SperrBis is { } sperre
                ? $"bis {DateTime.SpecifyKind(sperre, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}"
                : "ohne Ende";
            var wer = string.IsNullOrEmpty(GesperrtVon) ? "" : $", von {GesperrtVon}";
            return $"Gesperrt {bis}{wer}";
        }
    }

    public bool HatLkw => Lkw.Count > 0;
    /// <summary>
    /// Flags only accounts in a Spedition; without SpeditionId an empty truck list raises no
    /// warning. Aktenregeln.Schritte turns this into a step.
    /// </summary>
    public bool ZeigeLkwWarnung => SpeditionId is not null && !HatLkw;
    public string Lkwwarnung => "Kein LKW zugewiesen. Ohne Zuweisung (Kauf oder Miete) kann er keine Fracht fahren.";
}

public sealed class Steckbrieffahrt
{
    public int Id { get; init; }
    public string Fracht { get; init; } = "";
    public string Von { get; init; } = "";
    public string Nach { get; init; } = "";
    public int Status { get; init; }
    public bool Abgerechnet { get; init; }
    public DateTime Gestartet { get; init; }
    public float Km { get; init; }

    /// <summary>
    /// Status 0 and 2 have fixed texts; every other value falls back to the billed flag.
    /// </summary>
    public string Zustand => Status switch
    {
        0 => "läuft",
        2 => "abgebrochen",
        _ => Abgerechnet ? "abgerechnet" : "offen",
    };

    /// <summary>
    /// Km is printed without decimals in the current culture's number format.
    /// </summary>
    public string Zeile => $"{DateTime.SpecifyKind(Gestartet, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm} · #{Id} · {Fracht} · {Von} nach {Nach} · {Km:N0} km · {Zustand}";
}

public sealed class Steckbriefticket
{
    public int Id { get; init; }
    public string Betreff { get; init; } = "";
    public string Zeile => $"#{Id} · {Betreff}";
}

public sealed class ZugewiesenerLkw
{
    public int Spiel { get; init; }
    public string Marke { get; init; } = "";
    public string Modell { get; init; } = "";
    public string Eigenname { get; init; } = "";
    public string Kennzeichen { get; init; } = "";
    public bool IstMiete { get; init; }

    /// <summary>
    /// Only 1 maps to ATS; every other value, 0 included, shows as ETS2.
    /// </summary>
    public string Spielname => Spiel == 1 ? "ATS" : "ETS2";

    public string Fahrzeugname
    {
        get
        {
            // Trim drops the joining space when Marke or Modell is empty. Example: Marke "M",
            // Modell "X", Eigenname "Rot" gives "M X (Rot)"; only Eigenname gives "Rot"; nothing
            // at all gives "Unbekannt".
            var basename = (Marke + " " + Modell).Trim();
            if (Eigenname.Length > 0)
            {
                return basename.Length > 0 ? basename + " (" + Eigenname + ")" : Eigenname;
            }
            return basename.Length > 0 ? basename : "Unbekannt";
        }
    }

    public string Artname => IstMiete ? "Miete" : "Kauf";

    public string Zeile
    {
        get
        {
            var kennzeichen = Kennzeichen.Length > 0 ? Kennzeichen : "ohne Kennzeichen";
            return $"{Spielname} · {Fahrzeugname} · {kennzeichen} · {Artname}";
        }
    }
}

/// <summary>
/// Positional record, so two instances are equal when Sperren, Grund and Bis all match.
/// </summary>
public sealed record Sperrwunsch(bool Sperren, string Grund, DateTime? Bis);
