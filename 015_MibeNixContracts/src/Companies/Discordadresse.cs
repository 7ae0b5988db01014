/*
 * Checks whether a host name belongs to one of the allowed Gastgeber domains.
 */
namespace MibeNix.Contracts.Companies;

public static class Discordadresse
{
    public static readonly string[] Gastgeber = ["discord.com", "discordapp.com"];

    /// <summary>
    /// Accepts an exact match or a subdomain, ignoring case. The leading dot is what makes
    /// "ptb.discord.com" pass while "notdiscord.com" fails; null or empty is rejected.
    /// </summary>
    public static bool IstDiscord(string? gastgeber) =>
        gastgeber is { Length: > 0 } && Gastgeber.Any(erlaubt =>
            gastgeber.Equals(erlaubt, StringComparison.OrdinalIgnoreCase) ||
            gastgeber.EndsWith("." + erlaubt, StringComparison.OrdinalIgnoreCase));
}
