using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>Eine Bestandsmarke auf der bekannten Streckenfassung: Lage im Grundriss, Wegrest bis
/// zum Ziel, und unter welchen Bedingungen man sie anfährt.</summary>
public sealed record Routenpunkt(
	[property: JsonPropertyName("x")] float X,
	[property: JsonPropertyName("z")] float Z,
	[property: JsonPropertyName("restmeter")] float Restmeter,
	[property: JsonPropertyName("restsekunden")] float Restsekunden,
	[property: JsonPropertyName("vorKreuzung")] bool VorKreuzung,
	[property: JsonPropertyName("klasse")] Strassenklasse Klasse = Strassenklasse.Unbekannt,
	[property: JsonPropertyName("kreisausfahrt")] int Kreisausfahrt = 0);
