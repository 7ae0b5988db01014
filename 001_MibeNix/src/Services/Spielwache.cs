namespace MibeNix.Services;

/// <summary>
/// Ob ein Euro Truck Simulator 2 oder American Truck Simulator läuft. Das Ergebnis gilt drei Sekunden.
/// </summary>
public static class Spielwache
{
    /// <summary>
    /// Besides the executable names, the window-style names also count as a running game.
    /// </summary>
    private static readonly string[] Namen =
    [
        "eurotrucks2", "amtrucks", "Euro Truck Simulator 2", "American Truck Simulator"
    ];

    private static readonly TimeSpan Frist = TimeSpan.FromSeconds(3);
    private static bool _laeuft;
    private static DateTime _geprueft = DateTime.MinValue;

    /// <summary>Läuft das Spiel? Innerhalb der Frist kommt das letzte Ergebnis zurück.</summary>
    public static bool SpielLaeuft
    {
        get
        {
            if (DateTime.UtcNow - _geprueft < Frist) return _laeuft;

            _geprueft = DateTime.UtcNow;
            _laeuft = Suche();
            return _laeuft;
        }
    }

    private static bool Suche()
    {
        // Was nicht abgefragt werden kann, gilt als laufend.
        try
        {
            foreach (var name in Namen)
            {
                var prozesse = System.Diagnostics.Process.GetProcessesByName(name);
                foreach (var prozess in prozesse) prozess.Dispose();
                if (prozesse.Length > 0) return true;
            }

            return false;
        }
        catch
        {
            // Any failure to query counts as a running game, unlike Spielprozess, which skips the
            // name.
            return true;
        }
    }
}
