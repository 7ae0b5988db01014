namespace MibeNix.Contracts.Niederlassungen;

/// <summary>Was an einer Niederlassung ausgebaut wird.</summary>
public enum Ausbauart
{
    Lagerplatz,
    Lkwplatz,
    Anhaengerplatz,
    Werkstattplatz,
    Tankstelle,
    Lager = Lagerplatz,
    Lkw = Lkwplatz,
    Anhaenger = Anhaengerplatz,
    Werkstatt = Werkstattplatz,
}
