namespace MibeNix.Contracts.Telemetrie;

/// <summary>
/// Welcher LKW ein HaulMP-LKW ist, und welcher keiner bekannten Marke gehört.
/// </summary>
public static class Haulfahrzeuge
{
    /// <summary>Die Telemetriefeld-Art, die die Plugin-Seite für einen HaulMP-LKW schickt.</summary>
    public const string Art = "Fahrzeug";

    /// <summary>Die Aktionszeile der Funkmeldung.</summary>
    public const string Aktion = "HaulMP Fahrzeug";

    /// <summary>Der Anfang der Kennung jedes HaulMP-LKW.</summary>
    private const string Anfang = "vehicle.hmp";

    /// <summary>Ob die Kennung mit dem HaulMP-Anfang beginnt.</summary>
    public static bool IstHaul(string? lkwKennung)
    {
        // Null or empty is never HaulMP. The prefix test runs on the trimmed ID and ignores case.
        return lkwKennung is { Length: > 0 } k && k.Trim().StartsWith(Anfang, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Ob die Kennung fremd ist: zu kurz, oder ihr zweiter Teil ist keine bekannte Marke.
    /// </summary>
    public static bool IstFremd(string? lkwKennung)
    {
        // A blank ID is treated as not foreign, so it is never reported through this path.
        if (string.IsNullOrWhiteSpace(lkwKennung)) return false;
        // For example, "vehicle.scania.r" splits into three parts, and the brand is read from the
        // second one.
        var teile = lkwKennung.Trim().Split('.');
        // Fewer than three parts counts as foreign without looking up the brand.
        return teile.Length < 3 || !Marken.Contains(teile[1]);
    }

    /// <summary>
    /// Ob der LKW gemeldet wird: ein HaulMP-LKW immer, ein fremder nur im HaulMP.
    /// </summary>
    public static bool Meldenswert(string? lkwKennung, bool imHaulMp) => IstHaul(lkwKennung) || imHaulMp && IstFremd(lkwKennung);

    /// <summary>
    /// Der Text der Meldung: die Kennung, dann Marke und Name des LKW.
    /// </summary>
    public static string Meldung(TelemetrieStand stand) => $"{stand.LkwKennung.Trim()} | {stand.LkwMarke.Trim()} {stand.LkwName.Trim()}".TrimEnd();

    /// <summary>
    /// Brand lookup ignores case, so "Scania" and "scania" both match.
    /// </summary>
    private static readonly HashSet<string> Marken = new(StringComparer.OrdinalIgnoreCase)
    {
        "daf", "iveco", "man", "mercedes", "renault", "scania", "volvo",
        "freightliner", "international", "kenworth", "mack", "peterbilt", "westernstar",
    };
}
