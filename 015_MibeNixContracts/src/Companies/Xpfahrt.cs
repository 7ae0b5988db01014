namespace MibeNix.Contracts.Companies;

/// <summary>
/// Was eine bezahlte Fahrt an XP bringt.
///
/// `Fahrt` ist die feste Grundgutschrift, `Qualitaet` ist der Anteil aus der
/// absoluten Einnahme (energieneutral), `Bonus` alles was der Werkstandard
/// herausgerechnet hat. `Summe` ist gleich der vom Server auf den Spediteur
/// gebuchte Betrag.
/// </summary>
public sealed record Xpfahrt(int Fahrt, int Qualitaet, int Bonus)
{
    /// <summary>
    /// Plain int addition, so a sum above int.MaxValue would overflow without a check.
    /// </summary>
    public int Summe => Fahrt + Qualitaet + Bonus;
}
