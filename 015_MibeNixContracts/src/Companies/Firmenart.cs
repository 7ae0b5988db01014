namespace MibeNix.Contracts.Companies;

/// <summary>Die Art einer Firma: Spedition oder Busunternehmen.</summary>
public enum Firmenart
{
    Spedition,
    Busunternehmen,
    Keine,
    Fracht = Spedition,
    Buero = Spedition,
    Bus = Busunternehmen,
    None = Keine,
}
