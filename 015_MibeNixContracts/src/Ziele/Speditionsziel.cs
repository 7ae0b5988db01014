using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Ziele;

/// <summary>Ein Speditionsziel in einer Aktion (D11). Bei Geld die Summe in Geld-Cents eines konkreten
/// Spiels (<see cref="Waehrung"/>), bei Kilometern die Summe in Hundertstelkilometer (= Cents im
/// gemeinsamen Schema) — <see cref="Art"/> sagt, welche Einheit gilt. Ist das Ziel voll, ist die
/// Aktion beendet; bei einem Bonusziel, dessen Zeit noch nicht um ist, wird der Bonus sofort
/// ausgezahlt.</summary>
public sealed partial record Speditionsziel(
    int Id,
    string Titel,
    long ZielCents,
    long ErreichtCents,
    string Spiel,
    Zielzustand Zustand,
    Bonusart Bonusart,
    decimal Bonuswert,
    bool NurOhneFrachtschaden,
    decimal HoechstSchaden,
    DateTime StartAt,
    DateTime LaeuftBis,
    DateTime? BeendetAm,
    Zielart Art = Zielart.Geld)
{
    /// <summary>Das Ziel (aus den Hundertstelkilometern bzw. Geld-Cents).</summary>
    public decimal Ziel => ZielCents / 100m;

    /// <summary>Was bisher erreicht ist (aus den Hundertstelkilometern bzw. Geld-Cents).</summary>
    public decimal Erreicht => ErreichtCents / 100m;

    /// <summary>Was noch fehlt (nie negativ).</summary>
    public decimal Offen => Math.Max(0m, Ziel - Erreicht);

    /// <summary>Stimmt der Zielwert in Kilometern?</summary>
    public bool InKilometern => Art == Zielart.Kilometer;

    /// <summary>Die Einheit des Zielwerts: Kilometer oder die Währung des Spiels.</summary>
    public string Einheit => InKilometern ? Anzeigetext.Text("km") : Waehrung.Zeichen(Spiel);

    /// <summary>Das Währungszeichen des Spiels (für die Geld-Ziele).</summary>
    public string Zeichen => Waehrung.Zeichen(Spiel);

    /// <summary>Das normalisierte Kürzel des Spiels.</summary>
    public string Spielkurz => Waehrung.Normalisiere(Spiel);

    /// <summary>Der Fortschritt von 0 bis 1.</summary>
    public double Fortschritt => Zielregeln.Fortschritt(ErreichtCents, ZielCents);

    /// <summary>Ist das Ziel noch offen?</summary>
    public bool Laeuft => Zustand == Zielzustand.Laeuft;

    /// <summary>Ist das Ziel erreicht?</summary>
    public bool Geschafft => ErreichtCents >= ZielCents;

    /// <summary>Der lesbare Fortschritt, etwa „120 / 500 km".</summary>
    public string Fortschrittstext => $"{Erreicht:N0} / {Ziel:N0} {Einheit}";

    /// <summary>Die Frist mit Datum und Uhrzeit, wie sie beim Ziel gilt.</summary>
    public string Fristtext => Anzeigetext.Text("Läuft bis {0:dd.MM.yyyy} um {1:HH:mm} Uhr",
        LaeuftBis.ToLocalTime(), LaeuftBis.ToLocalTime());

    /// <summary>Die Restzeit, aktuell.</summary>
    public string Resttexthinweis => Zielregeln.Restzeittext(LaeuftBis, DateTime.UtcNow);

    /// <summary>Ist die Zeit schon um?</summary>
    public bool Abgelaufen => DateTime.UtcNow >= LaeuftBis;

    /// <summary>Was der Bonus ist.</summary>
    public string Bonustext => Bonusart switch
    {
        Bonusart.AnteilVomBeitrag => InKilometern
            ? Anzeigetext.Text("Jeder bekommt {0:N2} {1} je gefahrenem Kilometer", Bonuswert, Waehrung.Zeichen(Spiel))
            : Anzeigetext.Text("Jeder bekommt {0:N0} % von dem, was er selbst gefahren hat", Bonuswert),
        Bonusart.TopfNachAnteil => Anzeigetext.Text("{0:N0} {1} werden am Ende unter allen aufgeteilt", Bonuswert, Zeichen),
        _ => Anzeigetext.Text("Es gibt keinen Bonus"),
    };

    /// <summary>Was für einen Schaden eine Fahrt zählt; ohne Grenze zählt jede Fahrt.</summary>
    public string Schadenstext => NurOhneFrachtschaden
        ? Anzeigetext.Text("Nur Fahrten ganz ohne Frachtschaden zählen")
        : HoechstSchaden > 0m
            ? Anzeigetext.Text("Fahrten bis {0:N0} % Frachtschaden zählen", HoechstSchaden)
            : Anzeigetext.Text("Jede Fahrt zählt, auch mit Schaden");

    /// <summary>Der Fortschritt in Prozent, als Text.</summary>
    public string Prozenttext => $"{Fortschritt:P0}";

    /// <summary>Was noch fehlt — oder ob es geschafft ist.</summary>
    public string Resttext => Geschafft
        ? Anzeigetext.Text("Geschafft")
        : Zustand == Zielzustand.Abgelaufen
            ? Anzeigetext.Text("Zeit abgelaufen")
            : Anzeigetext.Text("Noch {0:N0} {1}", Offen, Einheit);

    /// <summary>Was von einem beendeten Ziel noch kam: geschafft oder abgelaufen, wann, wie lange
    /// es noch steht (D52).</summary>
    public string Nachlesetext => BeendetAm is { } beendet
        ? Zustand == Zielzustand.Erreicht
            ? Anzeigetext.Text("Erreicht am {0:dd.MM.yyyy} um {1:HH:mm} Uhr. Bleibt noch {2} Tage stehen.",
                beendet.ToLocalTime(), beendet.ToLocalTime(), Zielregeln.NachleseTage)
            : Anzeigetext.Text("Abgelaufen am {0:dd.MM.yyyy}. Bleibt noch {1} Tage stehen.",
                beendet.ToLocalTime(), Zielregeln.NachleseTage)
        : "";

    /// <summary>Wieso das Ziel endet — bei einem Bonus einfach (D11: Bonus sofort auszahlen), sonst
    /// mit dem Hinweis, dass die Aktion mit vollem Ziel beendet ist.</summary>
    public string Erklaerung => Bonusart == Bonusart.Keiner
        ? Anzeigetext.Text("Ist das Ziel voll, ist die Aktion beendet.")
        : Anzeigetext.Text("Ist das Ziel voll, wird der Bonus sofort ausgezahlt. Läuft die Zeit vorher ab, gibt es keinen Bonus.");
}
