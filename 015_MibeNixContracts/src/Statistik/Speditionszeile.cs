/*
 * Immutable leaderboard row for one carrier: formats its km, euro revenue and damage-percentage
 * totals as display text, and carries optional level and style values.
 */
namespace MibeNix.Contracts.Statistik;

/// <summary>Eine Spedition in den Bestenlisten (Einzeiler).</summary>
public sealed record Speditionszeile(int Id, string Name, long Fahrten, double Km, decimal Erloes, long Fahrer, double Schaden,
    long PlatzVorwoche = 0)
{
    public string KmText => Anzeigetext.Text("{0:N0} km", this.Km);
    public string ErloesText => $"{Erloes:N0} €";
    public string SchadenText => $"{Schaden:N1} %";

    public int Level { get; init; }
    /// <summary>
    /// The style strings default to empty rather than null and can be set only when the record is
    /// created.
    /// </summary>
    public string Rahmen { get; init; } = "";
    public string Namensfarbe { get; init; } = "";
    public string Symbol { get; init; } = "";
}
