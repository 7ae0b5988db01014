using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>Alles, was die Verbindungsseite aus der Spuranzeige lesen und weiterreichen kann.</summary>
public sealed record TelemetrieStand(TelemetrieZustand Zustand, string? Spiel = null, int Tempo = 0)
{
    /// <summary>Kennung des Frachtmarkts als Herkunft eines Auftrags.</summary>
    public const string Frachtmarktkennung = "cargo_market";

    /// <summary>
    /// Warum der Lkw gerade nicht fahren darf - oder "" wenn er es kann. Aus dem Spiel gelesen.
    /// </summary>
    public string Hindernis { get; init; } = "";

    /// <summary>Erlaubtes Tempo an der Stelle, in Stundenkilometern. Aus dem Spiel gelesen, 0 bedeutet unbekannt.</summary>
    public int TempoLimit { get; init; } = 0;

    /// <summary>Stellung des Tempomaten in Stundenkilometern. 0 bedeutet aus.</summary>
    public int Tempomat { get; init; } = 0;

    /// <summary>Gewählter Gang. Negativ bedeutet Rückwärtsgang, 0 Leerlauf.</summary>
    public int Gang { get; init; } = 0;

    /// <summary>Spielminuten seit Mitternacht des aktuellen Tages.</summary>
    public int SpielMinuten { get; init; } = 0;

    /// <summary>Tachostand in Kilometern.</summary>
    public float TachoKm { get; init; } = 0;

    /// <summary>Füllstand im Tank. Aus dem Spiel gelesen.</summary>
    public float TankLiter { get; init; } = 0;

    /// <summary>Nennfassung des Tanks. Aus dem Spiel gelesen.</summary>
    public float TankGroesse { get; init; } = 0;

    /// <summary>Noch möglicher Fahrweg mit dem aktuellen Treibstoffvorrat, in Kilometern.</summary>
    public float ReichweiteKm { get; init; } = 0;

    /// <summary>Tatsächlicher Treibstoffverbrauch je gefahrenem Kilometer aus dem Spiel, 0 bedeutet unbekannt.</summary>
    public float VerbrauchProKm { get; init; } = 0;

    /// <summary>Schaden am Motor, 0.0 bis 1.0. Aus dem Spiel gelesen.</summary>
    public float VerschleissMotor { get; init; } = 0;

    /// <summary>Schaden am Fahrgestell, 0.0 bis 1.0. Aus dem Spiel gelesen.</summary>
    public float VerschleissFahrgestell { get; init; } = 0;

    /// <summary>Reifenzustand, 0.0 bis 1.0. Aus dem Spiel gelesen.</summary>
    public float VerschleissReifen { get; init; } = 0;

    /// <summary>Schaden am Getriebe, 0.0 bis 1.0.</summary>
    public float VerschleissGetriebe { get; init; } = 0;

    /// <summary>Schaden an der Kabine, 0.0 bis 1.0.</summary>
    public float VerschleissKabine { get; init; } = 0;

    /// <summary>Name der gewählten Lkw-Marke aus dem Spiel, "" bevor das Spiel ihn meldet.</summary>
    public string LkwMarke { get; init; } = "";

    /// <summary>Name des gewählten Lkw-Eintrags aus dem Spiel.</summary>
    public string LkwName { get; init; } = "";

    /// <summary>Kennzeichen des gewählten Lkw-Eintrags aus dem Spiel.</summary>
    public string Kennzeichen { get; init; } = "";

    /// <summary>Land, zu dem das Kennzeichen gehört, "" bevor das Spiel es meldet.</summary>
    public string KennzeichenLand { get; init; } = "";

    /// <summary>Herkunft des Spielauftrags, aus der Frachtkennung. "quick_job" steht für den Schnellmarkt.</summary>
    public string Auftragsmarkt { get; init; } = "";

    /// <summary>
    /// Die Gattung des gewählten Lkw, als Spielkennung. Trägt, was der Name nicht sagen kann: ob es ein Bus ist.
    /// </summary>
    public string LkwKennung { get; init; } = "";

    /// <summary>Ob der Auftrag über den Schnellmarkt kam, aus dem Herkunftsfeld der Frachtkennung.</summary>
    public bool Schnellauftrag => Auftragsmarkt == "quick_job";

    /// <summary>Ob der gewählte Lkw ein Bus ist, aus der Gattung des Spiels.</summary>
    public bool ImBus => Busmodelle.IstBus(LkwKennung);

