namespace MibeNix.Contracts.Diagnose;

/// <summary>
/// Ein Wunsch auf eine Korrektur.
/// </summary>
/// <param name="Art">Eine aus <see cref="Supportkorrekturregeln"/>, kleingeschrieben.</param>
/// <param name="Prozent">Nur bei Frachtschaden: wogegen der Fahrer geklagt hat. Fehlt er — oder
/// liegt er nicht zwischen null und dem Schaden — ersetzt der Schaden selbst.</param>
public sealed record Supportkorrekturwunsch(
    string Art,
    int Bezug,
    string DiscordId,
    string Ticket,
    string Begruendung,
    decimal? Prozent = null);

/// <summary>
/// Was auf einen Korrekturwunsch zurueckgegeben wird.
/// </summary>
public sealed record Supportkorrekturantwort(bool Gebucht, long BetragCents, string Text);

/// <summary>
/// Was eine Korrektur tatsaechlich wert ist — und nach welcher Formel.
/// </summary>
public static class Supportkorrekturregeln
{
    public const string Lichtstrafe = "lichtstrafe";

    public const string Frachtschaden = "frachtschaden";

    public const int BegruendungHoechstens = 600;

    public const int TicketHoechstens = 16;

    /// <summary>
    /// True when no bits are set, or when either of the bits in mask 6 (values 2 and 4) is set.
    /// </summary>
    public static bool LichtstrafeFalsch(uint lichter)
    {
        return lichter == 0 || (lichter & 6u) != 0;
    }

    /// <summary>
    /// Die Ankuendigung liegt vor <see cref="FokusfehlerBis"/>, nicht vor dem Start der Fahrt
    /// und, falls die Fahrt beendet ist, nicht nach ihrem Ende.
    /// </summary>
    public static bool FokusfehlerMoeglich(DateTime ankuendigungUtc, DateTime gestartetUtc, DateTime? beendetUtc)
    {
        // All three bounds must hold. A trip that has not ended only needs the announcement at or
        // after its start and before the cutoff.
        return ankuendigungUtc < FokusfehlerBis
            && ankuendigungUtc >= gestartetUtc
            && (beendetUtc is not { } b || ankuendigungUtc <= b);
    }

    public static readonly DateTime FokusfehlerBis = new(2026, 10, 29, 6, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Negative revenue counts as zero, and the percentage is clamped to 0..100 before multiplying.
    /// The product is rounded half away from zero, so 12.5 × 3 = 37.5 gives 38.
    /// </summary>
    public static long Schadenbetrag(decimal erloes, decimal schadenProzent)
    {
        return (long)Math.Round(
            Math.Max(0m, erloes) * Math.Clamp(schadenProzent, 0m, 100m),
            MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Was erstattet wird: der Schaden, gedeckelt auf das, worueber der Fahrer klagt.
    /// </summary>
    public static decimal Erstattbar(decimal schaden, decimal? gewuenscht)
    {
        // Null, zero, negative or at least the damage all fall back to the damage. With damage 40,
        // a request of 25 gives 25, and a request of 40 or 55 gives 40.
        return gewuenscht is > 0m && gewuenscht < schaden
            ? gewuenscht.Value
            : schaden;
    }
}
