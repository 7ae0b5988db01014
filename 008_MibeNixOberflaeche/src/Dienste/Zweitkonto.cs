namespace MibeNix.Oberflaeche.Dienste;

/// <summary>
/// Das zweite Konto, das derselbe Klient derselben Maschine führt, ohne daß eines dem anderen in die Quere kommt.
/// </summary>
public static class Zweitkonto
{
    public const string Schalter = "--zweitkonto";

    public static bool An { get; private set; }

    public static void LiesAus(string[] argumente)
    {
        // Any argument matching exactly, in any case, turns it on. Each call recomputes the value.
        An = argumente.Any(a => string.Equals(a, Schalter, StringComparison.OrdinalIgnoreCase));
    }
}
