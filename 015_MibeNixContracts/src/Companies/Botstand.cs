namespace MibeNix.Contracts.Companies;

/// <summary>Wie ein Bot-Verdacht entschieden ist.</summary>
public enum Botstand
{
    Offen,
    InOrdnung,
    Bestaetigt,
    Frei = InOrdnung,
    Gesperrt = Bestaetigt,
}

/// <summary>Mit welchem Gerät gelenkt wurde.</summary>
public enum Botgeraeteart { Lenkrad, Tastatur }
