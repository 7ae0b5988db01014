/*
 * Compares a declared amount with an established one for a single check line and renders the
 * outcome. Stimmt uses the raw difference, while UnterschiedText builds its sentence from the
 * rounded Unterschied and Zeichen.
 */
using System;

namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Eine Zeile der Prüfung im Steuerbescheid, aber schon in schöner Schreibweise.
/// </summary>
public sealed record Steuervergleich
{
    public Steuervergleich(string Name, string Erklaerung,
        decimal Erklaert, decimal Festgestellt, string Zeichen)
        => (this.Name, this.Erklaerung, this.Erklaert, this.Festgestellt, this.Zeichen)
        = (Name, Erklaerung, Erklaert, Festgestellt, Zeichen);

    public string Name { get; init; }

    public string Erklaerung { get; init; }

    public decimal Erklaert { get; init; }
    public decimal Festgestellt { get; init; }
    public string Zeichen { get; init; }

    /// <summary>
    /// Positiv bedeutet zu viel erklärt.
    /// </summary>
    public decimal Unterschied => decimal.Round(Erklaert - Festgestellt, 0, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Allows a deviation of up to 5 % of the absolute established amount, bounds included. For
    /// example, Festgestellt 1000 accepts Erklaert from 950 to 1050, and with Festgestellt 0 only
    /// an exact 0 passes.
    /// </summary>
    public bool Stimmt
        => Math.Abs(Erklaert - Festgestellt) <= Math.Abs(Festgestellt) * 0.05m;

    public bool WeichtAb => !Stimmt;

    public string ErklaertText => $"{Erklaert:N0} {Zeichen}";
    public string FestgestelltText => $"{Festgestellt:N0} {Zeichen}";

    /// <summary>
    /// Unterschied rounds half away from zero to a whole number. For example, Erklaert 1200.5
    /// against 1000 gives 201, shown as 201 with "viel", while a gap below 0.5 rounds to 0 and
    /// reads as exactly right.
    /// </summary>
    public string UnterschiedText => Unterschied == 0
        ? Anzeigetext.Text("genau richtig")
        : Anzeigetext.Text("{0:N0} {1} zu {2} angegeben", Math.Abs(Unterschied), Zeichen,
            Unterschied > 0 ? Anzeigetext.Text("viel") : Anzeigetext.Text("wenig"));

    public void Deconstruct(out string Name, out string Erklaerung,
        out decimal Erklaert, out decimal Festgestellt, out string Zeichen)
        => (Name, Erklaerung, Erklaert, Festgestellt, Zeichen)
        = (this.Name, this.Erklaerung, this.Erklaert, this.Festgestellt, this.Zeichen);
}