    /// <summary>Trägt der Fahrer einen Anhänger.</summary>
    public bool AnhaengerDran { get; init; } = false;

    /// <summary>Platznummer des aktiven Anhängers, 0 oder höher. -1 bedeutet keiner.</summary>
    public int AnhaengerPlatz { get; init; } = -1;

    /// <summary>Name des Anhängermusters aus dem Spiel.</summary>
    public string AnhaengerMuster { get; init; } = "";

    /// <summary>Schaden des angekuppelten Anhängers im Ganzen, 0.0 unbeschädigt bis 1.0 Totalschaden.
    /// Mit AnhaengerVerschleissBekannt unterscheiden, ob -1 kam.</summary>
    public float VerschleissAnhaenger { get; init; } = 0;

    /// <summary>Schaden am Aufbau des Anhängers, 0.0 bis 1.0. Mit AnhaengerVerschleissBekannt prüfen, ob -1 kam.</summary>
    public float VerschleissAnhaengerAufbau { get; init; } = 0;

    /// <summary>Reifenschaden des Anhängers, 0.0 bis 1.0. Mit AnhaengerVerschleissBekannt prüfen, ob -1 kam.</summary>
    public float VerschleissAnhaengerReifen { get; init; } = 0;

    /// <summary>Ob die Schadenswerte des Anhängers vom Spiel geliefert wurden. Die Bridge sendet -1, wenn nicht.</summary>
    public bool AnhaengerVerschleissBekannt { get; init; } = false;

    /// <summary>Name der Fracht auf dem Anhänger. "" wenn keine Fracht gemeldet ist.</summary>
    public string Fracht { get; init; } = "";

    /// <summary>Spielkennung der Fracht auf dem Anhänger, z.B. "machine_parts".</summary>
    public string FrachtKennung { get; init; } = "";

    /// <summary>Gewicht der geladenen Fracht in Kilogramm.</summary>
    public float FrachtKg { get; init; } = 0;

    /// <summary>Schaden der Fracht auf dem Anhänger, 0.0 unbeschädigt bis 1.0 total.</summary>
    public float FrachtSchaden { get; init; } = 0;

    /// <summary>Ergebnisschaden der abgelieferten Fracht, 0.0 bis 1.0. Ohne Ergebnis steht hier 0.</summary>
    public float FrachtSchadenGeliefert { get; init; } = 0;

    /// <summary>Ob der Anhänger beladen ist.</summary>
    public bool FrachtGeladen { get; init; } = false;

    /// <summary>Startstadt des Spielauftrags. "" wenn der Spieler frei fährt.</summary>
    public string VonStadt { get; init; } = "";

    /// <summary>Zielstadt des Spielauftrags.</summary>
    public string NachStadt { get; init; } = "";

    /// <summary>Firma am Start. "" bei Plätzen ohne Firmeneintrag.</summary>
    public string VonFirma { get; init; } = "";

    /// <summary>Firma am Ziel. "" bei Plätzen ohne Firmeneintrag.</summary>
    public string NachFirma { get; init; } = "";

    /// <summary>Startstadt als Stadtkennung des Spiels.</summary>
    public string VonStadtKennung { get; init; } = "";

    /// <summary>Zielstadt als Stadtkennung des Spiels.</summary>
    public string NachStadtKennung { get; init; } = "";

    /// <summary>Lieferfrist in Spielminuten.</summary>
    public uint Lieferfrist { get; init; } = 0;

    /// <summary>Strecke des Spielauftrags in Kilometern.</summary>
    public float GeplantKm { get; init; } = 0;

    /// <summary>Noch zu fahrender Rest in Kilometern.</summary>
    public float RestKm { get; init; } = 0;

    /// <summary>Restzeit bis zur Lieferfrist in Sekunden, sobald das Spiel sie meldet.</summary>
    public float RestSekunden { get; init; } = 0;

    /// <summary>Vereinbarter Auftragserlös.</summary>
    public long Erloes { get; init; } = 0;

    /// <summary>Fracht an Ort und Stelle abgeliefert.</summary>
    public bool Abgeliefert { get; init; } = false;

    /// <summary>Auftrag aufgegeben.</summary>
    public bool Abgebrochen { get; init; } = false;

    /// <summary>Weltposition des Lkw, X-Achse.</summary>
    public double WeltX { get; init; } = 0;

    /// <summary>Weltposition des Lkw, Z-Achse. Mit WeltX zusammen die Lage auf der Karte.</summary>
    public double WeltZ { get; init; } = 0;

