namespace MibeNix.Contracts.Dispo;

/// <summary>Wo eine geplante Buslinie steht.</summary>
public enum Buslinienstatus { Offen, Unterwegs, Gefahren, Abgelaufen }
