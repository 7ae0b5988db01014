namespace MibeNix.Contracts.Finanzen;

/// <summary>Der Zeitabschnitt der Finanzübersicht.</summary>
public enum Zeitraum
{
    Heute,
    Woche,
    Monat,
    Alles,

    Gesamt = Alles,
}
