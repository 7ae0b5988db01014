namespace MibeNix.Contracts.Companies;

/// <summary>Ein Posten des Zettels – Grund, Satz und Betrag.</summary>
public sealed record Abzug(string Name, decimal Satz, decimal Betrag, string Wofuer);

/// <summary>Was unter dem Strich bleibt – als Bild von jedem Auszahlungstag und einmal im Monat.</summary>
public sealed record Lohnzettel(
    decimal Monatsbrutto,
    IReadOnlyList<Abzug> Abzuege,
    decimal Monatsnetto,
    decimal BruttoJeAuszahlung,
    decimal NettoJeAuszahlung)
{
    /// <summary>Was insgesamt weg ist – so viel fehlt für den vollen Geldbeutel.</summary>
    public decimal AbzuegeGesamt => Abzuege.Sum(a => a.Betrag);

    /// <summary>Wie viel Prozent der Brutto-Stempel wegnimmt.</summary>
    public decimal AbzugssatzGesamt =>
        Monatsbrutto <= 0 ? 0m : Math.Round(AbzuegeGesamt / Monatsbrutto * 100m, 1);
}
