using System.Diagnostics;

namespace MibeNix.Services;

/// <summary>
/// Ob ein Spielprozess läuft. Das Ergebnis gilt drei Sekunden.
/// </summary>
public static class Spielprozess
{
    public static readonly string[] Namen = ["eurotrucks2", "amtrucks"];

    private static readonly TimeSpan Frist = TimeSpan.FromSeconds(3);
    private static bool _laeuft;
    private static DateTime _geprueft = DateTime.MinValue;

    /// <summary>Läuft das Spiel? Innerhalb der Frist kommt das letzte Ergebnis zurück.</summary>
    public static bool Laeuft()
    {
        // For 3 seconds after the last check no process search happens.
        if (DateTime.UtcNow - _geprueft < Frist) return _laeuft;

        _geprueft = DateTime.UtcNow;
        _laeuft = Suche();
        return _laeuft;
    }

    /// <summary>Sucht die Prozesse nach ihren Namen.</summary>
    private static bool Suche()
    {
        foreach (var name in Namen)
        {
            Process[] prozesse;
            try
            {
                prozesse = Process.GetProcessesByName(name);
            }
            catch (InvalidOperationException)
            {
                continue;
            }

            foreach (var prozess in prozesse) prozess.Dispose();
            if (prozesse.Length > 0) return true;
        }

        return false;
    }
}
