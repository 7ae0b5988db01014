namespace MibeNix.Contracts.Companies;

/// <summary>
/// Prüfungen für die Anmeldung mit Apple.
/// Rein: keine Datenbank, keine Zeitquelle, keine Zufälle.
/// </summary>
public static class Appleregeln
{
    /// <summary>Wie lang die Nonce höchstens sein darf.</summary>
    public const int NonceHoechstens = 200;

    /// <summary>
    /// Die längste Kennung (sub), die angenommen wird (Appleregeln.IstKennung).
    /// </summary>
    public const int KennungHoechstens = 64;

    /// <summary>
    /// Der Abdruck der Nonce: Kleinbuchstaben-Hex von SHA-256 der UTF-8-Nonce.
    /// </summary>
    public static string NonceHash(string nonce) =>
        Convert.ToHexStringLower(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(nonce)));

    /// <summary>
    /// Stimmt die Nonce mit dem Abdruck im Token überein? Verglichen wird in fester Zeit,
    /// ohne Rücksicht auf Groß- und Kleinschreibung im Token. Ohne Nonce stimmt es nur,
    /// wenn auch das Token keine trägt.
    /// </summary>
    public static bool NonceStimmt(string roh, string imToken)
    {
        // With no raw nonce the check only passes if the token carries none either.
        if (string.IsNullOrEmpty(roh)) return string.IsNullOrEmpty(imToken);
        if (string.IsNullOrEmpty(imToken)) return false;
        // Both sides are lower-case hex of equal length when they match; FixedTimeEquals keeps the
        // comparison time independent of where the bytes differ.
        return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
            System.Text.Encoding.ASCII.GetBytes(NonceHash(roh)),
            System.Text.Encoding.ASCII.GetBytes(imToken.ToLowerInvariant()));
    }

    /// <summary>Eine Kennung ohne Besitzer oder mit demselben Nutzer als Besitzer darf verknüpft werden.</summary>
    public static bool DarfVerknuepfen(int? besitzer, int nutzer) =>
        besitzer is null || besitzer == nutzer;

    /// <summary>Nicht leer und nicht länger als KennungHoechstens.</summary>
    public static bool IstKennung(string? sub) =>
        sub is { Length: > 0 and <= KennungHoechstens };
}
