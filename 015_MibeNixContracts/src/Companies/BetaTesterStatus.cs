namespace MibeNix.Contracts.Companies;

/// <summary>0 kein Tester, 1 Beta-Tester, 2 pausiert.</summary>
public enum BetaTesterStatus { Keiner, Aktiv, Deaktiviert }