    /// <summary>Der Lkw ist auf einer Fähre.</summary>
    public bool Faehre { get; init; } = false;

    /// <summary>Der Lkw fährt mit dem Zug.</summary>
    public bool Zug { get; init; } = false;

    /// <summary>Höhe des Lkw in der Welt.</summary>
    public double WeltY { get; init; } = 0;

    /// <summary>Fahrtrichtung des Lkw, aus dem Spiel gelesen.</summary>
    public float Richtung { get; init; } = 0;

    /// <summary>Gebündelter Wert des Warnlampenkanals. Einzelne Lampen liest man über die Schalter unten.</summary>
    public uint Warnlampen { get; init; } = 0;

    /// <summary>Gebündelter Wert des Lichteranzeigekanals.</summary>
    public uint Lichter { get; init; } = 0;

    /// <summary>Der Motor läuft.</summary>
    public bool MotorAn { get; init; } = false;

    /// <summary>Die Elektrik des Fahrzeugs ist unter Spannung.</summary>
    public bool ElektrikAn { get; init; } = false;

    /// <summary>Die Zündung ist vom Batteriekreis getrennt.</summary>
    public bool ZuendungGetrennt { get; init; } = false;

    /// <summary>Die Handbremse ist gesetzt.</summary>
    public bool Handbremse { get; init; } = false;

    /// <summary>AdBlue-Füllung in Litern.</summary>
    public float AdblueLiter { get; init; } = 0;

    /// <summary>Der Parkplatzhelfer ist eingeschaltet.</summary>
    public bool AutoPark { get; init; } = false;

    /// <summary>Der Verladehelfer ist eingeschaltet.</summary>
    public bool AutoLoad { get; init; } = false;

    /// <summary>Ob der gewählte Bus eine Buslinie fährt. False bei jedem Lkw. Die übrigen Bus-Felder sind dann leer.</summary>
    public bool Buslinie { get; init; } = false;

    /// <summary>Anzahl der Abschnitte der Buslinie.</summary>
    public int BusStrecken { get; init; } = 0;

    /// <summary>Index des aktuellen Abschnitts der Linie, von 0 an.</summary>
    public int BusStrecke { get; init; } = 0;

    /// <summary>Fahrgäste an Bord.</summary>
    public int BusFahrgaeste { get; init; } = 0;

    /// <summary>Zufriedenheit der Fahrgäste in Prozent, 0 bis 100.</summary>
    public float BusZufriedenheit { get; init; } = 0;

    /// <summary>Die Abschnitte der Buslinie. Leer außerhalb einer Linie.</summary>
    public IReadOnlyList<Busstrecke> Busstrecken { get; init; } = Array.Empty<Busstrecke>();

    /// <summary>Ziel des aktuellen Abschnitts. "" außerhalb einer Linie oder am Ende.</summary>
    public string NaechsterHalt
    {
        get
        {
            // The index comes from the game and may be negative or past the end, for example after
            // the final segment. The range check keeps the indexer from throwing and gives ""
            // instead.
            if (!Buslinie || BusStrecke < 0 || BusStrecke >= Busstrecken.Count)
                return "";
            // Each segment's Nach is its destination, so the current segment's Nach is the next
            // stop.
            return Busstrecken[BusStrecke].Nach;
        }
    }

    /// <summary>Die abgeleitete Besetzung: Einsteiger minus Aussteiger. Fällt sie unter 0, bleibt sie bei 0.</summary>
    public int FahrgaesteAnBord
    {
        get
        {
            // Outside a line the segment list is meant to be empty, but this early return yields 0
            // even if stale segments remain.
            if (!Buslinie)
                return 0;
            // Boarders are summed up to and including the current segment, but alighters only over
            // the segments before it. For example, with BusStrecke 1, Einsteiger 10 and 4 and
            // Aussteiger 3 and 2, this gives 14 minus 3, which is 11. Take tolerates out-of-range
            // counts: a negative count yields nothing, and a count past the end takes the whole
            // list.
            var auf = Busstrecken.Take(BusStrecke + 1).Sum(strecke => strecke.Einsteiger);
            // Take(BusStrecke) leaves out the current segment, so its Aussteiger are not
            // subtracted until the index moves on.
            var ab = Busstrecken.Take(BusStrecke).Sum(strecke => strecke.Aussteiger);
            // The game's counts can make alighters exceed boarders, so the result is floored at 0
            // rather than going negative.
            return Math.Max(0, auf - ab);
        }
    }

