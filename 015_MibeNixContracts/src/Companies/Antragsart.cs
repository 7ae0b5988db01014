namespace MibeNix.Contracts.Companies;

/// <summary>Was ein Antrag ändern will.</summary>
public enum Antragsart
{
    Benutzer,
    Speditionsname,
    Speditionslogo,
    Academy,
    Benutzername = Benutzer,
    Firmenname = Speditionsname,
}

/// <summary>Wo ein Antrag steht.</summary>
public enum Antragszustand { Offen, Angenommen, Abgelehnt }
