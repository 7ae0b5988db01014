namespace MibeNix.Contracts.Companies;

/// <summary>Welche Seite eines Kontos die Verwaltung zeigt oder bucht.</summary>
public enum Kontoseite { Privat, Kasse, Pruefpfad }
