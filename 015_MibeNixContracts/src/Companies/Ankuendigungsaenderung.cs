/*
 * Holds the values for changing an announcement as a positional record, with Sichtbar defaulting
 * to true.
 */
namespace MibeNix.Contracts.Companies;

public sealed record Ankuendigungsaenderung(
    string Titel, string Text, Ankuendigungsstufe Stufe,
    DateTime? Ab, DateTime? Bis, int? CompanyId, bool Sichtbar = true)
{
    /// <summary>
    /// This is not a constructor parameter, so it is set only by an initializer and stays null
    /// otherwise.
    /// </summary>
    public bool? NurOpenBeta { get; init; }
}
