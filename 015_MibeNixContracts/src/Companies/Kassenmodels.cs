namespace MibeNix.Contracts.Companies;

/// <summary>
/// Eine Buchung auf einem Privatkonto oder in der Speditionskasse.
/// </summary>
public sealed class Buchungszeile
{
    /// <summary>Zum Nachschlagen bei der Verwaltung.</summary>
    public int Id { get; init; }

    /// <summary>Einnahme positiv, Ausgabe negativ.</summary>
    public long Cents { get; init; }

    /// <summary>Zweck der Buchung.</summary>
    public string Zweck { get; init; } = "";

    /// <summary>Von wem das Geld kommt oder an wen es geht.</summary>
    public string Gegenseite { get; init; } = "";

    /// <summary>Kontostand in Cents danach.</summary>
    public long StandCents { get; init; }

    /// <summary>Spiel zur Buchung, leer, wenn keins dazugehört.</summary>
    public string Spiel { get; init; } = "";

    /// <summary>Zeitpunkt der Buchung in UTC.</summary>
    public DateTime Zeitpunkt { get; init; }

    /// <summary>Ist es eine Einnahme.</summary>
    public bool IstEingang => Cents >= 0;

    /// <summary>Was gebucht ist, für Kontoblatt und App.</summary>
    public string Betrag => $"{Cents / 100m:N2} €";

    /// <summary>Der Stand danach, als Text.</summary>
    public string Stand => $"{StandCents / 100m:N2} €";

    /// <summary>Ortszeit, so wie sie im Menü steht.</summary>
    public DateTime Ortszeit => DateTime.SpecifyKind(Zeitpunkt, DateTimeKind.Utc).ToLocalTime();

    /// <summary>Gegenseite, wenn bekannt, und der Stand danach.</summary>
    public string Untertitel => Gegenseite.Length > 0 ? Gegenseite + " · Stand danach " + Stand : "Stand danach " + Stand;
}

/// <summary>
/// Ein Konto mit seinen letzten Buchungen, Privatkonto oder Speditionskasse.
/// </summary>
public sealed class Kontoblatt
{
    /// <summary>
    /// Selects the heading. Only Kontoseite.Kasse shows as a company till, and every other value
    /// reads as a private account.
    /// </summary>
    public Kontoseite Seite { get; init; }

    /// <summary>Benutzername oder Name der Spedition, zur Anzeige.</summary>
    public string Name { get; init; } = "";

    /// <summary>Kassenstand oder Kontostand in Cents gerade.</summary>
    public long StandCents { get; init; }

    /// <summary>Nummer des Kontos.</summary>
    public int Id { get; init; }

    /// <summary>Letzte Buchungen, neueste zuerst.</summary>
    public IReadOnlyList<Buchungszeile> Buchungen { get; init; } = Array.Empty<Buchungszeile>();

    /// <summary>Der Stand als Text, für die Kopfzeile im Menü.</summary>
    public string Stand => $"{StandCents / 100m:N2} €";

    /// <summary>Die Überschrift über dem Kontoblatt.</summary>
    public string Kopfzeile => Seite == Kontoseite.Kasse ? "Speditionskasse · " + Name : "Konto von " + Name;
}
