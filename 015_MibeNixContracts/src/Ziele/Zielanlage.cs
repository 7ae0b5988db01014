using System;
using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Ziele
{
    /// <summary>Eine Sammlung wird angelegt.</summary>
    /// <param name="Ziel">Höhe des Ziels.</param>
    /// <param name="Spiel">Das Spiel, für das gesammelt wird.</param>
    /// <param name="LaeuftBis">Frist, bis zu der die Spedition mitmachen darf.</param>
    /// <param name="Bonusart">Wie bedankt sich die Spedition?</param>
    /// <param name="Bonuswert">Höhe des Bonus.</param>
    /// <param name="NurOhneFrachtschaden">Bonus nur, wenn alle Fahrer die Lieferung schadenfrei bringen.</param>
    /// <param name="HoechstSchaden">Wie viel Fracht dabei insgesamt zu Bruch gehen darf.</param>
    /// <param name="Art">Ob das Ziel mit Geld oder mit Kilometern gerechnet wird. Ohne Angabe das Geld, damit ältere Anwendungen unverändert bleiben.</param>
    public sealed record Zielanlage(
        decimal Ziel,
        string Spiel,
        DateTime LaeuftBis,
        Bonusart Bonusart,
        decimal Bonuswert,
        bool NurOhneFrachtschaden,
        decimal HoechstSchaden,
        Zielart Art = Zielart.Geld);
}
