namespace MibeNix.Contracts.Jobs;

/// <summary>
/// Zusammenfassung des beendeten Auftrags. Optionale Felder mit `null` bedeuten „nicht gemessen".
/// </summary>
public sealed record Auftragsende(
    /// Auszahlung des Auftrags.
    decimal Erloes,
    /// Gefahrene Kilometer.
    float GefahrenKm,
    /// Im Auftrag nachgetankter Sprit insgesamt, in Litern.
    float GetankteLiter,
    /// Wie oft unterwegs nachgetankt wurde.
    int Tankstopps,
    /// Frachtschaden in Prozent (0-100).
    float FrachtSchadenProzent,
    /// Anhängerschaden in Prozent (0-100).
    float AnhaengerSchadenProzent,
    /// Höchstgeschwindigkeit in km/h.
    int Hoechsttempo,
    /// Marke des gefahrenen Lkw.
    string LkwMarke,
    /// Reine Modell-Bezeichnung des Trucks.
    string LkwName,
    /// Von-Stadt des Auftrags.
    string VonStadt,
    /// Nach-Stadt des Auftrags.
    string NachStadt,
    /// Von-Firma des Auftrags.
    string VonFirma,
    /// Nach-Firma des Auftrags.
    string NachFirma,
    /// Fracht-Masse in Kilogramm.
    float FrachtKg)
{
    /// Verschleiß Motor in Prozent (null = nicht gemessen).
    public float? VerschleissMotor { get; init; }

    /// Verschleiß Fahrgestell in Prozent (null = nicht gemessen).
    public float? VerschleissFahrgestell { get; init; }

    /// Verschleiß Reifen in Prozent (null = nicht gemessen).
    public float? VerschleissReifen { get; init; }

    /// True, wenn mindestens ein Lkw-Verschleißwert über 0 gemeldet wurde.
    public bool ZustandGemeldet =>
        this.VerschleissMotor > 0f || VerschleissFahrgestell > 0f || VerschleissReifen > 0f || VerschleissGetriebe > 0f || VerschleissKabine > 0f;

    /// Verschleiß Getriebe in Prozent (null = nicht gemessen).
    public float? VerschleissGetriebe { get; init; }

    /// Verschleiß Kabine in Prozent (null = nicht gemessen).
    public float? VerschleissKabine { get; init; }

    /// Verschleiß Anhänger-Fahrgestell in Prozent (null = nicht gemessen).
    public float? AnhaengerFahrgestell { get; init; }

    /// Verschleiß Anhänger-Aufbau in Prozent (null = nicht gemessen).
    public float? AnhaengerAufbau { get; init; }

    /// Verschleiß Anhänger-Reifen in Prozent (null = nicht gemessen).
    public float? AnhaengerReifen { get; init; }

    /// True, wenn mindestens ein Anhänger-Verschleißwert über 0 gemeldet wurde.
    public bool AnhaengerteileGemeldet =>
        this.AnhaengerFahrgestell is > 0f || AnhaengerAufbau > 0f || AnhaengerReifen > 0f;

    /// `true` = Autopark war aktiv (null = unbekannt).
    public bool? Autopark { get; init; }

    /// `true` = Autoload war aktiv (null = unbekannt).
    public bool? Autoload { get; init; }

    /// Fahrstil: Sekunden im guten Drehzahlbereich.
    public int? StilFahrSekunden { get; init; }

    /// Fahrstil: Sekunden mit zu hoher Drehzahl.
    public int? StilZuSchnellSekunden { get; init; }

    /// Fahrstil: Anzahl der Vollbremsungen.
    public int? StilVollbremsungen { get; init; }

    /// Fahrstil: verbrauchter Sprit in Litern.
    public float? StilLiter { get; init; }

    /// Fahrhilfe: gemessene Lenkstreuung.
    public float? BotLenkStreuung { get; init; }

    /// Fahrhilfe: Anteil der Fahrt ohne Eingabe, in Prozent.
    public float? BotOhneEingabeProzent { get; init; }

    /// Fahrhilfe: längste Ruhephase in Sekunden.
    public int? BotLaengsteRuheSek { get; init; }

    /// Fahrhilfe: gemessener Taktwert.
    public float? BotTaktwert { get; init; }

    /// Fahrhilfe: Art des Eingabegeräts.
    public int? BotGeraeteart { get; init; }

    /// Fahrhilfe: Auftrag von der Auswertung ausgenommen.
    public bool? BotAusgenommen { get; init; }

    /// Fahrhilfe: Anteil der Fahrt mit Tempomat, in Prozent.
    public float? BotTempomatProzent { get; init; }

    /// Gemessene Spritkosten des Auftrags.
    public decimal? GemesseneSpritkosten { get; init; }

    /// Kosten für Fährfahrten.
    public decimal? FaehreKosten { get; init; }

    /// Kosten für Zugfahrten.
    public decimal? ZugKosten { get; init; }

    /// Ob die Strecke unauffällig war.
    public bool? StreckeUnauffaellig { get; init; }

    /// Anzahl der Fahrgäste.
    public int? Fahrgaeste { get; init; }

    /// Zufriedenheit mit dem Auftrag.
    public float? Zufriedenheit { get; init; }

    /// Verspätung am Zielort in Minuten.
    public int? VerspaetungMinuten { get; init; }

    /// Kennung der Von-Stadt.
    public string VonStadtKennung { get; init; }

    /// Kennung der Nach-Stadt.
    public string NachStadtKennung { get; init; }
}
