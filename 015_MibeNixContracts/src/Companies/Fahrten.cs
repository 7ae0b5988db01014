using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Fahrt so, wie die Leitstelle sie sieht: der Fahrer, die Spedition, das Spiel,
/// die Ladung und der Stand der Abrechnung, § 126.
/// </summary>
public sealed partial class Adminfahrt
{
    public int Id { get; init; }
    public int UserId { get; init; }

    /// <summary>Leer, wenn die Fahrt ohne Namen kam, § 54.</summary>
    public string Fahrer { get; init; } = "";

    /// <summary>
    /// May be null. Speditionszeile handles null and empty the same way.
    /// </summary>
    public string Spedition { get; init; }

    /// <summary>0 läuft, 1 beendet, 2 abgebrochen.</summary>
    public int Status { get; init; }

    /// <summary>
    /// Only meaningful with Status 1. Zustand and the chips ignore it for other statuses.
    /// </summary>
    public bool Abgerechnet { get; init; }
    public float StreckeKm { get; init; }
    public System.DateTime Gestartet { get; init; }
    public System.DateTime? Beendet { get; init; }

    /// <summary>Leer bei einer Fahrt, die noch da ist, § 142.</summary>
    public System.DateTime? GeloeschtAm { get; init; }
    /// <summary>
    /// The deleter and the reason may be null or empty. The texts then leave their parts out.
    /// </summary>
    public string Loeschgrund { get; init; }
    public string GeloeschtVon { get; init; }

    /// <summary>Gelöscht und damit im Papierkorb, § 142.</summary>
    public bool ImPapierkorb => GeloeschtAm is not null;

    public string Fracht { get; init; } = "";
    public string VonStadt { get; init; } = "";
    public string NachStadt { get; init; } = "";
    public float PlanKm { get; init; }
    public float GewichtKg { get; init; }
    public float FrachtSchadenProzent { get; init; }
    public float AnhaengerSchadenProzent { get; init; }
    public decimal Erloes { get; init; }
    public string Lkw { get; init; } = "";
    public bool LkwImFuhrpark { get; init; }
    public int Spiel { get; init; }

    public float GefahrenKm { get; init; }

    /// <summary>Wer abgerechnet hat, leer bei einer Fahrt von vor der Spalte.</summary>
    public string AbgerechnetVon { get; init; }
    public System.DateTime? AbgerechnetAm { get; init; }

    /// <summary>Übersetzt aus den Zahlen des Servers, § 38.</summary>
    public string Zustand => Status switch
    {
        0 => "Läuft",
        1 => Abgerechnet ? "Abgerechnet" : "Abgeliefert, offen",
        2 => "Abgebrochen",
        _ => "Unbekannt",
    };

    /// <summary>Wie der Zustand die Listenzeile färbt und einordnet, § 137 bis § 139.</summary>
    public string Zustandsart => Status switch
    {
        0 => "laeuft",
        1 => Abgerechnet ? "abgerechnet" : "offen",
        2 => "abgebrochen",
        _ => "",
    };

    /// <summary>
    /// Status values outside 0 to 2 give "Unbekannt" and an empty Zustandsart.
    /// </summary>
    public bool Laeuft => Status == 0;

    /// <summary>Der Name des Spiels, § 126, § 20.</summary>
    string Spielkuerzel => Spiel == 1 ? "ATS" : "ETS2";
    /// <summary>
    /// Any game value other than 1 is treated as ETS2.
    /// </summary>
    public string Spielname => Waehrung.Klarname(Spielkuerzel);

    public string Speditionszeile => Spedition is { Length: > 0 } sp ? sp : "Ohne Spedition";

    /// <summary>
    /// Zero or negative revenue yields an empty text. Erloeskachel then shows "0" with the currency
    /// sign instead.
    /// </summary>
    public string Erloestext => Erloes > 0 ? $"{Erloes:N0} {Waehrung.Zeichen(Spielkuerzel)}" : "";
    public string Erloeszeile => Erloes > 0 ? "Erlös " + Erloestext : "Noch kein Erlös";
    public string Lkwzeile => Lkw.Length == 0 ? "Kein Lkw erfasst"
        : LkwImFuhrpark ? Lkw + ", aus dem Fuhrpark" : Lkw + ", nicht aus dem Fuhrpark";

