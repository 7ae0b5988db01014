namespace MibeNix.Contracts.Companies;

/// <summary>Die Ampel einer Prüfung in der Akte.</summary>
public enum Aktenampel { Gut, Neutral, Warnung, Schlecht }

/// <summary>Die Farbe eines Akteneintrags oder einer Abozeile.</summary>
public enum Aktenfarbe { Grau, Gruen, Gelb, Rot, Cyan }
