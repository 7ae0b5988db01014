namespace MibeNix.Contracts;

/// <summary>Wofür ein Bild gedacht ist.</summary>
public enum AssetZiel { Fahrzeug }

public static class AssetKonventionen
{
	/// <summary>
	/// Der Dateiname eines Sinnbilds, wie ihn die Bilder der Ersatzteile führen: klein geschrieben.
	/// </summary>
	public static string Ikonenpfad(string datei, AssetZiel ziel) => datei.ToLowerInvariant();
}
