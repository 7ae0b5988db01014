/*
 * Describes one change-log entry: the table, row, column, old and new values, and who made the
 * change and when. The computed properties turn it into readable labels, showing blank values as
 * "leer" and the time in local time.
 */
namespace MibeNix.Contracts.Companies;

public sealed class Protokollzeile
{
    public int Id { get; init; }

    public int EintragId { get; init; }

    public string Vorher { get; init; }

    public string Nachher { get; init; }

    public DateTime Zeitpunkt { get; init; }

    public string Wer { get; init; } = "";

    public string Tabelle { get; init; } = "";

    public string Spalte { get; init; } = "";

    /// <summary>
    /// Produces the table's display name followed by the row number, e.g. "… Nr. 42".
    /// </summary>
    public string Bereich => $"{Datenbanknamen.Tabelle(Tabelle).Name} Nr. {EintragId}";

    public string Feld => Datenbanknamen.Spalte(Spalte);

    public string Vorherwert => Leerersatz(Vorher);

    public string Nachherwert => Leerersatz(Nachher);

    /// <summary>
    /// Treats the stored time as UTC whatever its Kind, then converts it to the machine's local
    /// zone.
    /// </summary>
    public DateTime Ortszeit => DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime();

    private static string Leerersatz(string wert) =>
        string.IsNullOrWhiteSpace(wert) ? "leer" : wert;
}
