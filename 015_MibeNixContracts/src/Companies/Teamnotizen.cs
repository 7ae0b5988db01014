namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was das Team den anderen Prüfern zu einem Fahrer sagt. Mehrere Einträge pro Konto.
/// </summary>
public sealed class Teamnotiz
{
    public DateTime Zeitpunkt { get; init; }
    public string Von { get; init; } = "";
    public string Text { get; init; } = "";

    /// <summary>Zeitpunkt in Ortszeit und Verfasser.</summary>
    public string Kopfzeile => $"{DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy HH:mm} · {(Von.Length > 0 ? Von : "Team")}";
}

/// <summary>Was ein Bearbeiter als Teamnotiz sendet.</summary>
public sealed record Teamnotizwunsch(string Text);

/// <summary>
/// Grenzen am Eintrag.
/// </summary>
public static class Teamnotizregeln
{
    public const string Spalte = "Teamnotiz";
    /// <summary>Kürzer ist kein Eintrag.</summary>
    public const int TextMindestens = 3;
    /// <summary>Die größte erlaubte Länge.</summary>
    public const int TextHoechstens = 500;
    /// <summary>Höchstzahl je Konto.</summary>
    public const int Hoechstzahl = 30;

    /// <summary>Wer Teamnotizen sehen und schreiben darf.</summary>
    public static bool DarfSehen(Systemrolle rolle) => rolle >= Systemrolle.Bot;
    /// <summary>Der getrimmte Text liegt zwischen Mindest- und Höchstlänge.</summary>
    public static bool TextTaugt(string? text)
    {
        // Null counts as empty, and surrounding whitespace is ignored, so "  ab " has length 2 and
        // is rejected.
        var laenge = (text ?? "").Trim().Length;
        return laenge >= TextMindestens && laenge <= TextHoechstens;
    }
}
