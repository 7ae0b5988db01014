namespace MibeNix.Contracts.Jobs;

/// <summary>Die ankreuzbaren Punkte der Ablieferbestätigung, als Flags zusammenfaltbar.</summary>
[Flags]
public enum Ablieferpunkt
{
    Keine = 0,
    OhneVorbehalt = 1,
    VerspaeteteAblieferung = 2,
    Transportschaeden = 4,
    VollstaendigPlombeUnversehrt = 8,
    KuehlketteEingehalten = 16,
}
