namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Bitte um Handy-Freigabe fuer ein Konto.
/// </summary>
public sealed record Handyfreigabewunsch(string Konto);

/// <summary>
/// Die gewuenschte Handy-Stufe.
/// </summary>
public sealed record Handystufewunsch(Handystufe Stufe);

/// <summary>Eine Freigabezeile: Benutzer, Name und Zeitpunkt der Freigabe.</summary>
public sealed class Handyfreigabezeile
{
    public int UserId { get; init; }
    public string Name { get; init; } = "";
    /// <summary>
    /// Treated as UTC whatever its Kind, so values must be stored in UTC or the shown date shifts.
    /// </summary>
    public DateTime Am { get; init; }

    /// <summary>Das Datum der Freigabe als Text "seit dd.MM.yyyy" in Ortszeit.</summary>
    public string Seitzeile => $"seit {DateTime.SpecifyKind(Am, DateTimeKind.Utc).ToLocalTime():dd.MM.yyyy}";
}

/// <summary>Der ganze Freigabestand: Stufe und freigegebene Konten.</summary>
public sealed record Handyfreigabestand(Handystufe Stufe, Handyfreigabezeile[] Konten);
