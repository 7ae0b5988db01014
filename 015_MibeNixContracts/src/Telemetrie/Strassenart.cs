using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>Die Art einer Strecke, wie die Straßenverwaltung des Spiels sie kennt.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<Strassenklasse>))]
public enum Strassenklasse
{
	/// <summary>Der Vertrag hat nichts zur Klasse geschrieben.</summary>
	Unbekannt = 0,

	/// <summary>Das Hauptstraßennetz: Autobahn, Fernstraße, Innerorts-Hauptstraße.</summary>
	Hauptstrasse = 1,

	/// <summary>Alles andere: Ausfahrt, Kreisel, Stich, Zugang.</summary>
	Ausfahrt = 2,

	/// <summary>Nebenstraße und Weg.</summary>
	Nebenstrasse = 3,

	// Die feinere Einteilung des Straßennetzes.
	Autobahn = 4,
	Bundesstrasse = 5,
	Landstrasse = 6,
	Innerorts = 7,
	Rampe = 8,

	Keine = Unbekannt,
	Klein = Nebenstrasse,
	Schnellstrasse = Bundesstrasse,
	Land = Landstrasse,
	Stadt = Innerorts,
}

/// <summary>Art einer Richtungsänderung entlang der Strecke.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<Strassenwechsel>))]
public enum Strassenwechsel
{
	/// <summary>Gleiche Richtung; zugleich die ältere Fassung ohne dieses Feld.</summary>
	Keiner = 0,
	/// <summary>
	/// Values are serialized by name, so renaming a member breaks existing JSON while the numbers
	/// stay free.
	/// </summary>
	Links = 1,
	Rechts = 2,
	Ausfahrt = 3,
	Kreuz = 4,
	Auffahrt = 5,
}