    /// <summary>Verspätung des letzten Abschnitts, an dessen Ende der Bus angekommen ist, in Minuten.</summary>
    public int LetzteVerspaetung
    {
        get
        {
            // This takes the last arrived segment in list order, not the one at BusStrecke. It
            // does not check Buslinie, so it reads whatever segments are present.
            var letzte = Busstrecken.LastOrDefault(strecke => strecke.Angekommen);
            // With no arrived segment, or an empty list, the delay is reported as 0, the same as a
            // punctual arrival.
            if (letzte == null)
                return 0;
            return letzte.VerspaetungMinuten;
        }
    }

    /// <summary>Die Tankanzeige warnt.</summary>
    public bool Spritwarnung => (Warnlampen & 1u) != 0;

    /// <summary>Die Motorölanzeige warnt.</summary>
    public bool Oelwarnung => (Warnlampen & 2u) != 0;

    /// <summary>Die Kühlwasseranzeige warnt.</summary>
    public bool Wasserwarnung => (Warnlampen & 4u) != 0;

    /// <summary>Die Batterieanzeige warnt.</summary>
    public bool Batteriewarnung => (Warnlampen & 8u) != 0;

    /// <summary>Eine der beiden Luftdrucklampen leuchtet.</summary>
    public bool Luftdruckwarnung => (Warnlampen & 48u) != 0;

    /// <summary>Der AdBlue-Wert geht zur Neige.</summary>
    public bool Adbluewarnung => (Warnlampen & 64u) != 0;

    /// <summary>Irgendeine Warnlampe leuchtet.</summary>
    public bool IrgendeineWarnlampe => Warnlampen != 0;

    /// <summary>Das Abblendlicht ist eingeschaltet.</summary>
    public bool Abblendlicht => (Lichter & 2u) != 0;

    /// <summary>Das Fernlicht ist eingeschaltet.</summary>
    public bool Fernlicht => (Lichter & 4u) != 0;

    /// <summary>Abblend- oder Fernlicht ist eingeschaltet.</summary>
    public bool LichtAn => (Lichter & 6u) != 0;

    /// <summary>Die Warnblinkanlage ist eingeschaltet.</summary>
    public bool Warnblinker => (Lichter & 128u) != 0;

    /// <summary>Tankfüllung auf der Anzeige als Anteil von 0.0 bis 1.0, 0.0 ohne Nennfassung.</summary>
    public float TankAnteil => TankGroesse > 0 ? Math.Clamp(TankLiter / TankGroesse, 0f, 1f) : 0f;

    /// <summary>Der größte Einzelschaden am Fahrzeug.</summary>
    public float VerschleissAerger => Math.Max(Math.Max(VerschleissMotor, VerschleissGetriebe),
        Math.Max(VerschleissKabine, Math.Max(VerschleissFahrgestell, VerschleissReifen)));

    /// <summary>Frachtgewicht in Tonnen.</summary>
    public float FrachtTonnen => FrachtKg / 1000f;

    /// <summary>Ob das Spiel überhaupt eine Frachtkennung meldet.</summary>
    public bool HatFrachtkennung => Fracht.Length > 0 || FrachtKennung.Length > 0;

    /// <summary>Ob gerade ein Spielauftrag läuft: Strecke, Frachtkennung oder Start und Ziel aus dem Spiel.</summary>
    public bool AufAuftrag => GeplantKm > 0 || HatFrachtkennung || (VonStadt.Length > 0 && NachStadt.Length > 0);

    /// <summary>Ob der Fahrer einen laufenden Arbeitsauftrag hat. Der Bus zieht mit der Frachtkennung mit; ein Lkw muss beladen sein.</summary>
    public bool AuftragLaeuft => AufAuftrag && HatFrachtkennung && (Buslinie || (AnhaengerDran && FrachtKg > 50));

    /// <summary>American Truck Simulator, erkannt am Spielnamen.</summary>
    public bool IstAts => Spiel == "American Truck Simulator";

    /// <summary>
    /// Ein echter Spielauftrag: ein laufender Auftrag, zu dem das Spiel auch eine Frachtkennung meldet.
    /// </summary>
    public bool IstSpielauftrag => AufAuftrag && HatFrachtkennung;

    /// <summary>Stadt-Paar aus dem Spiel, der Auftrag steht also im ersten Moment.</summary>
    public bool VolleKennung => IstSpielauftrag && VonStadt.Length > 0 && NachStadt.Length > 0;

    /// <summary>Ziel schon bekannt, vor dem Stadt-Paar.</summary>
    public bool Zielbekannt => IstSpielauftrag && NachStadt.Length > 0;

