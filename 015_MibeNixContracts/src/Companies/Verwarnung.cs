namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Verwarnung an einen Fahrer.
/// </summary>
public sealed class Verwarnung
{
    public int Id { get; init; }
    public int UserId { get; init; }

    /// <summary>Die Fahrt, um die es geht. Entfällt, wenn die Warnung keine Fahrt betrifft.</summary>
    public int? FahrtId { get; init; }

    public string Von { get; init; } = "";

    /// <summary>Der Verstoß, einzeilig.</summary>
    public string Text { get; init; } = "";
    public DateTime Zeitpunkt { get; init; }

    /// <summary>
    /// Der Zeitpunkt in Ortszeit.
    /// </summary>
    public DateTime ZeitpunktOrt => DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime();

    /// <summary>Ob die Verwarnung abgelaufen ist.</summary>
    public bool Abgelaufen => Verwarnungsregeln.IstAbgelaufen(Zeitpunkt, DateTime.UtcNow);

    /// <summary>Die Verwarnung als einzeilige Kopfzeile.</summary>
    public string Kopfzeile =>
        $"{ZeitpunktOrt:dd.MM.yyyy HH:mm} · von {(Von.Length > 0 ? Von : "Team")}"
        + (FahrtId is {} fahrt ? $" · Fahrt {fahrt}" : "")
        + (Abgelaufen ? " · abgelaufen" : "");
}
