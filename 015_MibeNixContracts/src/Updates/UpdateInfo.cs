namespace MibeNix.Contracts.Updates;

/// <summary>
/// Beschreibt ein freigegebenes Update: welche Fassung liegt bereit, wo liegt sie, und womit ist
/// ihr Inhalt belegt. Das EXE-Feld gilt immer; Paket- und Dateifelder sind nicht Pflicht.
/// Genau so kommt auch eine Vorversion klar, die nur die Startprogramm-Fassung führt.
/// </summary>
public sealed record UpdateInfo(
	string Version,
	string Url,
	long Size,
	string Sha256,
	string? Notes)
{
	/// <summary>
	/// The package counts only together with its hash; a URL without PaketSha256 leaves HatPaket
	/// false, so the download is never offered unchecked.
	/// </summary>
	public string? PaketUrl { get; init; }
	public long PaketSize { get; init; }
	public string? PaketSha256 { get; init; }

	/// <summary>
	/// Single files need both URLs; DateienUrl alone leaves HatEinzeldateien false because nothing
	/// says which base the files build on.
	/// </summary>
	public string? DateienUrl { get; init; }
	public string? BasisUrl { get; init; }

	/// <summary>Kennt der Mod einen Vollstand, den er herunterladen und im Spiel schreiben kann?</summary>
	public bool HatPaket => !string.IsNullOrEmpty(PaketUrl) && !string.IsNullOrEmpty(PaketSha256);

	/// <summary>
	/// Kann der Mod einzelne Dateien holen? Nur wenn Verzeichnis-URL und Basis-URL beide belegt
	/// sind. Nur die Verzeichnis-URL reicht nicht: nirgends steht dann abzulesen, worauf die
	/// aufbaut.
	/// </summary>
	public bool HatEinzeldateien => !string.IsNullOrEmpty(DateienUrl) && !string.IsNullOrEmpty(BasisUrl);
}
