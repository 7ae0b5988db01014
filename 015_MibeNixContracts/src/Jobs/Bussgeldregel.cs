namespace MibeNix.Contracts.Jobs;

/// <summary>Wer die Bußgelder zahlt, in der Reihenfolge der Auswahl.</summary>
public enum Bussgeldregel
{
    VonDerSpedition,
    Fahrer,
    FahrerNurUnfallUndTempo,
    VomFahrer = Fahrer,
    UnfallUndTempo = FahrerNurUnfallUndTempo,
}
