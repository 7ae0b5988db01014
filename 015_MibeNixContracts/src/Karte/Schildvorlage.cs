namespace MibeNix.Contracts.Karte;

/// <summary>
/// Wie das Kennzeichenschild gefärbt wird: Grund, Schrift und Rand, das Band (links oder rechts)
/// und, wo nötig, ein Streifen rechts oder eine Flagge im Band.
/// </summary>
/// <param name="Rechtsstreifen">eine Hexfarbe für den Streifen rechts (Italien, Frankreich).</param>
public sealed record Schildvorlage(
    Bandart Band = Bandart.EuSterne,
    Bandseite Seite = Bandseite.Links,
    string Grund = Schildvorlagen.Weiss,
    string Schrift = Schildvorlagen.Schwarz,
    string Rand = Schildvorlagen.Schwarz,
    string Bandgrund = Schildvorlagen.Eublau,
    string Bandschrift = Schildvorlagen.Weiss,
    string? Rechtsstreifen = null,
    string? Flaggenland = null)
{
    /// <summary>
    /// Keines is the only kind of band that means "no band". It is used for US and CA and for an
    /// empty or placeholder code.
    /// </summary>
    public bool HatBand => Band != Bandart.Keines;
    /// <summary>
    /// An empty string counts as no stripe, the same as null. Only IT and FR set a stripe, both
    /// with Eublau.
    /// </summary>
    public bool HatRechtsstreifen => !string.IsNullOrEmpty(Rechtsstreifen);
}

/// <summary>Die Schildvorlagen je Land — Grundfarbe, Schriftfarbe und, wo nötig, der Streifen.</summary>
public static class Schildvorlagen
{
    /// <summary>
    /// Colours are "#RRGGBB" strings. They are constants so they can serve as default values in the
    /// Schildvorlage record.
    /// </summary>
    public const string Weiss = "#FFFFFF";
    public const string Schwarz = "#000000";
    public const string Eublau = "#003399";
    public const string Schildgelb = "#FBBA00";
    public const string Belgienrot = "#8D1D2C";
    public const string Daenenrot = "#C8102E";
    public const string Usblau = "#142B4A";
    public const string Uskorn = "#F2F4EE";

    /// <summary>Der EU-Standard (RO, LT, LV, EE, SE, CZ, SK, SI, HR, HU, PL, BG, AT, DE, ES, PT, CY, MT): weiß, schwarz.</summary>
    private static readonly Schildvorlage Eustandard = new(
        Bandart.EuSterne, Bandseite.Links, Weiss, Schwarz, Schwarz, Eublau, Weiss);

    /// <summary>
    /// Die abweichenden Länder nach Länderkürzel.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, Schildvorlage> NachLand = new(System.StringComparer.OrdinalIgnoreCase)
    {
        ["BE"] = new(Bandart.EuSterne, Bandseite.Links, Weiss, Belgienrot) ,
        ["NL"] = new(Bandart.EuSterne, Bandseite.Links, Schildgelb),
        ["LU"] = new(Bandart.EuSterne, Bandseite.Links, Schildgelb),
        ["GB"] = new(Bandart.NurZeichen, Bandseite.Links, Schildgelb),
        ["DK"] = new(Bandart.EuSterne, Bandseite.Links, Weiss, Schwarz, Daenenrot),
        ["IT"] = new(Bandart.EuSterne, Bandseite.Links, Weiss, Schwarz, Schwarz, Eublau, Weiss, Eublau),
        ["FR"] = new(Bandart.EuSterne, Bandseite.Links, Weiss, Schwarz, Schwarz, Eublau, Weiss, Eublau),
        ["NO"] = new(Bandart.Flagge, Bandseite.Links, Weiss, Schwarz, Schwarz, Eublau, Weiss, null, "NO"),
        ["IS"] = new(Bandart.Flagge, Bandseite.Links, Weiss, Schwarz, Schwarz, Eublau, Weiss, null, "IS"),
        ["BY"] = new(Bandart.Flagge, Bandseite.Links, Weiss, Schwarz, Schwarz, Eublau, Weiss, null, "BY"),
        ["RS"] = new(Bandart.NurZeichen),
        ["ME"] = new(Bandart.NurZeichen),
        ["BA"] = new(Bandart.NurZeichen),
        ["MK"] = new(Bandart.NurZeichen),
        ["AL"] = new(Bandart.NurZeichen),
        ["XK"] = new(Bandart.NurZeichen),
        ["MD"] = new(Bandart.NurZeichen),
        ["TR"] = new(Bandart.NurZeichen),
        ["RU"] = new(Bandart.NurZeichen, Bandseite.Rechts, Weiss, Schwarz, Schwarz, Weiss, Schwarz),
        ["UA"] = new(Bandart.NurZeichen),
        ["CH"] = new(Bandart.Flagge, Bandseite.Rechts, Weiss, Schwarz, Schwarz, Weiss, Schwarz, null, "CH"),
        ["US"] = new(Bandart.Keines, Bandseite.Links, Uskorn, Usblau, Usblau),
        ["CA"] = new(Bandart.Keines, Bandseite.Links, Uskorn, Usblau, Usblau),
    };

    /// <summary>Die Vorlage zum Kürzel — leer oder Platzhalter → ohne Band, unbekannt → EU-Standard.</summary>
    public static Schildvorlage Fuer(string? kuerzel)
        => kuerzel is not { Length: > 0 } or "no_flag"
            ? new Schildvorlage(Bandart.Keines, Bandseite.Links, Weiss, Schwarz, Schwarz, Eublau, Weiss)
            : NachLand.TryGetValue(kuerzel, out Schildvorlage? v) ? v : Eustandard;
}
