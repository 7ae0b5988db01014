namespace MibeNix.Contracts.Statistik;

/// <summary>Eine Saison: ein Quartal eines Jahres.</summary>
/// <remarks>Die Saisonen laufen durch nach Quartalen.</remarks>
public sealed record Saison(int Jahr, int Quartal)
{
    /// <summary>Erster Tag des Quartals, 00:00 Uhr UTC.</summary>
    public DateTime Beginn => new(Jahr, ((Quartal - 1) * 3) + 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>Erster Tag der folgenden Saison, 00:00 Uhr UTC.</summary>
    public DateTime Ende => Beginn.AddMonths(3);

    /// <summary>
    /// Same "year-quarter" form that Saisonregeln.AusKennung parses back, e.g. 2026 quarter 2 gives
    /// "2026-2".
    /// </summary>
    public string Kennung => $"{Jahr}-{Quartal}";
    public string Name => Anzeigetext.Text("Saison {0}/{1}", Quartal, Jahr);

    /// <summary>
    /// The default arm also covers any quarter outside 1 to 3, so only 1 to 3 get their own month
    /// text.
    /// </summary>
    public string Monate => Quartal switch
    {
        1 => Anzeigetext.Text("Januar bis März"),
        2 => Anzeigetext.Text("April bis Juni"),
        3 => Anzeigetext.Text("Juli bis September"),
        _ => Anzeigetext.Text("Oktober bis Dezember")
    };

    /// <summary>
    /// Quarter 1 wraps to quarter 4 of the year before, e.g. 2026-1 gives 2025-4.
    /// </summary>
    public Saison Vorige => Quartal == 1 ? new Saison(Jahr - 1, 4) : new Saison(Jahr, Quartal - 1);
}
