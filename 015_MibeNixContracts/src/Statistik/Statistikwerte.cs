using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Statistik;

/// <summary>
/// Abgeleitete Werte, die mehreren Statistiken gleich zukommen.
/// </summary>
public static class Statistikwerte
{
    /// <summary>
    /// Waehrungszeichen fuer die Karte: Spiel 1 rechnet in Dollar,
    /// alle anderen in Euro.
    /// </summary>
    public static string Zeichen(int spiel)
        => spiel == 1 ? "$" : "€";

    // Schaden wird fahrtengewichtet gemittelt: ein Fahrzeug ohne Fahrt
    // zaehlt nicht mit, ueber die Summe aller wird dagegen nur fuer Km,
    // Fahrten und Erloes gerechnet.
    public static long Fahrten(IEnumerable<Spielerzeile> zeilen) => zeilen.Sum(z => z.Fahrten);
    public static double Km(IEnumerable<Spielerzeile> zeilen) => zeilen.Sum(z => z.Km);
    public static decimal Erloes(IEnumerable<Spielerzeile> zeilen) => zeilen.Sum(z => z.Erloes);

    public static double Schaden(IEnumerable<Spielerzeile> zeilen)
    {
        // Rows without trips carry no weight and are dropped before averaging.
        var gewertet = zeilen.Where(z => z.Fahrten > 0).ToList();
        // Avoids dividing by zero when no row has a trip.
        if (gewertet.Count == 0) return 0.0;
        // Weighted mean: damage 10 over 1 trip and 40 over 3 trips gives 130 / 4 = 32.5.
        var gewichtet = gewertet.Sum(z => z.Schaden * z.Fahrten);
        var fahrten = gewertet.Sum(z => z.Fahrten);
        return gewichtet / fahrten;
    }
}
