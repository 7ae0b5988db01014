/*
 * Works out a vehicle's resale value from its purchase price and kilometres driven. The value
 * falls linearly to a five percent floor, amounts are rounded to whole cents, and Hinweis builds
 * the display text from the same figures.
 */
namespace MibeNix.Contracts.Niederlassungen;

public static class Verkaufsregeln
{
    /// <summary>Spielstrecke, auf der der Lkw abgeschrieben ist.</summary>
    public const float Abschreibungsstrecke = 250000f;

    public const decimal Untergrenze = 0.05m;

    /// <summary>
    /// The share kept is 1 at zero or negative km and 0.05 from 250000 km on, linear in between;
    /// 125000 km gives 1 − 0.95 × 0.5 = 0.525.
    /// </summary>
    public static decimal Restwertanteil(float gefahreneKm)
    {
        if (gefahreneKm <= 0f)
        {
            return 1m;
        }

        if (gefahreneKm >= Abschreibungsstrecke)
        {
            return Untergrenze;
        }

        var grund = (decimal) (gefahreneKm / Abschreibungsstrecke);
        return 1m - (1m - Untergrenze) * grund;
    }

    /// <summary>
    /// A zero or negative price yields 0; otherwise price times share, rounded half away from zero.
    /// </summary>
    public static long ErloesCents(long kaufpreisCents, float gefahreneKm)
    {
        if (kaufpreisCents <= 0)
        {
            return 0;
        }

        var erloes = (decimal) kaufpreisCents * Restwertanteil(gefahreneKm);
        return (long) Math.Round(erloes, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Rounds the price to cents first, so 100.005 becomes 10001 cents, then divides the result
    /// back into currency units.
    /// </summary>
    public static decimal Erloes(decimal kaufpreis, float gefahreneKm)
    {
        var cents = (long) Math.Round(kaufpreis * 100m, MidpointRounding.AwayFromZero);
        return ErloesCents(cents, gefahreneKm) / 100m;
    }

    /// <summary>
    /// Without a positive price only a fixed message is returned; otherwise the revenue, the given
    /// zeichen, the share and the km fill the format.
    /// </summary>
    public static string Hinweis(decimal kaufpreis, float gefahreneKm, string zeichen)
    {
        if (kaufpreis <= 0m)
        {
            return Anzeigetext.Text("Zu diesem Fahrzeug ist kein Kaufpreis bekannt.");
        }

        var anteil = Restwertanteil(gefahreneKm);
        return Anzeigetext.Text("Bringt {0:N0} {1}, das sind {2:P0} vom Kaufpreis ", Erloes(kaufpreis, gefahreneKm), zeichen, anteil)
               + Anzeigetext.Text("nach {0:N0} km.", gefahreneKm);
    }
}
