using MibeNix.Contracts.Finanzen;

namespace MibeNix.Contracts.Ziele
{
    /// <summary>Der Chef legt nach, ohne den Bonus oder die Frist anzurühren.</summary>
    /// <param name="Ziel">Das neue Ziel in Gewinn. Der schon heimgebrachte Gewinn bleibt davon unberührt.</param>
    /// <remarks>
    /// Gewinn, nicht Fracht. Angehoben wird, was die Spedition heimholt, und die ist mit einem Fuhrpark
    /// weit größer als nur die Ladung des Spielers; ein Ziel in Fracht wäre kaum noch erreichbar.
    /// </remarks>
    public sealed record Zielerhoehung(decimal Ziel);
}
