namespace MibeNix.Contracts.Jobs;

/// <summary>Das Spiel: 0 ist Euro Truck Simulator 2, 1 American Truck Simulator.</summary>
public enum SpielArt
{
    Ets2,
    Ats,

    EuroTruckSim2 = Ets2,
    American = Ats,
    AmericanTruckSim = Ats,
    AmerikanischerSimulator = Ats,
}
