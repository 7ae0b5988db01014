/*
 * Holds the rules for browsing database tables in a table view: which tables a role may open,
 * which columns are masked or read-only, and how long values are shortened. Zeilen turns a
 * Datenblatt into one summary per row, and Felder expands a single row by its index into labelled
 * fields. Both use Geheim on the sheet's columns to keep masked values out of the preview and to
 * flag masked fields.
 */
namespace MibeNix.Contracts.Companies;

public static class Datenbankregeln
{
    public const int Seitengroesse    = 20000;
    public const int Protokollseite   = 50;

    private const string Rechnungsvorsilbe = "Rechnung";

    public const int Zellenlaenge   = 2000;
    public const int Vorschaufelder = 4;
    public const int Vorschaulaenge = 40;

    public const string Schluesselspalte = "Id";

    /// <summary>
    /// Maps each role to the tables it may open. Supervisor gets a fixed list; the other listed
    /// roles get empty arrays, and any role missing from the map also resolves to empty through
    /// Sichtbare.
    /// </summary>
    private static readonly Dictionary<Systemrolle, string[]> Nach = new()
    {
        [Systemrolle.Supervisor] = ["Users", "Companies", "Roles", "Jobs", "CompanyApplications", "CompanyPartnerships", "Niederlassungen"],
        [Systemrolle.Superadmin] = [],
        [Systemrolle.Moderator]  = [],
        [Systemrolle.Supporter]  = [],
    };

    public static IReadOnlyList<string> Sichtbare(Systemrolle rolle) =>
        Nach.TryGetValue(rolle, out var liste) ? liste : Array.Empty<string>();

    public static bool Sichtbar(string tabelle, Systemrolle rolle) =>
        Sichtbare(rolle).Any(t => t.Equals(tabelle, StringComparison.OrdinalIgnoreCase));

    private static readonly HashSet<string> Geheim = new(StringComparer.OrdinalIgnoreCase)
    {
        "SessionKey", "TelegramLinkCode", "OwnerAuthCode", "DiscordWebhook", "DiscordJobWebhook",
    };

    /// <summary>
    /// Covers the named columns in Geheim plus any column whose name starts with the
    /// Rechnungsvorsilbe value, ignoring case, so "rechnungsnummer" counts as secret too.
    /// </summary>
    public static bool IstGeheim(string spalte) =>
        Geheim.Contains(spalte) ||
        spalte.StartsWith(Rechnungsvorsilbe, StringComparison.OrdinalIgnoreCase);

    public static bool Aenderbar(string spalte) =>
        !IstGeheim(spalte) && !spalte.Equals(Schluesselspalte, StringComparison.OrdinalIgnoreCase);

    public static string Verdeckt(string? wert) => wert is { Length: > 0 } ? "••••••••" : "";

    public static int GesundeSeite(int seite) => Math.Max(0, seite);

    /// <summary>
    /// Values under 1 MiB are shown as whole kilobytes, others as megabytes with one decimal,
    /// formatted for the current culture: 3000 bytes gives "3 KB" (2.93 rounded), and 2097152 bytes
    /// gives "2.0 MB".
    /// </summary>
    public static string Groessentext(long bytes) =>
        bytes < 1024 * 1024 ? $"{bytes / 1024.0:N0} KB" : $"{bytes / 1024.0 / 1024.0:N1} MB";

    public static string? Kuerze(string? wert) =>
        wert is null || wert.Length <= Zellenlaenge ? wert : wert[..Zellenlaenge] + " …";

    /// <summary>
    /// Returns the index of the Id column, ignoring case. Without one, the first column serves as
    /// the row header, and a sheet with no columns yields -1, so callers fall back to "Zeile n".
    /// </summary>
    private static int Nummernspalte(Datenblatt blatt)
    {
        for (var i = 0; i < blatt.Spalten.Count; i++)
            if (blatt.Spalten[i].Name.Equals(Schluesselspalte, StringComparison.OrdinalIgnoreCase)) return i;
        return blatt.Spalten.Count > 0 ? 0 : -1;
    }

    private static string Kurz(string wert) =>
        wert.Length <= Vorschaulaenge ? wert : wert[..Vorschaulaenge] + "…";

    public static IReadOnlyList<Datenblattzeile> Zeilen(Datenblatt blatt)
    {
        var nummer = Nummernspalte(blatt);
        // The preview filters before Take, so the header column, masked columns, cells past the
        // column list and blank values never use up one of the Vorschaufelder slots. Each kept
        // value has its line breaks turned into spaces and is cut to Vorschaulaenge characters.
        // For example, with an Id of 7, Kopf becomes "Nr. 7"; a row too short to reach the header
        // column gets the 1-based "Zeile 3" instead.
        return blatt.Zeilen.Select((zeile, index) => new Datenblattzeile
        {
            Index   = index,
            Kopf    = nummer >= 0 && zeile.Count > nummer ? $"Nr. {zeile[nummer]}" : $"Zeile {index + 1}",
            Vorschau = string.Join(" · ", zeile.Select((wert, spalte) => (wert, spalte))
                .Where(feld => feld.spalte != nummer
                            && feld.spalte < blatt.Spalten.Count
                            && !blatt.Spalten[feld.spalte].Geheim
                            && !string.IsNullOrWhiteSpace(feld.wert))
                .Take(Vorschaufelder)
                .Select(feld => Kurz((feld.wert ?? "").ReplaceLineEndings(" ")))),
        }).ToList();
    }

    /// <summary>
    /// An index outside the rows yields an empty list rather than an exception. A missing trailing
    /// cell and a null cell both show as "leer", and Name goes through Datenbanknamen.Spalte while
    /// Technisch keeps the raw column name.
    /// </summary>
    public static IReadOnlyList<Datenfeld> Felder(Datenblatt blatt, int index)
    {
        if (index < 0 || index >= blatt.Zeilen.Count) return Array.Empty<Datenfeld>();
        var zeile = blatt.Zeilen[index];
        return blatt.Spalten.Select((spalte, i) => new Datenfeld
        {
            Name     = Datenbanknamen.Spalte(spalte.Name),
            Technisch = spalte.Name,
            Wert     = i < zeile.Count ? (zeile[i] ?? "leer") : "leer",
            Geheim   = spalte.Geheim,
        }).ToList();
    }
}
