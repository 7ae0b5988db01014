namespace MibeNix.Contracts.Companies;

/// <summary>Was mit einem Lkw-Darlehen geschieht, wenn der Fahrer geht.</summary>
public enum Darlehensaustritt { SofortFaellig, LkwAnSpedition, RatenWeiter }
