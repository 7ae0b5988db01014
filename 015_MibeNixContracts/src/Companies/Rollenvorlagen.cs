namespace MibeNix.Contracts.Companies;

/// <summary>
/// Zwei fertige Sätze Rollen für einen, der die Sache nicht selber entwerfen will.
/// </summary>
public static class Rollenvorlagen
{
    /// <summary>
    /// Die beiden Sätze, vom kleinsten bis zum größeren, mit Farbe und Rechten je Rolle.
    /// </summary>
    public static readonly IReadOnlyList<Vorlagensatz> Alle =
    [
        new()
        {
            // Finde compares these names ignoring case and returns the first match. Set names must
            // therefore stay distinct regardless of case, or a later set can no longer be found.
            // The rights values are kept as given, and the Fahrer and Disposition values are the
            // same in both sets.
            Name = "Klein",
            Erklaerung = "für eine junge Spedition",
            Rollen =
            [
                new() { Name = "Fahrer", Farbe = "#5AA9E6", Rechte = 2199023255680L },
                new() { Name = "Disposition", Farbe = "#32C8C8", Rechte = 2202311590080L },
            ],
        },
        new()
        {
            Name = "Gewachsen",
            Erklaerung = "mit getrennter Verwaltung",
            Rollen =
            [
                new() { Name = "Fahrer", Farbe = "#5AA9E6", Rechte = 2199023255680L },
                new() { Name = "Disposition", Farbe = "#32C8C8", Rechte = 2202311590080L },
                new() { Name = "Verwaltung", Farbe = "#B8C4D0", Rechte = 2202311624896L },
            ],
        },
    ];

    /// <summary>Die Vorlage mit diesem Namen, ohne Beachtung von Groß und Klein, oder null.</summary>
    public static Vorlagensatz? Finde(string name) =>
        Alle.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Wer die Vorlagen anwenden darf.</summary>
    public static bool DarfAnwenden(Systemrolle rolle) => rolle >= Systemrolle.Verwaltung;
}
