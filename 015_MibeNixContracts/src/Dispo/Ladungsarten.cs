/*
 * Maps trailer kinds to display names, turns stored numbers back into kinds, and guesses a kind
 * from a trailer body description.
 */
namespace MibeNix.Contracts.Dispo;

public static class Ladungsarten
{
    /// <summary>
    /// Any kind without its own arm, Plane included, shows as Planenauflieger.
    /// </summary>
    public static string Name(Ladungsart art) => art switch
    {
        Ladungsart.Kuehl => Anzeigetext.Text("Kühlauflieger"),
        Ladungsart.Tank => Anzeigetext.Text("Tankauflieger"),
        Ladungsart.Tieflader => Anzeigetext.Text("Tieflader"),
        Ladungsart.Container => Anzeigetext.Text("Containerauflieger"),
        Ladungsart.Flachbett => Anzeigetext.Text("Flachbettauflieger"),
        Ladungsart.Silo => Anzeigetext.Text("Siloauflieger"),
        _ => Anzeigetext.Text("Planenauflieger")
    };

    /// <summary>
    /// Any number that is not a defined member falls back to Plane.
    /// </summary>
    public static Ladungsart Gesund(int wert) => Enum.IsDefined(typeof(Ladungsart), wert) ? (Ladungsart)wert : Ladungsart.Plane;

    public static Ladungsart? AusAufbau(string? aufbau)
    {
        if (string.IsNullOrWhiteSpace(aufbau)) return null;
        var spur = aufbau.Trim().ToLowerInvariant();
        // Checks run in order, so a description containing both "insulated" and "tank" counts as
        // Kuehl; container and flatbed must be prefixes.
        if (spur.Contains("refrigerated") || spur.Contains("insulated")) return Ladungsart.Kuehl;
        if (spur.Contains("silo")) return Ladungsart.Silo;
        if (spur.Contains("tank")) return Ladungsart.Tank;
        if (spur.Contains("lowboy") || spur.Contains("lowbed") || spur.Contains("dropdeck")) return Ladungsart.Tieflader;
        if (spur.StartsWith("container", StringComparison.Ordinal)) return Ladungsart.Container;
        if (spur.StartsWith("flatbed", StringComparison.Ordinal) || spur == "log") return Ladungsart.Flachbett;
        if (spur.Contains("curtainside") || spur.Contains("dryvan")) return Ladungsart.Plane;
        // Unrecognised descriptions give null rather than Plane, unlike Gesund.
        return null;
    }
}
