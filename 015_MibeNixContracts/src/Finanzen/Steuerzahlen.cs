/*
 * Immutable records holding tax brackets, computed tax amounts in cents, assessment results with
 * penalty flags, tax declarations and reserve percentage requests.
 */
namespace MibeNix.Contracts.Finanzen;

public sealed record Steuerstufe(long BisCents, decimal Satz);

public sealed record Steuerrechnung(long UmsatzCents, long AusgabenCents, long ZuVersteuernCents, long SteuerCents);

public sealed record Steuerbescheidrechnung(long EchteSteuerCents, long AngegebeneSteuerCents, long StrafeCents, bool Hinterzogen, bool Geschaetzt)
{
    /// <summary>
    /// Real tax plus penalty; the declared tax is not subtracted, so 5000 real and 1000 penalty
    /// gives 6000.
    /// </summary>
    public long ZuZahlenCents => EchteSteuerCents + StrafeCents;
}

public sealed record Steuerangabe(bool Ats, decimal Umsatz, decimal Ausgaben, DateTime? Monat = null);

public sealed record Steuerruecklagewunsch(bool Ats, int Prozent);
