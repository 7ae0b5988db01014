using System;
using System.Linq;
using MibeNix.Contracts.Finanzen;
using static MibeNix.Contracts.Anzeigetext;

namespace MibeNix.Contracts.Jobs;

/// <summary>Die Darstellung eines Jobs, genau so wie die Anwendung sie zeigt.
/// Formatierung, Texte und die abgeleiteten Werte der Auswertung liegen hier:
/// sie sind keine Daten eines Jobs, sondern Folgerungen aus ihnen.</summary>
public sealed record JobRow(
    int Id,
    string CargoName,
    string SourceCity,
    string DestinationCity,
    string SourceCompany,
    string DestinationCompany,
    float PlannedDistanceKm,
    float ActualDistanceKm,
    decimal GrossIncome,
    JobStatus Status,
    DateTime StartedAt,
    DateTime? FinishedAt,
    float CargoMassKg,
    float CargoDamagePercent,
    float MaxSpeedKmh,
    string TruckBrand,
    string TruckName,
    bool IsSettled,
    string DriverName,
    int UserId,
    SpielArt Game)
{
    /// <summary>Die Frachtmasse in Tonnen.</summary>
    public float CargoMassTons => CargoMassKg / 1000f;

    /// <summary>Die Fracht-Kategorie, wie das Spiel sie mitgibt, etwa "Containerladung".
    /// Bei einem Personentransport bleibt sie leer.</summary>
    public string CargoCategory { get; init; } = "";

    /// <summary>Masse und was man damit transportiert: "38.0 t · Containerladung" für Güter,
    /// "15 Fahrgäste · 75 % zufrieden · pünktlich" für einen Personentransport.</summary>
    public string GewichtText => Busfahrt ? Bustext : CargoCategory is { Length: > 0 }
        ? Text("{0:N1} t · {1}", CargoMassTons, CargoCategory)
        : Text("{0:N1} t", CargoMassTons);

    /// <summary>Ist das ein Personentransport?</summary>
    public bool Busfahrt { get; init; }

    /// <summary>Wie viele Fahrgäste an Bord sind, nur bei einer Busfahrt.</summary>
    public int? Fahrgaeste { get; init; }

    /// <summary>Wie zufrieden sie ankommen, "0,75" für 75 Prozent; nur bei einer Busfahrt.</summary>
    public decimal? Zufriedenheit { get; init; }

    /// <summary>Wie viele Minuten die Fahrt verspätet war, nur bei einer Busfahrt.</summary>
    public int? VerspaetungMinuten { get; init; }

    /// <summary>Der kurze Text zur Beförderung, "15 Fahrgäste · 75 % zufrieden · pünktlich".</summary>
    public string Bustext
    {
        // Cargo jobs get an empty text here. GewichtText only reads this for bus runs.
        get
        {
            if (!Busfahrt)
                return "";

            // The passenger part is never empty. Without a count it still says "Fahrgäste", so a
            // bus run never shows a blank weight text.
            string[] teile =
            [
                Fahrgaeste is { } zahl ? (zahl == 1 ? Text("1 Fahrgast") : Text("{0} Fahrgäste", zahl)) : Text("Fahrgäste"),
                Zufriedenheit is { } quote ? Text("{0:N0} % zufrieden", quote * 100) : "",
                VerspaetungMinuten is { } minuten ? (minuten > 0 ? Text("{0} Min. Verspätung", minuten) : Text("pünktlich")) : "",
            ];
            // Missing parts leave empty strings, and these are dropped before joining. Passengers
            // with no satisfaction or delay give just "15 Fahrgäste", with no trailing separators.
            return string.Join(" · ", teile.Where(teil => teil.Length > 0));
        }
    }

    /// <summary>
    /// A recorded distance of zero or less counts as not measured yet, so the planned distance is
    /// shown instead.
    /// </summary>
    public float StreckenKm => ActualDistanceKm > 0 ? ActualDistanceKm : PlannedDistanceKm;

    /// <summary>Ist der Job pausiert, obwohl sein Status noch "läuft" lautet?</summary>
    public bool IsPaused { get; init; }

    /// <summary>Der Zustand des Jobs als Text.</summary>
    public string Zustand => Status switch
    {
        JobStatus.Laeuft      => IsPaused ? Vormerken("Pausiert") : Vormerken("Fährt"),
        JobStatus.Abgebrochen => Vormerken("Abgebrochen"),
        _                     => IsSettled ? Vormerken("Abgerechnet") : Vormerken("Offen"),
    };

    /// <summary>
    /// While this is true, every amount and speed text shows a dash, because figures from an
    /// unfinished run would read like results.
    /// </summary>
    public bool Faehrt    => Status == JobStatus.Laeuft;
    /// <summary>
    /// A paused job is still running. Faehrt stays true, so all amounts keep showing the dash while
    /// paused.
    /// </summary>
    public bool Pausiert  => Status == JobStatus.Laeuft && IsPaused;
    /// <summary>Nur abgeschlossene, noch nicht ausgezahlte Jobs: ein
    /// abgebrochener Auftrag zahlt nichts aus.</summary>
    public bool Abrechenbar => Status == JobStatus.Abgeschlossen && !IsSettled;
    /// <summary>
    /// This uses the same rule as settling: only a completed, unsettled job can be deleted.
    /// Running, cancelled and already settled jobs stay.
    /// </summary>
    public bool Loeschbar => Status == JobStatus.Abgeschlossen && !IsSettled;
    /// <summary>Nennt der Job eine Ausgangs- oder eine Zielfirma?</summary>
    public bool HatFirmen => !string.IsNullOrWhiteSpace(SourceCompany)
        || !string.IsNullOrWhiteSpace(DestinationCompany);

    /// <summary>Schaden am Anhänger in Prozent.</summary>
    public float TrailerDamagePercent { get; init; }

    /// <summary>Die Kraftstoffkosten laut Spiel.</summary>
    public decimal FuelCost { get; init; }

    /// <summary>Ist das der gemessene Verbrauch oder eine Schätzung?</summary>
    public bool FuelMeasured { get; init; }

    /// <summary>Maut laut Spiel.</summary>
    public decimal TollCost { get; init; }

    /// <summary>Wann die Maut nachgemeldet wurde, <c>null</c> ohne Nachmeldung.</summary>
    public DateTime? MautNachgemeldetUm { get; init; }

    /// <summary>Fähre und Autozug laut Spiel.</summary>
    public decimal FerryCost { get; init; }
    /// <summary>
    /// The train cost is taken as the game reports it and deducted in full.
    /// </summary>
    public decimal TrainCost { get; init; }

    /// <summary>Mietabzug laut Spiel.</summary>
    public decimal RentalDeduction { get; init; }

    /// <summary>Was der Mod als Miete einbehalten hat; er mindert den Erlös als Abzug.</summary>
    public decimal ModMiete { get; init; }

    /// <summary>Wie der LKW geführt wurde; "2" steht für den eigenen.</summary>
    public int TruckMode { get; init; }

    /// <summary>
    /// Only mode 2 counts as the driver's own truck. Every other value, including 0, still deducts
    /// fuel.
    /// </summary>
    public bool EigenerLkw => TruckMode == 2;

    /// <summary>Die KFZ-Steuer, wo die Steuerregeln zum Zeitpunkt des Jobs einen Abzug je Tour
    /// vorsehen; sonst nichts.</summary>
    public decimal Steuer
    {
        get
        {
            // Tax depends on the rules in force when the job ended, or when it started while it is
            // still running. So a running job and its finished form can be taxed under different
            // rules if the rules change in between.
            if (Steuerregeln.IstAbzugJeTour(FinishedAt ?? StartedAt))
                return Abrechnung.Steuer(GrossIncome);
            return decimal.Zero;
        }
    }

    /// <summary>Ohne Betrag bleibt die Zeile fort, statt <i>0,00 €</i> an den Rand zu füllen.</summary>
    public bool ZeigeSteuer => Steuer > decimal.Zero;

    /// <summary>Kennt der Spielstand den Frachtschaden nicht?</summary>
    public bool OhneFrachtschaden { get; init; }

    /// <summary>Der Frachtschaden als Abzug vom Bruttoerlös, nur wo er bekannt ist; sonst gar kein
    /// Abzug.</summary>
    public decimal Frachtschaden => OhneFrachtschaden ? decimal.Zero : Abrechnung.Anteil(GrossIncome, CargoDamagePercent);

    /// <summary>Gehört der Anhänger dem Fahrer? Dann zieht der Anhängerschaden nicht vom Erlös ab.</summary>
    public bool EigenerAnhaenger { get; init; }

    /// <summary>
    /// The percentage is taken of the gross income, like the cargo damage. For example, 4 % damage
    /// on 2,000.00 € gross deducts 80.00 €.
    /// </summary>
    public decimal Anhaengerschaden => EigenerAnhaenger ? decimal.Zero : Abrechnung.Anteil(GrossIncome, TrailerDamagePercent);

    /// <summary>Der Kraftstoff zieht nur ab, wo der LKW nicht der eigene ist.</summary>
    public decimal Kraftstoff => EigenerLkw ? decimal.Zero : FuelCost;

    /// <summary>Ob der Kraftstoff gemessen oder geschätzt ist.</summary>
    public string Kraftstoffherkunft => Kraftstoff <= decimal.Zero
        ? ""
        : FuelMeasured ? Text("gemessen") : Text("geschätzt");

    /// <summary>Die Zeile erscheint nur, wo sie etwas zu sagen hat.</summary>
    public bool ZeigeKraftstoffherkunft => Kraftstoffherkunft.Length > 0;

    /// <summary>
    /// Toll, ferry and train deduct in full as reported by the game. Unlike fuel, they do not
    /// depend on who owns the truck.
    /// </summary>
    public decimal Maut => TollCost;
    public decimal Faehre => FerryCost;
    public decimal Zug => TrainCost;

    /// <summary>Ein unbenutztes Verkehrsmittel trägt im Abzug nichts; die Zeile soll nie als <i>0,00 €</i>
    /// am Rand stehen.</summary>
    public bool ZeigeFaehre => Faehre > decimal.Zero;
    /// <summary>
    /// The same rule applies as for the ferry: an unused train leaves its line out.
    /// </summary>
    public bool ZeigeZug    => Zug > decimal.Zero;

    /// <summary>Der Mietbetrag des Mods, liegt er vor.</summary>
    public bool ZeigeModmiete => ModMiete > decimal.Zero;

    /// <summary>Alle Einbehalte zusammen.</summary>
    public decimal Abzuege => Steuer + Frachtschaden + Anhaengerschaden + Kraftstoff + Maut + Faehre + Zug + ModMiete;

    /// <summary>Was nach allen Abzügen vom Bruttoerlös bleibt, auf Cent gerundet.</summary>
    public decimal Nettoerloes => decimal.Round(GrossIncome - Abzuege, 2);

    /// <summary>
    /// The payout is the net income as it stands. Both are rounded to the cent together.
    /// </summary>
    public decimal Ausgezahlt => Nettoerloes;

    public const string KeinWert = "—";

    // Anzeige-Texte: Prozente ohne Euro-Zeichen, Eurobeträge mit, Abzüge mit Minuszeichen;
    // solange der Job fährt, steht ein Strich.
    /// <summary>Der Schaden am Transport als Prozent</summary>
    public string SchadenText => Faehrt ? "—" : $"{CargoDamagePercent:0.#} %";

    /// <summary>Die KfZ-Steuer in Euro, als Abzug.</summary>
    public string SteuerText => Faehrt ? "—" : $"− {Steuer:N2} €";

    /// <summary>Die Bezeichnung des Frachtschaden-Abzugs, nach der Fahrt mit dem Schaden in
    /// Prozent.</summary>
    public string FrachtschadenLabel => Faehrt
        ? Text("Frachtschaden")
        : Text("Frachtschaden {0:0.#} %", CargoDamagePercent);

    /// <summary>
    /// This is the deduction in euros, derived from the percentage shown in FrachtschadenLabel.
    /// </summary>
    public string FrachtschadenText => Faehrt ? "—" : $"− {Frachtschaden:N2} €";

    /// <summary>Die Bezeichnung des Anhängerschaden-Abzugs, nach der Fahrt mit dem Schaden in
    /// Prozent.</summary>
    public string AnhaengerschadenLabel => Faehrt
        ? Text("Anhängerschaden")
        : Text("Anhängerschaden {0:0.#} %", TrailerDamagePercent);

    /// <summary>
    /// Trailer damage the driver owns shows as "− 0,00 €" here. Only the amount is zeroed, not the
    /// line.
    /// </summary>
    public string AnhaengerschadenText => Faehrt ? "—" : $"− {Anhaengerschaden:N2} €";

    /// <summary>
    /// Fuel on the driver's own truck shows as "− 0,00 €", because Kraftstoff is zero then.
    /// </summary>
    public string KraftstoffText => Faehrt ? "—" : $"− {Kraftstoff:N2} €";

    /// <summary>Das Minuszeichen gehört zum Abzug: Maut wird abgezogen.</summary>
    public string MautText => Faehrt ? "—" : $"− {Maut:N2} €";

    /// <summary>Fähre und Zug als Abzug wie die Maut; ihre Zeilen stehen nur, wo <see cref="ZeigeFaehre"/> und <see cref="ZeigeZug"/> es sagen.</summary>
    public string FaehreText => Faehrt ? "—" : $"− {Faehre:N2} €";
    public string ZugText    => Faehrt ? "—" : $"− {Zug:N2} €";

    /// <summary>Der Vermerk hinter der Mautzeile, wo die Maut nachgemeldet wurde.</summary>
    public string MautVermerk => Nachmeldung.Vermerk(MautNachgemeldetUm);

    /// <summary>Der Nettoerlös mit Euro. Solange der Job fährt, steht ein Strich: eine Zahl aus
    /// der unfertigen Fahrt würde wie ein Ergebnis gelesen.</summary>
    public string NettoerloesText => Faehrt ? "—" : $"{Nettoerloes:N2} €";

    /// <summary>Der Hinweis unter dem Nettoerlös erscheint, solange der Job fährt.</summary>
    public bool ZeigeNettoHinweis => Faehrt;

    /// <summary>
    /// The speed is rounded to whole km/h for display. The stored value keeps its fractions.
    /// </summary>
    public string HoechstgeschwindigkeitText => Faehrt ? "—" : Text("{0:N0} km/h", MaxSpeedKmh);

    /// <summary>Ob automatisch eingeparkt und beladen wurde; <c>null</c>, wo das Spiel es nicht
    /// gemeldet hat.</summary>
    public bool? AutoPark { get; init; }
    /// <summary>
    /// AutoLoad is only shown alongside AutoPark. If AutoPark is unknown, the whole text stays
    /// empty even when AutoLoad is known.
    /// </summary>
    public bool? AutoLoad { get; init; }

    /// <summary>Wie eingeparkt und beladen wurde, als Text; leer, wo das Einparken unbekannt ist.</summary>
    public string Rangiertext => AutoPark is { } park
        ? AutoLoad is { } load
            ? Text("Einparken {0}, Beladen {1}",
                park ? Text("mit Autopark") : Text("selbst"),
                load ? Text("mit Autoload") : Text("selbst"))
            : Text("Einparken {0}", park ? Text("mit Autopark") : Text("selbst"))
        : "";

    // Zeitstempel der Job-Start- und Endzeit als formatierte Texte: der Termin kommt in UTC
    // aus dem Spiel und wird in Ortszeit angezeigt.
    public string  StartzeitText => DateTime.SpecifyKind(StartedAt, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM.yyyy HH:mm");
    /// <summary>
    /// Only the clock time is shown for the end, on the assumption that the date already appears
    /// with the start. While the job is still running, "läuft" stands in its place.
    /// </summary>
    public string EndzeitText => FinishedAt is { } ende
        ? DateTime.SpecifyKind(ende, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm")
        : Text("läuft");
    /// <summary>
    /// The issue date follows the same end-or-start rule as the tax, so the date shown matches the
    /// rules the tax was taken under.
    /// </summary>
    public string AusgestelltAmText => DateTime.SpecifyKind(FinishedAt ?? StartedAt, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM.yyyy");
}
