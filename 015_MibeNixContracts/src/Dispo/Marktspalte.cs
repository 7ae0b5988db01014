namespace MibeNix.Contracts.Dispo;

/// <summary>Die Spalte, nach der der Frachtmarkt sortiert ist.</summary>
public enum Marktspalte
{
    Von,
    Nach,
    Gewicht,
    Fracht,
    Wert,
    Ablauf,
    JeKm,
    Entfernung,

    Ladedatum = Ablauf,
}
