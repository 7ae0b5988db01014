namespace MibeNix.Contracts.Niederlassungen;

/// <summary>
/// Was die Miete eines Fahrzeugs kostet, und der Kilometerstand dazu. Reine
/// Rechensaetze, ohne eigene Zufallsquelle: der Wuerfel kommt von aussen.
///
/// Die Wochenmiete ist 15 v.H. des Listenpreises, die Abloese 50 v.H.; der
/// Stand eines Mietfahrzeugs liegt zwischen 300.000 und 700.000 km.
/// </summary>
public static class Mietregeln
{
    /// <summary>Anteil des Listenpreises je Woche: 15 v.H.</summary>
    public const decimal Anteil = 0.15m;

    /// <summary>Anteil des Listenpreises als Abloese: 50 v.H.</summary>
    public const decimal Abloeseanteil = 0.50m;

    /// <summary>
    /// The bounds of the odometer reading for rented vehicles; Hinweis writes them out separately
    /// as 300 and 700 followed by ".000".
    /// </summary>
    public const float KleinsterStand = 300_000f;
    public const float GroessterStand = 700_000f;

    /// <summary>Die Wochenmiete, in ganzen Spielwaehrungseinheiten, kaufmaennisch.</summary>
    public static decimal Wochenmiete(decimal listenpreis)
        => decimal.Round(System.Math.Max(0m, listenpreis) * Anteil, 0, System.MidpointRounding.AwayFromZero);

    /// <summary>
    /// Dasselbe in ganzen Cent, kaufmaennisch auf den Cent gerundet.
    /// </summary>
    public static long WochenmieteCents(long listenpreisCents)
        => (long)System.Math.Round(System.Math.Max(0L, listenpreisCents) * Anteil, System.MidpointRounding.AwayFromZero);

    /// <summary>Die Abloese, ganze Einheiten.</summary>
    public static decimal Abloese(decimal listenpreis)
        => decimal.Round(System.Math.Max(0m, listenpreis) * Abloeseanteil, 0, System.MidpointRounding.AwayFromZero);

    /// <summary>Dasselbe in ganzen Cent.</summary>
    public static long AbloeseCents(long listenpreisCents)
        => (long)System.Math.Round(System.Math.Max(0L, listenpreisCents) * Abloeseanteil, System.MidpointRounding.AwayFromZero);

    /// <summary>Einen Stand aus 300.000 bis 700.000 Kilometern.</summary>
    public static float Kilometerstand(System.Random wuerfel)
        => KleinsterStand + (float)wuerfel.NextDouble() * (GroessterStand - KleinsterStand);

    /// <summary>Der Vermerk unter der Preiszeile am Hof.</summary>
    public static string Hinweis(decimal listenpreis, string zeichen) =>
        Anzeigetext.Text("{0:N0} {1} je Woche, die erste sofort. ", Wochenmiete(listenpreis), zeichen)
        + Anzeigetext.Text("Er hat {0:N0}.000 bis {1:N0}.000 km auf der Uhr, ", 300f, 700f)
        + Anzeigetext.Text("geht öfter kaputt und lässt sich nicht verkaufen. Beenden geht jederzeit.");
}