    /// <summary>Die Zeit am Ort des Rechners mit Datum und Uhrzeit, § 129.</summary>
    static string Ortszeit(System.DateTime wann)
        => System.DateTime.SpecifyKind(wann, System.DateTimeKind.Utc).ToLocalTime()
            .ToString("dd.MM.yyyy HH:mm");

    public string Startzeile => "Gestartet am " + Ortszeit(Gestartet);
    /// <summary>
    /// An end time wins over the status. Only status 2 reads "Abgebrochen", so any other status
    /// with an end time reads "Abgeliefert".
    /// </summary>
    public string Endzeile => Beendet is { } ende
        ? (Status == 2 ? "Abgebrochen" : "Abgeliefert") + " am " + Ortszeit(ende)
        : Laeuft ? "Noch unterwegs" : "Ende nicht erfasst";

    /// <summary>
    /// Date and person are each optional, so the text can be plain "Abgerechnet".
    /// </summary>
    public string Abrechnungszeile => Abgerechnet
        ? "Abgerechnet" + (AbgerechnetAm is { } wann ? " am " + Ortszeit(wann) : "")
            + (AbgerechnetVon is { Length: > 0 } wer ? " von " + wer : "")
        : Status == 1 ? "Noch nicht abgerechnet" : "Nicht abgerechnet";

    /// <summary>Die Strecke in der Legende und in der Kurzform der Listenzeile, § 129, § 130.</summary>
    public string Strecke => VonStadt.Length > 0 && NachStadt.Length > 0 ? VonStadt + " nach " + NachStadt
        : NachStadt.Length > 0 ? "nach " + NachStadt
        : "ohne Strecke";

    /// <summary>Die Ladung ist die Überschrift des Vertragsstücks, § 129.</summary>
    public string Ueberschrift => Fracht.Length > 0 ? Fracht : "Ohne Fracht";

    /// <summary>Der Start in der Zeit am Ort des Rechners, § 131.</summary>
    public System.DateTime GestartetOrt
        => System.DateTime.SpecifyKind(Gestartet, System.DateTimeKind.Utc).ToLocalTime();

    /// <summary>Die Zeile unter dem Titel des Vertragsstücks, § 129.</summary>
    public string Untertitel => $"{Fahrer} · {Strecke} · {StreckeKm:N0} km · Nummer {Id}";

    /// <summary>
    /// Fahrer, Spedition, Strecke, Kilometer und Start in einer Zeile, § 150.
    /// </summary>
    public string Kurzzeile
        => $"{Fahrer} · {Speditionszeile} · {Strecke} · {StreckeKm:N0} km · {GestartetOrt:dd.MM.yyyy HH:mm}";

    public string Papierkorbzeile => GeloeschtAm is { } wann
        ? $"Gelöscht am {System.DateTime.SpecifyKind(wann, System.DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}"
            + (GeloeschtVon is { Length: > 0 } wer ? " von " + wer : "")
            + (Loeschgrund is { Length: > 0 } grund ? ", Grund: " + grund : "")
        : "";


