namespace MibeNix.Contracts.Dispo;

/// <summary>Ob der Plan zur Fahrt im Spiel passt.</summary>
public enum Fahrterkennungsstand { Keine, Erkannt }
