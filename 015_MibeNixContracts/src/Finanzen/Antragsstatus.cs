namespace MibeNix.Contracts.Finanzen;

/// <summary>Wo eine Erstattung der Versicherung steht.</summary>
public enum Antragsstatus { Offen, Ausgezahlt }
