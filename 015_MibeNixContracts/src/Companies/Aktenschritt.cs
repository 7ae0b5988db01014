namespace MibeNix.Contracts.Companies;

/// <summary>Ein Block im Was-passiert-jetzt-Streifen.</summary>
/// <param name="Titel">Der Titel des Blocks.</param>
/// <param name="Satz">Eine Zeile, die klar sagt, was das heißt.</param>
/// <param name="Eingriff">Welchen Eingriff der Block vorbereitet.</param>
/// <param name="Knopf">Der Schalter am Block. Leer heißt: kein Schalter, der Block ist nur ein Hinweis.</param>
public sealed record Aktenschritt(string Titel, string Satz, Benutzereingriff Eingriff, string Knopf)
{
    /// <summary>
    /// Knopf must not be null, because Length would throw; an empty string is the agreed way to say
    /// the block is only a hint.
    /// </summary>
    public bool HatKnopf => Knopf.Length > 0;

    /// <summary>
    /// Both message fields default to empty, so a step created without them still has non-null
    /// text.
    /// </summary>
    public string Nachrichttitel { get; init; } = "";

    public string Nachrichttext { get; init; } = "";
}
