using System.Text.Json.Serialization;

namespace MibeNix.Contracts.Telemetrie;

/// <summary>Eine Linie im Grundriss: Grundlinien einer Strecke und Markierungen auf der Fahrbahn.</summary>
public sealed record Kartenlinie(
	[property: JsonPropertyName("art")] string Art,
	[property: JsonPropertyName("breite")] float Breite,
	[property: JsonPropertyName("punkte")] float[] Punkte)
{
	/// <summary>
	/// These are the allowed values of Art; they are written as plain strings, so a changed
	/// constant no longer matches stored lines.
	/// </summary>
	public const string Bahn = "bahn";
	public const string Rand = "rand";
	public const string Spur = "spur";
	public const string Mitte = "mitte";
}