    // Das Fahrtenbild, § 150, gerechnet zur jetzigen Zeit.
    public System.Collections.Generic.IReadOnlyList<Fahrtmarke> Marken => Fahrtenregeln.Marken(this, System.DateTime.UtcNow);
    /// <summary>
    /// Marken is recomputed against the current time on every access. Two reads can differ near a
    /// time boundary.
    /// </summary>
    public bool HatMarken => Marken.Count > 0;
    string Streifen => Fahrtenregeln.Streifen(this, System.DateTime.UtcNow);
    public bool StreifenRot => Streifen == "rot";
    /// <summary>
    /// Both "gelb" and "amber" map to yellow.
    /// </summary>
    public bool StreifenGelb => Streifen == "gelb" || Streifen == "amber";
    public bool StreifenCyan => Streifen == "cyan";
    public bool StreifenGruen => Streifen == "gruen";
    public bool StreifenNavy => Streifen == "navy";
    /// <summary>
    /// Being in the trash overrides the status. At most one Chip flag below is true.
    /// </summary>
    public string Chiptext => ImPapierkorb ? "Papierkorb" : Status switch { 0 => "läuft", 1 => Abgerechnet ? "abgerechnet" : "abgeliefert, offen", 2 => "abgebrochen", _ => "unbekannt" };
    public bool ChipLaeuft => !ImPapierkorb && Status == 0;
    public bool ChipOffen => !ImPapierkorb && Status == 1 && !Abgerechnet;
    public bool ChipAbgerechnet => !ImPapierkorb && Status == 1 && Abgerechnet;
    public bool ChipAbgebrochen => !ImPapierkorb && Status == 2;
    public bool ChipPapierkorb => ImPapierkorb;
    public string Startkurz => Fahrtenregeln.Zeitkurz(Gestartet, System.DateTime.UtcNow);
    public string Dauertext => Fahrtenregeln.Dauertext(this, System.DateTime.UtcNow);
    public string Listentitel => VonStadt.Length > 0 && NachStadt.Length > 0 ? VonStadt + " nach " + NachStadt : "ohne Start und Ziel";
    public string Listenzeile => Fahrer + " · " + Startkurz;
    public string Aktenetikett => $"Auftrag {Id} · {Fahrer} · {Speditionszeile}".ToUpperInvariant();

    // Das Vertragsstück, § 131.
    public string VonAnzeige => VonStadt.Length > 0 ? VonStadt : "?";
    public string NachAnzeige => NachStadt.Length > 0 ? NachStadt : "?";
    public string Aktenzeile => $"{Ueberschrift} · begonnen {Startkurz} · {Dauertext}";

    /// <summary>Die reine Zahl genügt, weil das Feld selbst die Einheit zeigt, § 130.</summary>
    public string PlanKmText => PlanKm > 0 ? $"{PlanKm:N0}" : "?";
    public string GefahrenKmText => $"{GefahrenKm:N0}";
    /// <summary>
    /// The deviation is rounded to a whole number and always carries a sign. For example, 12.4
    /// gives "+12 %" and -5 gives "-5 %". When no deviation is returned, the percent part is left
    /// out.
    /// </summary>
    public string GefahrenUnterzeile => Fahrtenregeln.Abweichung(GefahrenKm, PlanKm) is { } abweichung
        ? $"km gefahren, {abweichung:+0;-0} %" : "km gefahren";
    public string Erloeskachel => Erloes > 0 ? Erloestext : "0 " + Waehrung.Zeichen(Spielkuerzel);
    /// <summary>
    /// At most one decimal. For example, 12.34 shows "12.3 %" and 5.0 shows "5 %".
    /// </summary>
    public string Schadenkachel => $"{FrachtSchadenProzent:0.#} %";
    public string Abgerechnetkachel => Abgerechnet ? "ja" : "nein";
    public string Papierkorbhinweis => GeloeschtAm is { } wann
        ? $"Im Papierkorb, gelegt{(GeloeschtVon is { Length: > 0 } wer ? " von " + wer : "")} am {System.DateTime.SpecifyKind(wann, System.DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm}{(Loeschgrund is { Length: > 0 } grund ? ": " + grund : "")}. Sie lässt sich zurückholen."
        : "";
    public bool KannRichtigstellen => !ImPapierkorb;
    /// <summary>
    /// Cancelling needs a running trip outside the trash. Restoring is possible only from the
    /// trash.
    /// </summary>
    public bool KannAbbrechen => !ImPapierkorb && Laeuft;
    public bool KannInPapierkorb => !ImPapierkorb && Fahrtenregeln.LoeschenMoeglich(Status);
    public bool KannZurueckholen => ImPapierkorb;
}

/// <summary>Eine farbige Marke der Vertragsseite, § 130, § 20.</summary>
public sealed record Fahrtmarke(string Text, bool Rot)
{
    /// <summary>
    /// Every mark is either red or yellow. There is no third colour.
    /// </summary>
    public bool Gelb => !Rot;
}
