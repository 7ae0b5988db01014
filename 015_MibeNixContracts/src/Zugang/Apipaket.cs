namespace MibeNix.Contracts.Zugang;

/// <summary>Was ein API-Schlüssel darf; 0 ist kein Paket.</summary>
public enum Apipaket
{
	Webseite = 1,
	Vollzugriff = 2,
}
