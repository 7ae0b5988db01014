using System.Text.Json;
using MibeNix.Contracts.Niederlassungen;
using MibeNix.Contracts.Companies;
using MibeNix.Services;
namespace MibeNix.Niederlassungen;

/// <summary>
/// Die Auswahl beim Fahrzeugkauf: Fahrzeug, Fahrer, Kennzeichen, Eigenname und Standort.
/// </summary>
public sealed record Fahrzeugwahl(int FahrzeugId, bool Anhaenger, int? FahrerId,
	string Fahrername = "", string? Kennzeichen = null, string? Eigenname = null,
	int NiederlassungVorher = 0, Niederlassungszeile? Standort = null) {
	/// <summary>Wird das Fahrzeug an einen anderen Niederlassungsstandort gelegt?</summary>
	public bool Umzug => Standort is not null && Standort.Id != NiederlassungVorher;

	/// <summary>Was zu einem gewaehlten Fahrzeug in die Auswahl gehoert.</summary>
	public static Fahrzeugwahl Aus(Fahrzeugzeile fahrzeug, Fahrerwahl? fahrer,
		string? kennzeichen = null, string? eigenname = null, Niederlassungszeile? standort = null)
			=> new (fahrzeug.Id, fahrzeug.IstAnhaenger, fahrer is { Niemand: false } ? fahrer.Id : null,
			fahrer?.Name ?? "", kennzeichen, eigenname, fahrzeug.NiederlassungId, standort);
}
