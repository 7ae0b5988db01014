using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Companies;

/// <summary>
/// Wo jemand mit seinen Antraegen steht: der noch offene und der zuletzt erledigte.
/// </summary>
public sealed class Antragsstand
{
    public Namensantrag? Offener { get; init; }
    public Namensantrag? Letzter { get; init; }

    public bool LaeuftEiner => Offener is not null;

    /// <summary>
    /// Gives an empty string when nothing is open, so the view needs no null check.
    /// </summary>
    public string Hinweis => Offener is { } offen
        ? Anzeigetext.Text("Antrag läuft: {0}. Wir sehen ihn uns an.", new object[] { offen.NeuerName })
        : "";
}

/// <summary>
/// Wer Antraege sehen und entscheiden darf, und welche Namen und Gruende taugen.
/// </summary>
public static class Antragsregeln
{
    public const int NameMindestens = 3;
    public const int NameHoechstens = 32;
    public const int SpeditionMindestens = 3;
    public const int SpeditionHoechstens = 60;
    public const int GrundMindestens = 3;
    public const int GrundHoechstens = 300;
    public const int Hoechstzahl = 60;
    public const int Aenderungstage = 30;

    public static bool DarfSehen(Systemrolle rolle) => rolle != Systemrolle.None;

    /// <summary>
    /// This relies on role order: every role ranked at or above Supporter may decide.
    /// </summary>
    public static bool DarfEntscheiden(Systemrolle rolle) => rolle >= Systemrolle.Supporter;

    /// <summary>Kann ein Benutzername so gewaehlt werden, wie er am Ende im Konto steht.</summary>
    public static bool BenutzernameTaugt(string? name) => Taugt(name, NameMindestens, NameHoechstens);

    /// <summary>Eine Spedition muss zusaetzlich eindeutig sein, das prueft erst der Server.</summary>
    public static bool SpeditionsnameTaugt(string? name) => Taugt(name, SpeditionMindestens, SpeditionHoechstens);

    /// <summary>
    /// The name is trimmed before measuring, and null counts as empty. For example "  ab  " has 2
    /// characters and fails the minimum of 3. A control character anywhere rejects the name.
    /// </summary>
    private static bool Taugt(string? name, int mindestens, int hoechstens)
    {
        var sauber = (name ?? "").Trim();
        return sauber.Length >= mindestens && sauber.Length <= hoechstens && !sauber.Any(char.IsControl);
    }

    /// <summary>
    /// An acceptance may have no reason. A rejection needs 3 to 300 characters after trimming.
    /// </summary>
    public static bool GrundTaugt(bool annehmen, string? grund)
    {
        var lang = (grund ?? "").Trim().Length;
        // Zu einer Zusage braucht es nichts, zu einer Absage aber etwas, woran jemand sieht, was er aendern soll.
        return annehmen ? lang <= GrundHoechstens : lang >= GrundMindestens && lang <= GrundHoechstens;
    }

    /// <summary>Was im Namen stehen bleibt, wenn Leerzeichen bereinigt wurden.</summary>
    public static string Bereinigt(string? name) =>
        System.Text.RegularExpressions.Regex.Replace((name ?? "").Trim(), @"\s+", " ");

    /// <summary>Gruende zum Anklicken für den Haken, damit nicht jedes Mal einer getippt werden muss.</summary>
    public static IReadOnlyList<string> FertigeGruende(Antragsart art) => art switch
    {
        Antragsart.Speditionsname => ["Name ist schon vergeben", "Name einer echten Firma",
            "Zu oft umbenannt, bitte warte ein paar Tage"],
        Antragsart.Academy => ["Ergebnis ist auf dem Bild nicht zu sehen", "Bild ist unscharf oder abgeschnitten",
            "Kategorie passt nicht zum Bild"],
        Antragsart.Speditionslogo => ["Zeigt eine fremde Marke", "Bild ist unscharf oder zu klein",
            "Inhalt ist nicht erlaubt", "Bild enthält zu viel Text und ist nicht lesbar",
            "Zeigt Personen oder Gesichter",
            "Das Logo ist ein Bild von einer anderen Spedition"],
        _ => ["Sonderschrift ist nicht erlaubt", "Name ist beleidigend", "Name gibt sich als Team aus"],
    };
}
