/*
 * Immutable record with two strings, an Eintraege array, a Weitere count and a WirdGeloescht flag.
 */
namespace MibeNix.Contracts.Companies
{
    /// <summary>
    /// Record equality compares Eintraege by array reference, not by its elements.
    /// </summary>
    public sealed record Uebertragungshindernis(string Art, string Text, string[] Eintraege, int Weitere = 0, bool WirdGeloescht = true);
}
