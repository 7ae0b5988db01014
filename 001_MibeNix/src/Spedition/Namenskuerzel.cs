namespace MibeNix.Spedition;

/// <summary>Kurze Form für einen Namen und die Stufe der Fahrstilanzeige aus einer Schadensneigung. Beides steht groß auf den Karten der Jobagentur; die Regeln bleiben im Server.</summary>
public static class Namenskuerzel
{
    public static string Aus(string name)
    {
        // Space, underscore, hyphen and dot all separate parts; "max_power" gives "MP", a single
        // part "Anna" gives "AN", a one-letter name stays as is. An empty name returns an empty
        // string.
        var teile = name.Split([' ', '_', '-', '.'], StringSplitOptions.RemoveEmptyEntries);
        var kuerzel = teile.Length > 1 ? $"{teile[0][0]}{teile[1][0]}" : name.Length > 1 ? name[..2] : name;
        return kuerzel.ToUpperInvariant();
    }

    /// <summary>
    /// Only spaces split here, so "max_power" is returned whole as the first name.
    /// </summary>
    public static string Vorname(string name) => name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;

    /// <summary>Stufe wie in <see cref="MibeNix.Contracts.Jobs.Fahrerbewertung.Farbstufe"/>, je höher, desto sauberer: rabiat 0, normal 1, vorsichtig 2.</summary>
    public static int Fahrstilstufe(int schadensneigung) => schadensneigung switch
    {
        < 30 => 2,
        < 65 => 1,
        _ => 0
    };
}
