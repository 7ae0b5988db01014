/*
 * Immutable row of a ranking table whose optional appearance values, set via init, feed computed
 * display flags and fallbacks.
 */
using System;
using MibeNix.Contracts.Statistik;

namespace MibeNix.Statistik;

public sealed record Ranglistenzeile(
    int Platz,
    String Name,
    String Neben,
    String Rollenfarbe,
    String Fahrer,
    String Fahrten,
    String Km,
    Double Anteil,
    String Verdienst,
    String JeKm,
    String Schaden,
    String Zuletzt,
    Boolean LangeNicht,
    String Bewegung,
    Int32 Richtung,
    Boolean IchSelbst,
    String Suchtext)
{
    public Int32 Level { get; init; }
    public String Rahmen { get; init; } = "";
    public String Namensfarbe { get; init; } = "";
    public String Symbol { get; init; } = "";

    public Boolean HatRolle => Rollenfarbe.Length > 0;
    public Boolean IstTop => Platz <= 3;
    /// <summary>
    /// Level defaults to 0, so the row has an appearance only when one was set.
    /// </summary>
    public Boolean HatAussehen => Level > 0;
    /// <summary>
    /// Empty Rahmen, the default, shows "keiner".
    /// </summary>
    public String Rahmenanzeige => Rahmen.Length > 0 ? Rahmen : "keiner";
    /// <summary>
    /// Recomputed from Name on each read.
    /// </summary>
    public String Kuerzel => Statistikcockpit.Kuerzel(Name);
}
