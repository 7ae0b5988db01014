using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>Bestandsmarke in der gemischten Fassung: dieselbe Entfernung, aber das beobachtete
/// Manöver statt einer geglätteten Geschwindigkeit.
/// <para>
/// <see cref="Wechsel"/> sagt, wie sich die Straße an dieser Stelle ändert.
/// </para>
/// </summary>
public sealed record Manoever(
	[property: JsonPropertyName("art")] Manoeverart Art,
	[property: JsonPropertyName("restmeter")] float Restmeter,
	[property: JsonPropertyName("wechsel")] Strassenwechsel Wechsel = Strassenwechsel.Keiner,
	[property: JsonPropertyName("klasse")] Strassenklasse Klasse = Strassenklasse.Unbekannt,
	[property: JsonPropertyName("ausfahrt")] int Ausfahrt = 0);
