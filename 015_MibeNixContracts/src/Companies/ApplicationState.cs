namespace MibeNix.Contracts.Companies;

/// <summary>Der Stand einer Bewerbung bei einer Firma.</summary>
public enum ApplicationState { Pending, Accepted }
