namespace MibeNix.Contracts.Dispo;

/// <summary>Was eine Etappe ist: Standort, Leerfahrt hin, beladene Fahrt, Leerfahrt zurück.</summary>
public enum Etappenart
{
    Standort,
    LeerHin,
    Beladen,
    LeerZurueck,
    Leerfahrt = LeerHin,
}
