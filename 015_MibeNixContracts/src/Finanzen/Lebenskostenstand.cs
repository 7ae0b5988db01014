/*
 * Bundles one month's euro and dollar balances with whether each contract was driven, and turns
 * them into living-cost items and display texts. Items come from Lebenskostenregeln only for
 * contracts driven this month, so a month without driving yields none.
 */
namespace MibeNix.Contracts.Finanzen;

public sealed record Lebenskostenstand(int Jahr, int Monat,
    long GuthabenEtsCents, long GuthabenAtsCents,
    bool GefahrenEts, bool GefahrenAts, Lebensumstand? Umstand = null)
{
    /// <summary>
    /// The DateTime constructor throws ArgumentOutOfRangeException if Monat is outside 1 to 12.
    /// </summary>
    public DateTime Monatsanfang => new DateTime(Jahr, Monat, 1);
    public bool Laeuft => Lebenskostenregeln.Laeuft(Monatsanfang);

    public IReadOnlyList<Lebenskostenposten> Posten
    {
        get
        {
            // Der Vertrag in Dollar kommt mit seinen eigenen Zeilen hinzu.
            IReadOnlyList<Lebenskostenposten> euro = !GefahrenEts
                ? Array.Empty<Lebenskostenposten>()
                : Lebenskostenregeln.Posten(GuthabenEtsCents, false, Umstand);
            // Euro lines come first, then the dollar lines; the list is recomputed on every
            // access.
            return GefahrenAts
                ? euro.Concat(Lebenskostenregeln.Posten(GuthabenAtsCents, true, Umstand)).ToArray()
                : euro;
        }
    }

    public string Summentext
    {
        get
        {
            // Posten is computed twice here; totals are split by the Ats flag and converted from
            // cents to whole units.
            var eur = (decimal)Posten.Where(p => !p.Ats).Sum(p => p.Cents) / 100m;
            var ats = (decimal)Posten.Where(p => p.Ats).Sum(p => p.Cents) / 100m;
            // The dollar part is shown only when positive.
            return ats > 0
                ? Anzeigetext.Text("Zusammen {0:N0} € und {1:N0} $", eur, ats)
                : Anzeigetext.Text("Zusammen {0:N0} €", eur);
        }
    }

    /// <summary>
    /// Names the following month, since the posting is announced for its first day.
    /// </summary>
    public string Kopf => Laeuft
        ? Anzeigetext.Text("Lebenskosten am 1. {0}", Steuerregeln.Monatswort(Monatsanfang.AddMonths(1)))
        : Anzeigetext.Text("Lebenskosten");

    /// <summary>
    /// Checks run in order: not yet started, no driving, no Lebensumstand, then the salary-based
    /// wording.
    /// </summary>
    public string Hinweis => !Laeuft
        ? Anzeigetext.Text("Ab {0}, zum ersten Mal abgebucht am 1. {1}.",
            Steuerregeln.Monatswort(Lebenskostenregeln.Beginn), Steuerregeln.Monatswort(Lebenskostenregeln.Beginn.AddMonths(1)))
        : !GefahrenEts && !GefahrenAts
            ? Anzeigetext.Text("Diesen Monat bist du noch nicht gefahren. Ohne Fahrt wird nichts abgebucht.")
            : Umstand is null
                ? Anzeigetext.Text("Vom Privatkonto, nie mehr, als darauf liegt. Die Stufe richtet sich nach dem Kontostand.")
                : Anzeigetext.Text("Vom Privatkonto, nie mehr, als darauf liegt. Die Wohnung richtet sich nach Kontostand und Gehalt: höchstens 30 % vom Netto und nur so viel, wie nach festen Ausgaben übrig bleibt, mindestens 450 €.");
}
