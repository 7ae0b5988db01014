/*
 * Builds the relative asset path of a vehicle image from the game number, trailer flag, brand and
 * model, and lists candidate image file names in priority order. Pfad joins Ordner and Datei.
 * Dateien puts fixed overrides first, then the name Datei derives, then the name of an earlier
 * model designation, and for the brand "Standard" generic trailer images. All members are static
 * and share only the read-only override table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MibeNix.Contracts.Niederlassungen;

/// <summary>
/// Errechnet Ordner, Dateinamen und Pfade der Fahrzeugbilder.
/// </summary>
public static class Fahrzeugbild
{
    /// <summary>
    /// Game 1 maps to "ats"; every other value, including 0 or a negative number, maps to "ets2".
    /// </summary>
    public static string Ordner(int spiel, bool anhaenger) =>
        (spiel == 1 ? "ats" : "ets2") + "/" + (anhaenger ? "trailer" : "lkw");

    /// <summary>
    /// Neither argument may be null, since each part's Length is read; an empty part is dropped, so
    /// it adds no extra separator.
    /// </summary>
    public static string Datei(string marke, string modell)
    {
        var roh = string.Join("_", new[] { marke, modell }.Where(teil => teil.Length > 0)).ToLowerInvariant()
            .Replace("ä", "ae")
            .Replace("ö", "oe")
            .Replace("ü", "ue")
            .Replace("ß", "ss");
        // Umlauts must be replaced before this step, because they count as letters and would
        // otherwise stay in the name; every other non-alphanumeric character becomes an
        // underscore, so "Mercedes-Benz" and "Actros 2014" give "mercedes_benz_actros_2014".
        var bereinigt = new string(roh.Select(z => char.IsLetterOrDigit(z) ? z : '_').ToArray());
        // The loop repeats until no double underscore remains, so a run such as "___" from " / "
        // collapses to one: "XG / XG+" yields "xg_xg_" before trimming.
        while (bereinigt.Contains("__", StringComparison.Ordinal))
        {
            bereinigt = bereinigt.Replace("__", "_", StringComparison.Ordinal);
        }
        // Trimming removes underscores left by trailing symbols such as "+", giving
        // "daf_xg_xg.png".
        return bereinigt.Trim('_') + ".png";
    }

    public static string Pfad(int spiel, bool anhaenger, string marke, string modell) =>
        "Assets/Fahrzeuge/" + Ordner(spiel, anhaenger) + "/" + Datei(marke, modell);

    // Feste Dateinamen für einzelne Kombinationen aus Marke und Modell.
    private static readonly Dictionary<string, string[]> Ersatz = new(StringComparer.OrdinalIgnoreCase)
    {
        ["DAF|XG / XG+"] = ["daf_ngd.png"],
        ["Iveco|S-Way"] = ["iveco_sway.png"],
        ["Iveco|Stralis Hi-Way"] = ["iveco_stralis.png"],
        ["MAN|TGX"] = ["man_tgx_2020.png"],
        ["MAN|TGX (TG3)"] = ["man_tgx_2020.png"],
        ["MAN|TGX 2020"] = ["man_tgx_2020.png"],
        ["MAN|TGX Euro 5"] = ["man_tgx.png"],
        ["MAN|TGX Euro 6"] = ["man_tgx_euro6.png"],
        ["Mercedes-Benz|Actros"] = ["mercedes_actros.png"],
        ["Mercedes-Benz|Actros 2014"] = ["mercedes_actros_2014.png"],
        ["Mercedes-Benz|New Actros"] = ["mercedes_actros_2014.png"],
        ["Renault|E-Tech T"] = ["renault_etech_t.png"],
        ["Scania|S BEV"] = ["scania_s_2024e.png"],
        ["Freightliner|Cascadia"] = ["freightliner_cascadia2019.png"],
        ["Freightliner|Cascadia 2019"] = ["freightliner_cascadia2019.png"],
        ["Freightliner|Cascadia 2024"] = ["freightliner_cascadia2024.png"],
        ["Volvo|VNL 2018"] = ["volvo_vnl2018.png"],
        ["Volvo|VNL 2025"] = ["volvo_vnl2025.png"],
        ["Volvo|VNR Electric"] = ["volvo_vnr_e.png"],
        ["Western Star|49X"] = ["westernstar_49x.png"],
        ["Western Star|5700XE"] = ["westernstar_5700xe.png"],
        ["Western Star|57X"] = ["westernstar_57x.png"],
    };

    /// <summary>
    /// Alle Dateinamen in dieser Reihenfolge: fester Ersatz, Name aus Marke und
    /// Modell, gegebenenfalls der frühere Modellname. Bei der Marke "Standard"
    /// folgen die Bilder der Anhängerbauart.
    /// </summary>
    public static IReadOnlyList<string> Dateien(string marke, string modell)
    {
        var namen = new List<string>();
        // This lookup trims both parts and ignores case, while Frueher matches only the exact,
        // untrimmed model text.
        if (Ersatz.TryGetValue(marke.Trim() + "|" + modell.Trim(), out var feste))
        {
            namen.AddRange(feste);
        }
        namen.Add(Datei(marke, modell));
        var frueher = Frueher(modell);
        if (frueher is not null)
        {
            // For "DAF" and "XG / XG+" this adds "daf_ngd.png", which the override already added.
            namen.Add(Datei(marke, frueher));
        }
        if (string.Equals(marke.Trim(), "Standard", StringComparison.OrdinalIgnoreCase))
        {
            namen.AddRange(Anhaengerbild(modell));
        }
        // Distinct keeps only the first occurrence of each name, so duplicates disappear and the
        // priority order stays.
        return namen.Distinct().ToList();
    }

    private static string[] Anhaengerbild(string modell)
    {
        // Die Bauart ergibt sich aus dem Anfang des Modellnamens.
        var name = modell.Trim().ToLowerInvariant();
        if (name.StartsWith("tank", StringComparison.Ordinal))
        {
            return ["scs_fueltank.png"];
        }
        if (name.StartsWith("tieflader", StringComparison.Ordinal))
        {
            return ["scs_lowbed.png", "scs_lowboy.png"];
        }
        if (name.StartsWith("container", StringComparison.Ordinal))
        {
            return ["scs_container.png"];
        }
        if (name.StartsWith("flachbett", StringComparison.Ordinal))
        {
            return ["scs_flatbed.png"];
        }
        if (name.StartsWith("silo", StringComparison.Ordinal))
        {
            return ["scs_silo.png", "scs_drybulk.png"];
        }
        // A model that starts with none of these prefixes, including an empty model, falls back to
        // the box trailer image.
        return ["scs_box.png"];
    }

    /// <summary>Der frühere Name eines Modells, sonst null.</summary>
    private static string? Frueher(string modell) => modell switch
    {
        "XG / XG+" => "NGD",
        "XF 105" => "XF",
        "XF Euro 6" => "XF Euro6",
        "Actros 2014" => "New Actros",
        "S" => "S 2016",
        "FH3" => "FH16",
        "FH4" => "FH16 2012",
        "FH5" => "FH 2021",
        "FH6" => "FH 2024",
        _ => null,
    };
}
