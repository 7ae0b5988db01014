using MibeNix.Contracts.Companies;
using System;

namespace MibeNix.Niederlassungen;

/// <summary>
/// Die Rechte, die eine Firma an ihren Niederlassungen hat. Woher die Rechte
/// kommen, bleibt der Ansicht gleich.
/// </summary>
public interface INiederlassungsrechte
{
	/// <summary>Darf die Firma ihre Niederlassungen überhaupt sehen.</summary>
	bool DarfSehen { get; }

	/// <summary>Eine Niederlassung anlegen.</summary>
	bool DarfAnlegen { get; }

	/// <summary>Eine Niederlassung entfernen.</summary>
	bool DarfEntfernen { get; }

	/// <summary>Den Fuhrpark kaufen, ändern und verkaufen.</summary>
	bool DarfFuhrpark { get; }

	/// <summary>Den Fuhrpark wenigstens ansehen.</summary>
	bool DarfFuhrparkSehen { get; }

	/// <summary>Einen Mod-LKW aufnehmen.</summary>
	bool DarfModLkwAufnehmen { get; }

	/// <summary>Ein Fahrzeug vom Markt kaufen.</summary>
	bool DarfKaufen { get; }

	/// <summary>Ein eigenes Fahrzeug verkaufen.</summary>
	bool DarfVerkaufen { get; }

	/// <summary>Ein einzelnes Recht abfragen.</summary>
	bool Darf(Recht recht);

	/// <summary>
	/// These five have no default; every implementation must supply them alongside the rights
	/// above.
	/// </summary>
	bool DarfDisposition { get; }
	bool DarfErsatzteile { get; }
	bool DarfReparieren { get; }
	bool DarfPruefen { get; }
	/// <summary>
	/// Each of these may also be reachable through Darf with a matching Recht; the two should
	/// agree.
	/// </summary>
	bool DarfMechaniker { get; }

	/// <summary>Die Rechte haben sich geändert.</summary>
	event Action Geaendert;

	/// <summary>Die Firma ist ein Busunternehmen.</summary>
	bool ImBusunternehmen => false;

	/// <summary>Die Nutzerkennung.</summary>
	int BenutzerId => 0;
}
