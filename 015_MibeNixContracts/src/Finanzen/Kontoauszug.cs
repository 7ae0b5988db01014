namespace MibeNix.Contracts.Finanzen;

/// <summary>
/// Ein Kontoauszug: Kontostand plus letzte Buchungen.
/// </summary>
public sealed record Kontoauszug(
    string  Iban,
    long    BalanceCents,
    Buchung[]       Buchungen,
    // Eigenes Konto für AtsCoin unter eigener IBAN und die laufenden Summen je
    // Zahlungsmittel. Alle mit Vorgabe, damit bisherige Aufrufer weiter gehen.
    string  IbanAts            = "",
    Kontosumme[]?  Summen      = null,
    // Lohnabzug aus Fahrtkosten, Strafen und Unfällen (sonst leer).
    Lohnabzug?     Abzug       = null)
{
    /// <summary>Der Kontostand als Zahl, für Menschen lesbar.</summary>
    public decimal Kontostand => (decimal)BalanceCents / 100m;

    /// <summary>
    /// Die zusammengezählten Summen aller Zahlungsmittel, oder mit einem Spiel nur
    /// die dazu passenden; null, wenn keine Summen vorliegen.
    /// </summary>
    public Kontosumme? SummeFuer(string? spiel)
    {
        // Null means no totals exist. An empty array instead yields a total with every sum at
        // zero.
        if (Summen is null) return null;

        // With spiel null, every currency is included. Otherwise the match ignores case, so "ats"
        // also matches an entry stored as "ATS".
        var mitteln = Summen.Where(summe => spiel is null || string.Equals(summe.Spiel, spiel, StringComparison.OrdinalIgnoreCase)).ToList();
        // The result carries the requested spiel, which may be null, not the stored spelling. Sum
        // over long is checked and throws on overflow. For example, StandCents of 1500 and 250
        // give 1750.
        return new Kontosumme(
            spiel,
            mitteln.Sum(summe => summe.StandCents),
            mitteln.Sum(summe => summe.EinnahmenCents),
            mitteln.Sum(summe => summe.AusgabenCents),
            mitteln.Sum(summe => summe.EinnahmenHeuteCents),
            mitteln.Sum(summe => summe.AusgabenHeuteCents),
            mitteln.Sum(summe => summe.EinnahmenWocheCents),
            mitteln.Sum(summe => summe.AusgabenWocheCents),
            mitteln.Sum(summe => summe.EinnahmenMonatCents),
            mitteln.Sum(summe => summe.AusgabenMonatCents));
    }

    /// <summary>
    /// Die IBAN eines Zahlungsmittels am Konto: für AtsCoin die eigene IBAN,
    /// sofern vorhanden; sonst die Haupt-IBAN.
    /// </summary>
    public string IbanFuer(string? spiel)
        => Waehrung.Normalisiere(spiel) == "ATS" && IbanAts.Length > 0 ? IbanAts : Iban;

    /// <summary>Ein leerer Auszug.</summary>
    public static Kontoauszug Leer => new("", 0, [], "", null, null);
}
