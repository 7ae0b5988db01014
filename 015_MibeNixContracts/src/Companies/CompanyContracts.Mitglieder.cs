namespace MibeNix.Contracts.Companies;

/// <summary>Rolle anlegen, samt Bruttolohn, den trägt die Rolle.</summary>
public sealed record RolleAnlegenRequest(string Name, string Farbe, long Rechte, decimal Bruttolohn);

/// <summary>Rolle ändern.</summary>
public sealed record RolleAendernRequest(string Name, string Farbe, long Rechte, decimal Bruttolohn);

/// <summary>Manuelle Reihenfolge der Firmen-Rollen.</summary>
public sealed record Rollenreihenfolge(int[] Ids);

/// <summary>Rutscht eine Rolle an eine andere Stelle: sie hebt die Übrigen an oder schiebt sie ein Feld weiter. Auf sich selbst oder bei unbekannten Ids bleibt die Liste unverändert.</summary>
public static class Rollensortierung
{
    /// <summary>
    /// Returns the caller's own list instance when nothing moves, and a new list otherwise. With
    /// duplicate ids only the first occurrence counts.
    /// </summary>
    public static IReadOnlyList<int> Schiebe(IReadOnlyList<int> ids, int gezogen, int ziel)
    {
        if (gezogen == ziel) return ids;

        var liste = ids.ToList();
        int quelle = liste.IndexOf(gezogen);
        int zielIndex = liste.IndexOf(ziel);
        // Either id missing means no change, not an exception.
        if (quelle < 0 || zielIndex < 0) return ids;

        // The target index is taken before removal, so the dragged id lands after the target when
        // moving down and before it when moving up. With [1,2,3,4], dragging 1 onto 3 gives
        // [2,3,1,4], and dragging 4 onto 2 gives [1,4,2,3].
        liste.RemoveAt(quelle);
        liste.Insert(zielIndex, gezogen);
        return liste;
    }
}

/// <summary>Ein Mitarbeiter samt Rolle. Schmuck, Gehalt, Führerscheine und Tankkarte können null sein.</summary>
public sealed record MitgliedRow(
    int UserId,
    string Name,
    string? AvatarUrl,
    int? RolleId,
    string Rolle,
    string Rollenfarbe,
    bool IstInhaber,
    DateTime DabeiSeit,
    Schmuck? Schmuck = null,
    decimal? Gehalt = null,
    IReadOnlyList<Fuehrerschein>? Fuehrerscheine = null,
    bool? Tankkarte = null);

/// <summary>Anfrage, die Spedition an jemand anderen zu übergeben.</summary>
public sealed record Inhaberwechsel(
    int VonUserId,
    string Von,
    int AnUserId,
    string An,
    DateTime Erstellt);

/// <summary>Wunsch, wer die Spedition künftig führen soll.</summary>
public sealed record Inhaberwechselwunsch(int AnUserId);

/// <summary>Die fertigen Meldungen dazu, auf Deutsch. Lebt hier, damit jede Quelle dieselben Sätze schickt.</summary>
public static class Inhaberregeln
{
    /// <summary>
    /// Titles and texts come in pairs per event, so offer, acceptance and refusal each need both.
    /// Names are inserted unescaped.
    /// </summary>
    public static string Angebotstitel(string spedition) => $"Übergabe von {spedition}";

    public static string Angebotstext(string vonName, string spedition) =>
        $"{vonName} möchte dir die Geschäftsführung von {spedition} übergeben. Du findest die Anfrage unter Spedition, Allgemein. Nimmst du an, gehören dir danach Kasse, Fahrzeuge und Niederlassungen.";

    public static string Zusagetitel(string spedition) => $"Übergabe von {spedition} angenommen";

    public static string Zusagetext(string anName, string spedition) =>
        $"{anName} führt {spedition} ab sofort. Du bist weiter dabei, aber nicht mehr in der Geschäftsführung.";

    public static string Absagetitel(string spedition) => $"Übergabe von {spedition} abgelehnt";

    public static string Absagetext(string anName, string spedition) =>
        $"{anName} hat die Übergabe von {spedition} abgelehnt. Es bleibt alles, wie es war.";
}
