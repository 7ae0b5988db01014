namespace MibeNix.Contracts.Telemetrie;

using static Anzeigetext;

// Busmodelle<para>
//
// Die Busse des Spiels, erkannt an der Fahrzeugkennung oder, wo keine geliefert wird,
// an der Marke und einem Teil des Modellnamens.</para>
public static class Busmodelle
{
    private static readonly (string Marke, string Teil)[] Namen = new[]
    {
        ("MAN", "Lion's Coach"),
        ("Scania", "Touring"),
        ("Volvo", "9700")
    };

    public static readonly IReadOnlyList<string> Kennungen = new[]
    {
        "vehicle.man.lions_24",
        "vehicle.scania.touring_23",
        "vehicle.volvo.9700_23"
    };

    public static bool IstBus(string lkwKennung)
    {
        // Null or empty input is not a bus; whitespace is trimmed only after this check.
        if ((lkwKennung?.Length ?? 0) <= 0)
        {
            return false;
        }
        return Kennungen.Contains(lkwKennung.Trim(), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Für Fahrzeuge, deren Kennung nicht geliefert wird: die Marke und ein Teil des Modellnamens.</summary>
    public static bool IstBusname(string marke, string name)
    {
        if ((marke?.Length ?? 0) > 0 && (name?.Length ?? 0) > 0)
        {
            // The make must match exactly apart from case; the model name only has to contain the
            // part.
            return Namen.Any(bus =>
                string.Equals(bus.Marke, marke.Trim(), StringComparison.OrdinalIgnoreCase)
                && name.Contains(bus.Teil, StringComparison.OrdinalIgnoreCase));
        }
        return false;
    }
}
