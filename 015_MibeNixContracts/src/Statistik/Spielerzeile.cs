/*
 * Immutable leaderboard row for one driver that turns the raw totals into display strings, with a
 * fallback when no carrier is given.
 */
using System;

namespace MibeNix.Contracts.Statistik;

/// <summary>Ein Fahrer in den Bestenlisten (Einzeiler).</summary>
public sealed record Spielerzeile(int Id, string Name, string Spedition, long Fahrten, double Km, decimal Erloes,
    double Schaden, string Rolle = "", string Rollenfarbe = "", DateTime? Zuletzt = null)
{
    /// <summary>
    /// A role counts as present only when non-empty; the constructor default is the empty string.
    /// </summary>
    public bool HatRolle => this.Rolle.Length > 0;
    public string KmText => Anzeigetext.Text("{0:N0} km", this.Km);
    public string ErloesText => $"{Erloes:N0} €";
    public string SchadenText => $"{Schaden:N1} %";
    /// <summary>
    /// An empty carrier name shows the Anzeigetext.Text result for "ohne Spedition" instead.
    /// </summary>
    public string SpeditionText => this.Spedition.Length > 0 ? this.Spedition : Anzeigetext.Text("ohne Spedition");
}
