using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Wartung;

/// <summary>Ein Ersatzteil aus dem Katalog — was repariert wird, kostet und dauert (im Backend).</summary>
public sealed record Teileart(
    Ersatzteil Teil, string Name, decimal Preis, int StandzeitStunden, Schadensschwere Schwere, int Losgewicht, bool AmAnhaenger)
{
    /// <summary>Bild zum Ersatzteil.</summary>
    public string Bild => Teil switch
    {
        Ersatzteil.Luftaufbereitungsanlage => "luftaufbereitungsanlage.png",
        Ersatzteil.Schwingungsdaempfer => "schwingungsdaempfer.png",
        _ => $"{Teil.ToString().ToLowerInvariant()}.png",
    };

    /// <summary>Preis als fertig angezeigter Text; <paramref name="ats"/> wählt das Währungssymbol.</summary>
    public string Preistext(bool ats) => $"{Preis:N0} {(ats ? "$" : "€")}";

    /// <summary>Standzeit als fertiger Text (mit der richtigen Einzahl-/Mehrzahl-Form).</summary>
    public string Standzeittext => StandzeitStunden == 1 ? Anzeigetext.Text("1 Stunde") : Anzeigetext.Text("{0} Stunden", StandzeitStunden);
}

/// <summary>Der Ersatzteilkatalog (E-22) aus dem Backend (E-17/E-22).</summary>
public static class Ersatzteilkatalog
{
    /// <summary>Name, Preis, Standzeit, Schwere, Losgewicht — E-17.</summary>
    public static IReadOnlyList<Teileart> Alle =>
    [
        new(Ersatzteil.Motor, Anzeigetext.Text("Motor"), 12000m, 24, Schadensschwere.Schwer, 1, false),
        new(Ersatzteil.Getriebe, Anzeigetext.Text("Getriebe"), 9000m, 12, Schadensschwere.Schwer, 2, false),
        new(Ersatzteil.Bremsbelag, Anzeigetext.Text("Bremsbelag"), 900m, 3, Schadensschwere.Mittel, 18, true),
        new(Ersatzteil.Bremsscheibe, Anzeigetext.Text("Bremsscheibe"), 1400m, 4, Schadensschwere.Mittel, 9, true),
        new(Ersatzteil.Bremsventil, Anzeigetext.Text("Bremsventil"), 700m, 3, Schadensschwere.Mittel, 6, true),
        new(Ersatzteil.Lichtmaschine, Anzeigetext.Text("Lichtmaschine"), 1200m, 3, Schadensschwere.Leicht, 8, false),
        new(Ersatzteil.Luftaufbereitungsanlage, Anzeigetext.Text("Luftaufbereitungsanlage"), 1100m, 3, Schadensschwere.Leicht, 5, false),
        new(Ersatzteil.Querlenker, Anzeigetext.Text("Querlenker"), 800m, 4, Schadensschwere.Mittel, 7, false),
        new(Ersatzteil.Reifenset, Anzeigetext.Text("Reifenset"), 3000m, 2, Schadensschwere.Mittel, 14, true),
        new(Ersatzteil.Sattelplatte, Anzeigetext.Text("Sattelplatte"), 2200m, 5, Schadensschwere.Mittel, 3, false),
        new(Ersatzteil.Stabilisator, Anzeigetext.Text("Stabilisator"), 600m, 4, Schadensschwere.Mittel, 6, true),
        new(Ersatzteil.Windschutzscheibe, Anzeigetext.Text("Windschutzscheibe"), 1500m, 2, Schadensschwere.Leicht, 12, false),
        new(Ersatzteil.Schwingungsdaempfer, Anzeigetext.Text("Schwingungsdämpfer"), 750m, 4, Schadensschwere.Mittel, 10, true),
    ];

    /// <summary>Die Teileart zu einem Teil aus <see cref="Alle"/>; im Ausnahmefall das erste.</summary>
    public static Teileart Art(Ersatzteil teil) => Alle.FirstOrDefault(a => a.Teil == teil) ?? Alle[0];

    /// <summary>Der Name eines Teils.</summary>
    public static string Name(Ersatzteil teil) => Art(teil).Name;

    /// <summary>Der Preis eines Teils in Euro (oder ATS) — die Arbeitszeit kommt noch dazu (E-17).</summary>
    public static decimal Preis(Ersatzteil teil) => Art(teil).Preis;

