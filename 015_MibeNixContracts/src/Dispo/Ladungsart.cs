namespace MibeNix.Contracts.Dispo;

/// <summary>Die Aufliegerart einer Fracht; unbekannte Zahlen gelten als Plane.</summary>
public enum Ladungsart { Plane, Kuehl, Tank, Tieflader, Container, Flachbett, Silo }
