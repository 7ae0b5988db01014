namespace MibeNix.Contracts.Companies;

/// <summary>Wer die Handy-App nutzen darf.</summary>
public enum Handystufe { Ausgewaehlt, OpenBeta, Alle }
