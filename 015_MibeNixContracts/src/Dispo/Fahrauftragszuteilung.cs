/*
 * Record of one driver-to-trailer assignment with its capacity, location, trip progress and
 * stages, serialized to JSON under short keys. The properties marked JsonIgnore derive display
 * text and progress from the stored values.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Dispo;

/// <summary>
/// Keys e/E and h/H differ only by case, so deserialization must stay case-sensitive.
/// </summary>
public sealed record Fahrauftragszuteilung(
    [property: JsonPropertyName("fid"), JsonInclude] int FahrerId,
    [property: JsonPropertyName("f"), JsonInclude] string Fahrer,
    [property: JsonPropertyName("aid"), JsonInclude] int AnhaengerId,
    [property: JsonPropertyName("a"), JsonInclude] string Anhaenger,
    [property: JsonPropertyName("k"), JsonInclude] decimal Kapazitaet,
    [property: JsonPropertyName("o"), JsonInclude] string Standort,
    [property: JsonPropertyName("e"), JsonInclude]int FahrtenErledigt,
    [property: JsonPropertyName("t"), JsonInclude]decimal TonnenGefahren,
    [property: JsonPropertyName("E"), JsonInclude]Etappe[] Etappen,
    [property: JsonPropertyName("s"), JsonInclude]string? Standortfirma = "",
    [property: JsonPropertyName("n"), JsonInclude]string? Kennzeichen = "",
    [property: JsonPropertyName("i"), JsonInclude]int? FesterFahrerId = null,
    [property: JsonPropertyName("h"), JsonInclude]string? Heimat = "",
    [property: JsonPropertyName("H"), JsonInclude]string? Heimatfirma = "",
    [property: JsonPropertyName("j"), JsonInclude]string? Heimatland = "",
    [property: JsonPropertyName("z"), JsonInclude]int ZuteilungId = 0
)
{
    /// <summary>
    /// N0 rounds to whole numbers with group separators, e.g. Anhaenger "A1" and Kapazitaet 24.6
    /// give "A1, 25 t".
    /// </summary>
    [JsonIgnore]
    public string Anhaengertext => $"{Anhaenger}, {Kapazitaet:N0} t";
    [JsonIgnore]
    public string Standortort => Disporegeln.Ort(Standort, Standortfirma);
    /// <summary>
    /// Standort must not be null; an empty string yields "Standort unbekannt".
    /// </summary>
    [JsonIgnore]
    public string Standorttext => Standort.Length > 0 ? "steht in " + Standortort  : "Standort unbekannt";
    /// <summary>
    /// Counts only stages with Beladen set.
    /// </summary>
    [JsonIgnore]
    public int FahrtenGeplant => Etappen.Count(etappe => etappe.Beladen);
    /// <summary>
    /// The Length check makes an empty stage list false, since All alone would return true.
    /// </summary>
    [JsonIgnore]
    public bool AllesGefahren => Etappen.Length > 0 && Etappen.All(etappe => etappe.Erledigt);
};