    /// <summary>
    /// Der Fahrer ist unterwegs mit einem Auftrag, den das Spiel schon kennt - oder er hat einen Anhänger dran,
    /// der beim Annehmen nicht verlangt war, und das Spiel kennt den Spielauftrag.
    /// </summary>
    public bool Einsatzbereit(bool anhaengerBeiAnnahme) => AuftragLaeuft || (AnhaengerDran && !anhaengerBeiAnnahme && IstSpielauftrag);

    /// <summary>Ob Fracht aufliegt: als beladen gemeldet oder schwerer als 50 Kilogramm.</summary>
    public bool FrachtLiegtAuf => FrachtGeladen || FrachtKg > 50;

    /// <summary>True, wenn alle Pflichtdaten des Spielauftrags vorliegen, die für den Regelstart nötig sind.</summary>
    public bool AuftragStartklar => Startklar(true);

    /// <summary>
    /// Pflichtdaten des Spielauftrags vorhanden. Der Bus braucht das volle Stadt-Paar; ein Lkw braucht dazu einen
    /// Anhänger und, wenn er schon beim Annehmen dran sein muss, geladene Fracht.
    /// </summary>
    public bool Startklar(bool anhaengerBeiAnnahme) => Buslinie
        ? VolleKennung
        : AnhaengerDran && Einsatzbereit(anhaengerBeiAnnahme)
            && (VolleKennung || (!anhaengerBeiAnnahme && IstSpielauftrag))
            && (!anhaengerBeiAnnahme || FrachtGeladen);

    /// <summary>
    /// Der ehrliche Halt der Anzeige, während der Auftrag noch nicht geschrieben ist: was im Weg liegt.
    /// "" wenn nichts im Weg liegt. Der Bus braucht keinen Anhänger und keine Fracht.
    /// </summary>
    public string Starthindernis(bool anhaengerBeiAnnahme)
    {
        // The checks run in a fixed order and only the first failing one is reported. A driver
        // without a trailer sees that message, not the missing-cargo one. Each of the first four
        // applies only outside a bus line.
        if (!Buslinie && !AnhaengerDran)
            return Anzeigetext.Text("Kein Anhänger angekuppelt.");
        // An empty Fracht together with an empty FrachtKennung means the game reports no cargo;
        // this matches HatFrachtkennung.
        if (!Buslinie && !HatFrachtkennung)
            return Anzeigetext.Text("Das Spiel meldet keine Fracht.");
        // The 50 kg threshold is the same one AuftragLaeuft and FrachtLiegtAuf use, so a trailer
        // that passes here also counts as carrying cargo there. Change them together.
        if (!Buslinie && FrachtKg <= 50)
            return Anzeigetext.Text("Der Anhänger ist leer.");
        // This check only applies when the trailer must already be attached at acceptance, as in
        // Startklar. It reuses the shared WartetAufsBeladen text so both places show identical
        // wording.
        if (!Buslinie && anhaengerBeiAnnahme && !FrachtGeladen)
            return WartetAufsBeladen;
        // The destination is required for buses and trucks alike, including when no trailer is
        // needed at acceptance.
        if (NachStadt.Length == 0)
            return Anzeigetext.Text("Das Spiel meldet kein Ziel.");
        // A truck that does not need the trailer at acceptance may start without a start city.
        // This mirrors Startklar, which then accepts IstSpielauftrag instead of VolleKennung.
        if ((Buslinie || anhaengerBeiAnnahme) && VonStadt.Length == 0)
            return Anzeigetext.Text("Das Spiel meldet keine Startstadt.");
        // An empty string means no obstacle was found. Callers test the length, so returning null
        // here would change that contract.
        return "";
    }

    /// <summary>Der ehrliche Halt, wenn der Auflieger noch nicht beladen ist.</summary>
    public static string WartetAufsBeladen => Anzeigetext.Text("Der Auflieger ist noch nicht beladen. Der Auftrag zählt ab dem Beladen.");

    /// <summary>Fortschritt des Spielauftrags als Anteil von 0.0 bis 1.0.</summary>
    public float Fortschritt => GeplantKm <= 0 || RestKm <= 0 ? 0f : Math.Clamp((GeplantKm - RestKm) / GeplantKm, 0f, 1f);

    /// <summary>Ob das Spiel ein Fahrzeug mit Tank meldet.</summary>
    public bool HatFahrzeug => Zustand != TelemetrieZustand.Aus && TankGroesse > 0;
}
