using System;
using MibeNix.Contracts.Karte;

namespace MibeNix.Contracts.Statistik;

/// <summary>Eine Fahrt in der Liste (Einzeiler).</summary>
public sealed record Fahrtzeile(int Id, string Fracht, string Von, string Nach, float Km, decimal Erloes,
    float Schaden, int Spiel, DateTime? Beendet, bool Busfahrt = false)
{
    /// <summary>"Von-Stadt → Nach-Stadt".</summary>
    public string Strecke => Stadtanzeige.Name(this.Von ?? "?") + " → " + Stadtanzeige.Name(this.Nach ?? "?");
    public string KmText => Anzeigetext.Text("{0:N0} km", Km);
    /// <summary>
    /// The currency sign comes from the game, so the same amount can show a different symbol per
    /// game.
    /// </summary>
    public string ErloesText => $"{Erloes:N0} {Statistikwerte.Zeichen(Spiel)}";
    /// <summary>
    /// One decimal place, so 2.35 displays as roughly "2.4 %" in a culture-specific format.
    /// </summary>
    public string SchadenText => $"{Schaden:N1} %";
    /// <summary>
    /// Only 1 maps to ATS. Every other value, including 0 or unknown ones, shows as ETS2.
    /// </summary>
    public string SpielKurz => Spiel == 1 ? "ATS" : "ETS2";

    /// <summary>Das Ende der Fahrt in Ortszeit. Leer, wenn kein Ende gesetzt ist.</summary>
    public string BeendetText => Beendet is { } t ? t.ToLocalTime().ToString("dd.MM.yyyy HH:mm") : "";

    /// <summary>Schaden geteilt durch 10, auf 0 bis 1 begrenzt.</summary>
    public double SchadenAnteil => Math.Clamp(Schaden / 10.0, 0, 1);

    /// <summary>0 unter 1 %, 1 unter 3 %, sonst 2.</summary>
    public int Schadenstufe => Schaden >= 3 ? 2 : Schaden >= 1 ? 1 : 0;
}
