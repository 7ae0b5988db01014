/*
 * Holds a chosen driver by id and name; an id of zero or below means nobody is chosen.
 */
namespace MibeNix.Contracts.Niederlassungen;

public sealed record Fahrerwahl(int Id, string Name)
{
    public const string KiZusatz = " (KI)";

    public bool Niemand => Id <= 0;

    /// <summary>
    /// A null or empty name never matches; otherwise the name must equal Name exactly, or with
    /// KiZusatz appended.
    /// </summary>
    public bool Gehoert(string fahrer) =>
        fahrer is {Length: > 0}
        && (string.Equals(Name, fahrer, StringComparison.Ordinal)
            || string.Equals(Name, fahrer + KiZusatz, StringComparison.Ordinal));
}