    /// <summary>Die Schwere eines Teils: leicht oder mittel (schwere stellt das Fahrzeug ab).</summary>
    public static Schadensschwere Schwere(Ersatzteil teil) => Art(teil).Schwere;

    /// <summary>Die Standzeit eines Teils in Stunden (E-17).</summary>
    public static int Standzeit(Ersatzteil teil) => Art(teil).StandzeitStunden;

    /// <summary>Alles, was an <c>Anhänger</c> passt (Reifenset, Bremsbelag, …, die Anhänger-Schwingungsdämpfer).</summary>
    public static IEnumerable<Teileart> Fuer(bool anhaenger) => anhaenger ? Alle.Where(a => a.AmAnhaenger) : Alle;

    /// <summary>Der Ersatzteil-Spruch aus E-22 zu einer Schwere — im Backend, weil es ausgegeben wird.</summary>
    public static string Schweretext(Schadensschwere schwere) => schwere switch
    {
        Schadensschwere.Leicht => Anzeigetext.Text("kann warten"),
        Schadensschwere.Mittel => Anzeigetext.Text("sollte bald in die Werkstatt"),
        _ => Anzeigetext.Text("Fahrzeug steht"),
    };
}

/// <summary>Ein Fahrzeugschaden aus dem Backend (<c>GET /api/vehicles/damages</c>, E-22): „so steht’s im Backend".</summary>
public sealed record Fahrzeugschaden(
    int Id, Fahrzeugart Art, int FahrzeugId, Ersatzteil Teil, Schadensschwere Schwere,
    DateTime Entstanden, float KmBeimSchaden, DateTime? Behoben = null)
{
    /// <summary>Der angezeigte Name — aus dem Katalog (E-17).</summary>
    public string Name => Ersatzteilkatalog.Name(Teil);

    /// <summary>Bild zum Ersatzteil.</summary>
    public string Bild => Ersatzteilkatalog.Art(Teil).Bild;

    /// <summary>Ist der Schaden noch nicht behoben?</summary>
    public bool Offen => Behoben == null;

    /// <summary>Stellt der Schaden das Fahrzeug still (eine offene schwere Sache, E-22)?</summary>
    public bool StelltStill => Schwere == Schadensschwere.Schwer && Offen;

    /// <summary>Der Ersatzteil-Spruch zur Schwere, fertig angezeigt (E-22).</summary>
    public string Folgetext => Ersatzteilkatalog.Schweretext(Schwere);

    /// <summary>Die Anzeige „seit dem Schaden" (E-22).</summary>
    public string Seittext => Anzeigetext.Text("seit {0:dd.MM.yyyy HH:mm}", Entstanden.ToLocalTime());

    /// <summary>Die Standzeit des Teils als fertiger Text (E-17).</summary>
    public string Standzeittext => Ersatzteilkatalog.Art(Teil).Standzeittext;

    /// <summary>Die Teile-Zahl für die Werkstatt-Karte (E-22) — ohne Währung.</summary>
    public string Teilepreistext => $"{Ersatzteilkatalog.Preis(Teil):N0}";

    /// <summary>Die Lager-Zeile des Alles erledigt-Bildschirms (E-22).</summary>
    public string Lagertext => Anzeigetext.Text("nicht im Lager");
}

/// <summary>Eine Lagerkarte aus dem Backend (<c>GET /api/warehouse</c>, E-20): „so steht’s im Backend".</summary>
public sealed record Lagerkarte(Ersatzteil Teil, int Bestand)
{
    /// <summary>Der angezeigte Name — aus dem Katalog (E-17).</summary>
    public string Name => Ersatzteilkatalog.Name(Teil);

    /// <summary>Bild zum Ersatzteil.</summary>
    public string Bild => Ersatzteilkatalog.Art(Teil).Bild;

    /// <summary>Wie viel eine Karte maximal fasst (E-20).</summary>
    public int Fasst => Lagerregeln.JeKarte(Teil);

    /// <summary>Der Bestand-im-Verhältnis-zum-Fasst-Text, fertig (E-20).</summary>
    public string Bestandstext => $"{Bestand} / {Fasst}";

    /// <summary>Ist die Karte voll (kein Plus-Knopf mehr, E-20)?</summary>
    public bool Voll => Bestand >= Fasst;
}
