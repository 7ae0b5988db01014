/*
 * Records for API access: key status, a package request, and an issued key with its status.
 */
namespace MibeNix.Contracts.Zugang;

public sealed record Zugangsstand(
	bool Vorhanden,
	int Paket,
	string Endung,
	DateTime? ErstelltAm,
	DateTime? ZuletztBenutztAm
);

public sealed record Zugangswunsch(
	int Paket
);

public sealed record Zugangsschluessel(
	string Schluessel,
	Zugangsstand Stand
);
