namespace MibeNix.Contracts.Companies;

// Reine Regeln rund um Rollen; die Spedition prüft und setzt durch.
public static class Rollenregeln
{
    public const int NameMinimum = 2;
    public const int NameMaximum = 32;
    public const string StandardFarbe = "#C8C8C8";
    // Das Rollengehalt legt jede Leitung selbst fest, aber gedeckelt.
    public const decimal LohnMinimum = 0;
    public const decimal LohnMaximum = 15000;
    // So hoch durfte das Gehalt ohne die Reform sein.
    public const decimal AltesLohnMaximum = 100000;

    // Zwei Leerzeichen werden zu einem, das Ergebnis ist, was gespeichert und angezeigt wird.
    public static (bool Gueltig, string? Fehler, string Normal) PruefeName(string? roh)
    {
        string name = (roh ?? "").Trim();
        while (name.Contains("  ", StringComparison.Ordinal)) name = name.Replace("  ", " ", StringComparison.Ordinal);
        // Length is checked after trimming and collapsing, so "  a  " fails as "a" even though the
        // raw input is long enough.
        if (name.Length < NameMinimum) return (false, $"Der Name braucht mindestens {NameMinimum} Zeichen.", name);
        if (name.Length > NameMaximum) return (false, $"Der Name darf höchstens {NameMaximum} Zeichen haben.", name);
        return (true, null, name);
    }

    // Jeder Eingabewert ist Vertrauenssache des Webs, darum wird er hier gegengeprüft.
    public static string PruefeFarbe(string? roh)
    {
        string farbe = (roh ?? "").Trim();
        // Only the "#RRGGBB" form is accepted; short forms such as "#FFF" and any invalid input
        // fall back to the default colour instead of failing.
        if (farbe.Length != 7 || farbe[0] != '#') return StandardFarbe;
        for (int i = 1; i < farbe.Length; i++)
            if (!Uri.IsHexDigit(farbe[i])) return StandardFarbe;
        return farbe.ToUpperInvariant();
    }

    // Lässt nur bekannte Rechte durch.
    public static long PruefeRechte(long roh) => roh & Rechtekatalog.Alle;

    // Eigene Rechte kann man vergeben oder nehmen; Rechte, die man selbst nicht hat,
    // bleiben wie bisher.
    public static long VergebbareRechte(long gewuenscht, long bisher, long eigene)
        => PruefeRechte((gewuenscht & eigene) | (bisher & ~eigene));

    // Auf Cent gerundet und gedeckelt; mit Reform hebt ein Lohn über null mindestens auf den Mindestlohn.
    public static decimal PruefeLohn(decimal roh, bool reform = true)
    {
        // Rounds first and clamps afterwards, so 14999.995 becomes 15000.00 and stays at the cap.
        // Negative input ends at 0.
        decimal lohn = decimal.Clamp(decimal.Round(roh, 2, MidpointRounding.AwayFromZero), LohnMinimum, reform ? LohnMaximum : AltesLohnMaximum);
        // With the reform, 0 stays 0, and any positive pay below the minimum wage is raised to it.
        // Without the reform there is no such floor.
        return reform && lohn > 0 && lohn < Lohnrechner.MindestlohnNetto ? Lohnrechner.MindestlohnNetto : lohn;
    }

    // Die Inhaberrolle und die eigene Rolle bearbeitet nur der Inhaber.
    public static bool DarfRolleBearbeiten(RolleRow? eigene, bool ichBinInhaber, RolleRow? ziel)
        => ziel is not null && (ichBinInhaber || (!ziel.IstInhaberrolle && eigene?.Id != ziel.Id));

    // Die Inhaberrolle vergibt nur der Inhaber.
    public static bool DarfRolleVergeben(bool ichBinInhaber, RolleRow rolle) => rolle is not null
        && (ichBinInhaber || !rolle.IstInhaberrolle);

    // Sich selbst und die Leitung ändert nur der Inhaber.
    public static bool DarfMitgliedAendern(bool ichBinInhaber, bool istIch, bool inLeitung)
        => ichBinInhaber || (!istIch && !inLeitung);

    /// <summary>
    /// Returns the wish if it is free, otherwise the first free "wish N" for N from 2 to 999.
    /// Matching ignores case. If every candidate is taken, the taken wish itself comes back, so the
    /// caller cannot rely on getting a unique name.
    /// </summary>
    public static string FreierName(string wunsch, IReadOnlyCollection<string> belegt)
    {
        if (!belegt.Contains(wunsch, StringComparer.OrdinalIgnoreCase)) return wunsch;
        for (int i = 2; i < 1000; i++)
        {
            string test = $"{wunsch} {i}";
            if (!belegt.Contains(test, StringComparer.OrdinalIgnoreCase)) return test;
        }
        return wunsch;
    }

    /// <summary>Macht die Rolle mit <paramref name="neueId"/> zur einzigen Startrolle. Die Inhaberrolle kann
    /// es nicht werden. Gab es genau eine bisherige Startrolle, tauschen beide ihren Platz; bei mehreren rückt
    /// die neue auf den hintersten Platz der bisherigen. Fehlt die Rolle oder ist sie die Inhaberrolle, kommt
    /// null zurück.</summary>
    public static IReadOnlyList<RolleRow>? MitStartrolle(IReadOnlyList<RolleRow> rollen, int neueId)
    {
        RolleRow? neue = rollen.FirstOrDefault(rolle => rolle.Id == neueId);
        if (neue is null || neue.IstInhaberrolle) return null;
        List<RolleRow> bisherige = rollen.Where(rolle => rolle.IstStandard && rolle.Id != neueId).ToList();
        // The new start role takes the highest position among the previous ones. With none, it
        // keeps its own position.
        int platzNeu = bisherige.Count > 0 ? bisherige.Max(rolle => rolle.Reihenfolge) : neue.Reihenfolge;
        List<RolleRow> neueReihe = new();
        neueReihe.AddRange(rollen.Select(rolle => rolle.Id != neueId
            ? rolle.IstStandard ? rolle with { IstStandard = false, Reihenfolge = bisherige.Count == 1 ? neue.Reihenfolge : rolle.Reihenfolge } : rolle
            : rolle with { IstStandard = true, Reihenfolge = platzNeu }));
        return neueReihe.AsReadOnly();
    }
}
