namespace MibeNix.Contracts.Jobs;

/// <summary>Der Zustand eines Jobs.</summary>
public enum JobStatus
{
    Laeuft,
    Abgeschlossen,
    Abgebrochen,
    FreightMarket,
    Parked = Abgeschlossen,
}
