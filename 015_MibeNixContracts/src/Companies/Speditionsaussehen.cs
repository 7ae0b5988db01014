/*
 * Declares three immutable positional records that only carry data and compare by value.
 */
namespace MibeNix.Contracts.Companies
{
    public sealed record Xpeingriff(string Aktion, int Xp, string Schluessel, string Grund);

    /// <summary>
    /// The last four parameters are optional, defaulting to empty strings and zero.
    /// </summary>
    public sealed record Speditionsaussehen(int Level, string Rahmen, string Namensfarbe, string Symbol, string Akzentfarbe = "", string Slogan = "", string Stil = "", long Xp = 0);

    public sealed record Xpaufstieg(int Firma, int Von, int Bis);
}
