using System;

namespace MibeNix.Contracts.Companies;

/// <summary>Der eingestellte Bonus samt Überschrift und Laufzeit.</summary>
public sealed class Aktion
{
    public bool An { get; init; }
    public string Titel { get; init; } = "";
    public decimal Faktor { get; init; } = 1m;

    /// <summary>Leer heißt: sofort und bis auf weiteres.</summary>
    public DateTime? Ab { get; init; }

    public DateTime? Bis { get; init; }

    /// <summary>„An“ allein reicht nicht, die Zeiten entscheiden mit über den Stand.</summary>
    public bool Laeuft =>
        An && (Ab is null || Ab.Value <= DateTime.UtcNow) && (Bis is null || Bis.Value > DateTime.UtcNow);

    /// <summary>
    /// Order matters: switched off comes first, then a start still in the future gives "Geplant",
    /// and anything past Bis is "Abgelaufen".
    /// </summary>
    public string Zustand => !An ? "Aus" : !Laeuft && Ab is not null && Ab.Value > DateTime.UtcNow ? "Geplant" : Laeuft ? "Läuft" : "Abgelaufen";

    /// <summary>Der Faktor zum Anzeigen.</summary>
    public string Faktortext => $"{Faktor:0.##}fach";

    /// <summary>Die eine Zeile, die Kontoseite und Verwaltung unter den Namen setzen.</summary>
    public string Zeile => !An ? "Keine Aktion eingestellt." :
        $"{Titel} · {Faktortext} aufs Speditionsziel · {(Ab is null ? "sofort" : $"ab {DateTime.SpecifyKind(Ab.Value, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}")} {(Bis is null ? "ohne Ende" : $"bis {DateTime.SpecifyKind(Bis.Value, DateTimeKind.Utc).ToLocalTime():dd.MM. HH:mm}")}";
}
